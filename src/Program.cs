namespace Reflex.Twain32Bridge;

using System;
using System.Text;
using Reflex.Twain32Bridge.Twain;

/// <summary>
/// Point d'entrée de <c>twain32bridge.exe</c> — pont TWAIN 32 bits piloté en
/// ligne de commande (<c>list</c>, <c>scan</c>, <c>version</c>) qui répond en
/// JSON sur la sortie standard.
///
/// <para><b>Rôle :</b> rendre les absences de DSM, sources indisponibles,
/// annulations et échecs de numérisation en <em>réponses distinguées</em>
/// (code de sortie + JSON) — jamais par exception non gérée.</para>
/// </summary>
static class Program
{
    /// <summary>Étiquette de build renvoyée par la commande <c>version</c>, utile en diagnostic.</summary>
    private const string BuildTag = "MELS-97 / NTwain, (2026-07-23a)";

    /// <summary>
    /// Scan enables the source with its own user interface, and Windows UI needs a single-threaded
    /// apartment.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        // La sortie standard sert à la réponse JSON : on impose l'encodage
        // UTF-8 plutôt que de dépendre de l'encodage de la console hôte.
        try
        {
            Console.OutputEncoding = Encoding.UTF8;
        }
        catch (Exception)
        {
            // La console peut être indisponible sous certaines configurations : pas bloquant.
        }

        // Trace de la ligne de commande reçue (inerte si la trace n'est pas activée).
        Trace.Line("=== twain32bridge " + string.Join(" ", args) + " ===");

        // Anything thrown outside the handled TWAIN cases ends here as exit code 10, with the
        // exception message in errLib.
        try
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: twain32bridge <list|scan> [options]");

                // Only this path and an unknown command exit with 10 without writing JSON to
                // standard output. The caller must handle an empty response.
                return ExitCodes.Internal;
            }

            switch (args[0].ToLowerInvariant())
            {
                case "list":
                    return RunList();

                case "scan":
                    return RunScan(args);

                case "version":
                    // BuildTag is inserted without Quote. It must never contain a double quote or
                    // a backslash, or the JSON breaks.
                    Console.Out.Write("{\"errCode\":0,\"version\":\"" + BuildTag + "\"}");
                    return ExitCodes.Ok;

                default:
                    Console.Error.WriteLine("commande inconnue: " + args[0]);
                    return ExitCodes.Internal;
            }
        }
        catch (Exception ex)
        {
            // filet de sécurité : on ne laisse jamais une exception non gérée sortir, l'appelant
            // reçoit un code lisible au lieu d'un crash silencieux
            Console.Out.Write(Json.Error(ExitCodes.Internal, "Failure", ex.Message));

            return ExitCodes.Internal;
        }
    }

    /// <summary>Code 0 si l'énumération réussit (liste possiblement vide), sinon 3.</summary>
    private static int RunList()
    {
        try
        {
            var devices = TwainInterop.ListSources();

            Console.Out.Write(Json.DeviceList(devices));

            return ExitCodes.Ok;
        }
        catch (TwainDsmUnavailableException ex)
        {
            Console.Out.Write(Json.Error(ExitCodes.DsmUnavailable, "Unavailable", ex.Message));

            return ExitCodes.DsmUnavailable;
        }
    }

    /// <summary><c>scan --device "&lt;nom&gt;" --out "&lt;chemin&gt;"</c> (options dans n'importe quel ordre).</summary>
    private static int RunScan(string[] args)
    {
        string? device = GetOption(args, "--device");
        string? outPath = GetOption(args, "--out");

        // Whitespace-only values are rejected like missing ones, but this path still answers in
        // JSON.
        if (string.IsNullOrWhiteSpace(device) || string.IsNullOrWhiteSpace(outPath))
        {
            Console.Out.Write(Json.Error(ExitCodes.Internal, "Failure", "Paramètres requis manquants : --device et --out."));

            return ExitCodes.Internal;
        }

        try
        {
            var result = TwainInterop.Scan(device, outPath);

            switch (result.State)
            {
                case ScanState.Success:
                    // The path is reported exactly as it was passed, not resolved to a full path.
                    Console.Out.Write(Json.ScanSuccess(outPath));

                    return ExitCodes.Ok;

                case ScanState.Canceled:
                    // The fallback texts cover a result whose Message is null.
                    Console.Out.Write(Json.Error(ExitCodes.Canceled, "Canceled", result.Message ?? "Numérisation annulée."));

                    return ExitCodes.Canceled;

                case ScanState.Unavailable:
                    Console.Out.Write(Json.Error(ExitCodes.Unavailable, "Unavailable", result.Message ?? "Source indisponible."));

                    return ExitCodes.Unavailable;

                default:
                    Console.Out.Write(Json.Error(ExitCodes.Failure, "Failure", result.Message ?? "Échec de la numérisation."));

                    return ExitCodes.Failure;
            }
        }
        catch (TwainDsmUnavailableException ex)
        {
            Console.Out.Write(Json.Error(ExitCodes.DsmUnavailable, "Unavailable", ex.Message));

            return ExitCodes.DsmUnavailable;
        }
    }

    /// <summary>Recherche <paramref name="name"/> (insensible à la casse) et renvoie la valeur suivante, sinon <c>null</c>.</summary>
    private static string? GetOption(string[] args, string name)
    {
        // The loop starts after the command word and stops before the last argument, so a trailing
        // option with no value returns null. The value is not checked, so "scan --device --out f"
        // gives the device "--out".
        for (var i = 1; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }

        return null;
    }
}
