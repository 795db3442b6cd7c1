namespace Utility.Messaging.Protocols.ZP500N
{
    /// <summary>
    /// Digits before and after the dot of a reading, e.g. ThreeDotTwo is "123.45".
    /// </summary>
    public enum Zp500NNumericFormat
    {
        ThreeDotTwo,
        FourDotOne
    }
}
