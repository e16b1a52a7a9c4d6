namespace Reflex.Twain32Bridge.Twain;

/// <summary>
/// Résultat d'une numérisation par le pont : état de terminaison +
/// message lisible (transmis en JSON dans <c>errLib</c>).
/// </summary>
internal readonly record struct ScanResult(ScanState State, string Message);
