namespace Privenex.Application.Requests.Methods.Dtos;

/// <summary>
/// Basisverhalten einer Methode.
/// </summary>
public enum MethodStatus
{
    /// <summary>
    /// Unverändert lassen, Methode ausführen.
    /// </summary>
    NotModified,

    /// <summary>
    /// Methode soll dahingehend geändert werden, das sich
    /// der Frametrigger für ein späteres postprocessing eignet.
    /// Das aktuelle Verhalten der Methode wird modifiziert,
    /// so dass bei <see cref="FastMethodAction.Execute"/> ein stabiles Ergebnis
    /// unter Verwendung der 'upstream' bereitgestellten Frames möglich wird.
    /// </summary>
    ModifiedForPostProcessing,

    /// <summary>
    /// Methode kann für diesen Benutzer nur bei angehaltener Echtzeitebene verwendet werden.
    /// </summary>
    OfflineOnly
}
