namespace Reflex.Twain32Bridge;

/// <summary>
/// Codes de sortie normalisés, repris dans le champ <c>errCode</c> de la réponse JSON :
/// <br/>0 OK · 1 Canceled · 2 Unavailable · 3 DSMUnavailable · 4 Failure
/// <br/>+ 10 erreur interne du pont (paramètres manquants, commande inconnue,
/// exception non gérée).
/// </summary>
internal static class ExitCodes
{
    /// <summary>Succès : <c>list</c> renvoie la liste de sources, <c>scan</c> a produit un fichier image dans le chemin de sortie.</summary>
    internal const int Ok = 0;

    /// <summary>L'utilisateur a annulé la numérisation.</summary>
    internal const int Canceled = 1;

    /// <summary>La source TWAIN demandée est introuvable ou ne peut pas être ouverte.</summary>
    internal const int Unavailable = 2;

    /// <summary>Le gestionnaire de sources TWAIN ne peut pas être ouvert.</summary>
    internal const int DsmUnavailable = 3;

    /// <summary>Échec de numérisation (activation de la source, erreur de transfert, écriture de l'image, délai dépassé).</summary>
    internal const int Failure = 4;

    /// <summary>Erreur interne du pont (paramètres manquants, commande inconnue, exception non gérée).</summary>
    internal const int Internal = 10;
}
