namespace Reflex.Twain32Bridge;

using System;
using System.IO;

/// <summary>
/// Trace diagnostique optionnelle — inerte par défaut.
///
/// <para>Elle doit être activée explicitement via la variable d'environnement
/// <c>TWAIN32BRIDGE_TRACE</c> :</para>
/// <list type="bullet">
/// <item><c>$env:TWAIN32BRIDGE_TRACE = "1"</c> (ou <c>"true"</c>) écrit dans
/// <c>%TEMP%\twain32bridge.log</c>;</item>
/// <item><c>$env:TWAIN32BRIDGE_TRACE = "C:\chemin\journal.log"</c>
/// écrit dans le chemin indiqué.</item>
/// </list>
/// </summary>
static class Trace
{
    private const string EnvVar = "TWAIN32BRIDGE_TRACE";

    /// <summary>
    /// The variable is read once, in the static constructor, so changing it later in the process
    /// has no effect.
    /// </summary>
    private static readonly bool EnabledFlag;
    private static readonly string LogFilePath;
    private static readonly object Sync = new object();

    static Trace()
    {
        var raw = Environment.GetEnvironmentVariable(EnvVar);

        // Unset, blank, "0" or "false" in any case disables the trace. Any other value except "1"
        // or "true" is taken as a file path.
        if (string.IsNullOrWhiteSpace(raw) || raw == "0" || string.Equals(raw, "false", StringComparison.OrdinalIgnoreCase))
        {
            EnabledFlag = false;
            LogFilePath = string.Empty;

            return;
        }

        EnabledFlag = true;
        LogFilePath = raw == "1" || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase)
            ? Path.Combine(Path.GetTempPath(), "twain32bridge.log")
            : raw;
    }

    internal static bool Enabled
    {
        get { return EnabledFlag; }
    }

    internal static void Line(string message)
    {
        if (!EnabledFlag)
        {
            return;
        }

        try
        {
            // The lock keeps concurrent callers from interleaving lines in the file.
            lock (Sync)
            {
                // Timestamps use local time, not UTC.
                File.AppendAllText(LogFilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + message + Environment.NewLine);
            }
        }
        catch (Exception)
        {
            // la trace ne doit jamais provoquer ni masquer un échec de numérisation
        }
    }
}
