namespace Reflex.Twain32Bridge.Twain;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NTwain;
using NTwain.Data;

/// <summary>
/// Façade NTwain : énumération des sources TWAIN et numérisation d'une image
/// native vers un fichier.
/// </summary>
internal static class TwainInterop
{
    /// <summary>
    /// Temps maximal d'attente d'une numérisation complète, quoi qu'il arrive
    /// côté pilote (action manuelle attendue, pilote bloqué…) — évite de
    /// bloquer indéfiniment l'appelant.
    /// </summary>
    private static readonly TimeSpan ScanTimeout = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Énumère les noms des sources TWAIN connues du gestionnaire de sources,
    /// dans l'ordre retourné par celui-ci.
    /// </summary>
    /// <exception cref="TwainDsmUnavailableException">
    /// Levée quand l'ouverture du gestionnaire de sources TWAIN échoue.
    /// </exception>
    internal static List<string> ListSources()
    {
        var session = CreateSession();

        var rc = session.Open();
        Trace.Line("NTwain session.Open rc=" + rc);

        if (rc != ReturnCode.Success)
        {
            throw new TwainDsmUnavailableException(
                "Ouverture du gestionnaire de sources TWAIN impossible (NTwain rc=" + rc + ")."
            );
        }

        // The try starts only after a successful Open, so Close runs only on an open session.
        try
        {
            var names = new List<string>();

            foreach (var src in session.GetSources())
            {
                // Blank names are skipped. Duplicate names are kept.
                if (!string.IsNullOrWhiteSpace(src.Name))
                {
                    // on retire les espaces de bordure du nom renvoyé par la source
                    names.Add(src.Name.Trim());
                    // This logs the untrimmed name, so it can differ from the listed one by
                    // surrounding spaces.
                    Trace.Line("source disponible : " + src.Name);
                }
            }

            return names;
        }
        finally
        {
            session.Close();
        }
    }

    /// <summary>
    /// Ouvre <paramref name="device"/> et demande une image TWAIN native vers <paramref name="outPath"/>.
    /// Les états d'erreur (source introuvable, transfert en échec, annulation,
    /// délai dépassé) sont remontés dans <see cref="ScanResult.State"/>.
    /// </summary>
    /// <exception cref="TwainDsmUnavailableException">
    /// Levée uniquement quand l'ouverture du gestionnaire de sources TWAIN échoue.
    /// </exception>
    internal static ScanResult Scan(string device, string outPath)
    {
        var session = CreateSession();

        // This default stays only if the source is disabled without any transfer or transfer
        // error. TransferCanceled does not change it, so no image reports Canceled.
        ScanResult result = new ScanResult(ScanState.Canceled, "Aucune image reçue");

        using var finished = new ManualResetEventSlim(false);

        // Every handler overwrites result. The last transfer event before SourceDisabled decides
        // the outcome.
        session.DataTransferred += (sender, e) =>
        {
            try
            {
                using var stream = e.GetNativeImageStream();

                if (stream == null)
                {
                    result = new ScanResult(ScanState.Failure, "Flux image natif indisponible");
                    Trace.Line("DataTransferred : flux image null");

                    return;
                }

                // FileMode.Create overwrites an existing file. If several images arrive, each
                // replaces the previous, and only the last one remains.
                using var output = new FileStream(outPath, FileMode.Create, FileAccess.Write);

                stream.CopyTo(output);

                result = new ScanResult(ScanState.Success, null);
                Trace.Line("DataTransferred : image écrite -> " + outPath);
            }
            catch (Exception ex)
            {
                result = new ScanResult(ScanState.Failure, "Écriture de l'image : " + ex.Message);
                Trace.Line("DataTransferred exception : " + ex.Message);
            }
        };

        session.TransferError += (sender, e) =>
        {
            result = new ScanResult(ScanState.Failure, "Erreur de transfert (rc=" + e.ReturnCode + ")");
            Trace.Line("TransferError rc=" + e.ReturnCode);
        };

        session.TransferCanceled += (sender, e) =>
        {
            Trace.Line("TransferCanceled");
        };

        session.SourceDisabled += (sender, e) =>
        {
            Trace.Line("SourceDisabled -> fin de session");
            // This is the only place that releases the wait. Without SourceDisabled, Scan returns
            // only after ScanTimeout.
            finished.Set();
        };

        var sessionRc = session.Open();
        Trace.Line("NTwain session.Open rc=" + sessionRc);

        if (sessionRc != ReturnCode.Success)
        {
            throw new TwainDsmUnavailableException(
                "Ouverture du gestionnaire de sources TWAIN impossible (NTwain rc=" + sessionRc + ")."
            );
        }

        DataSource? selected = null;

        try
        {
            // The match trims and ignores case, like the names ListSources returns, so a listed
            // name can be passed back. The device argument itself is not trimmed.
            selected = session.GetSources().FirstOrDefault(s =>
                string.Equals(s.Name?.Trim(), device, StringComparison.OrdinalIgnoreCase)
            );

            if (selected == null)
            {
                Trace.Line("source introuvable : " + device);

                return new ScanResult(ScanState.Unavailable, "Source TWAIN introuvable : " + device);
            }

            var openRc = selected.Open();
            Trace.Line("source.Open rc=" + openRc);

            if (openRc != ReturnCode.Success)
            {
                return new ScanResult(ScanState.Unavailable, "Ouverture de la source impossible (rc=" + openRc + ")");
            }

            // This shows the driver's dialog with no parent window handle.
            var enableRc = selected.Enable(SourceEnableMode.ShowUI, false, IntPtr.Zero);
            Trace.Line("source.Enable(ShowUI) rc=" + enableRc);

            if (enableRc != ReturnCode.Success)
            {
                return new ScanResult(ScanState.Failure, "Activation de la source impossible (rc=" + enableRc + ")");
            }

            // On timeout the result is discarded, even if an image was already written.
            if (!finished.Wait(ScanTimeout))
            {
                Trace.Line("Délai d'attente de fin de numérisation dépassé");

                return new ScanResult(ScanState.Failure, "Délai de numérisation dépassé");
            }

            return result;
        }
        finally
        {
            // Each close has its own try, so a failing source close still lets the session close.
            // No cleanup exception replaces the returned result.
            try
            {
                // The IsOpen check covers a source that was found but never opened.
                if (selected != null && selected.IsOpen)
                {
                    var closeRc = selected.Close();
                    Trace.Line("source.Close rc=" + closeRc);
                }
            }
            catch (Exception ex)
            {
                Trace.Line("source.Close exception : " + ex.Message);
            }

            try
            {
                session.Close();
            }
            catch (Exception ex)
            {
                Trace.Line("session.Close exception : " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Session NTwain identifiée comme application du groupe de données image.
    /// </summary>
    private static TwainSession CreateSession()
    {
        // This runs before each session is built because the DSM preference must be set before any
        // NTwain session exists.
        ConfigureDsm();

        return new TwainSession(TWIdentity.Create(
            DataGroups.Image,
            new Version(1, 0, 0),
            "WelneLin",
            "MyEasyLocalService",
            "twain32bridge",
            "Pont TWAIN 32 bits pour MyEasyLocalService"
        ));
    }

    /// <summary>
    /// Préférence DSM : désactive <c>PreferNewDSM</c> avant toute création de
    /// session NTwain, puis journalise la configuration retenue (utilisation
    /// du nouveau DSM, chemin attendu, présence du fichier).
    /// </summary>
    private static void ConfigureDsm()
    {
        try
        {
            // A failure here is only traced, and the session is created with whatever preference
            // is current.
            NTwain.PlatformInfo.Current.PreferNewDSM = false;
        }
        catch (Exception ex)
        {
            Trace.Line("PreferNewDSM non modifiable : " + ex.Message);
        }

        var platform = NTwain.PlatformInfo.Current;

        Trace.Line(
            "DSM: preferNewDSM=false useNewWinDSM=" + platform.UseNewWinDSM.ToString()
            + " expectedPath=" + platform.ExpectedDsmPath
            + " exists=" + platform.DsmExists.ToString()
        );
    }
}
