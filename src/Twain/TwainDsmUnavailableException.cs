namespace Reflex.Twain32Bridge.Twain;

using System;

/// <summary>
/// Lancée quand le gestionnaire de sources TWAIN n'est pas utilisable
/// (échec de l'ouverture de la session NTwain).
/// </summary>
internal sealed class TwainDsmUnavailableException : Exception
{
    /// <summary>
    /// Program maps this to exit code 3 and state "Unavailable", kept separate from a missing
    /// source, which is code 2.
    /// </summary>
    internal TwainDsmUnavailableException(string message) : base(message)
    {
    }
}
