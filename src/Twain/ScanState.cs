namespace Reflex.Twain32Bridge.Twain;

/// <summary>
/// États de terminaison d'une numérisation TWAIN, traduits en codes de
/// sortie et en réponse JSON (<c>state</c> + <c>errCode</c> + éventuel
/// <c>errLib</c>). Voir <see cref="ExitCodes"/>.
/// </summary>
internal enum ScanState
{
    /// <summary>La numérisation s'est terminée avec une image écrite dans le chemin de sortie.</summary>
    Success,

    /// <summary>Aucune image reçue : l'utilisateur a annulé la numérisation (fermeture du dialogue du pilote). Code 1.</summary>
    Canceled,

    /// <summary>La source demandée est introuvable ou ne peut pas être ouverte. Code 2.</summary>
    Unavailable,

    /// <summary>La numérisation a échoué en cours (activation de la source,
    /// erreur de transfert, écriture de l'image, délai de 10 min dépassé). Code 4.</summary>
    Failure
}
