// Stand-in for NTwain's PlatformInfo: the TWAIN source manager is a folder named by NTWAIN_DSM_PATH.
namespace NTwain;

using System;
using System.IO;

/// <summary>
/// Where the stand-in's source manager lies: the folder named by the environment variable
/// <c>NTWAIN_DSM_PATH</c>, whose files are the sources.
/// </summary>
public sealed class PlatformInfo
{
    private const string EnvVar = "NTWAIN_DSM_PATH";

    private PlatformInfo()
    {
    }

    /// <summary>The one instance for this process.</summary>
    public static PlatformInfo Current { get; } = new PlatformInfo();

    /// <summary>Whether the caller prefers the newer source manager.</summary>
    public bool PreferNewDSM { get; set; }

    /// <summary>True only when <see cref="PreferNewDSM"/> is set.</summary>
    public bool UseNewWinDSM
    {
        get { return PreferNewDSM; }
    }

    /// <summary>The value of <c>NTWAIN_DSM_PATH</c>, empty when unset.</summary>
    public string ExpectedDsmPath
    {
        get { return Environment.GetEnvironmentVariable(EnvVar) ?? string.Empty; }
    }

    /// <summary>Whether the source manager's folder exists.</summary>
    public bool DsmExists
    {
        get { return Directory.Exists(ExpectedDsmPath); }
    }
}
