namespace Utility.Messaging.Protocols.Generic
{
    /// <summary>
    /// The one-character commands; each value is the character sent, either case is understood.
    /// </summary>
    public enum GenericTextOneCharMessageName
    {
        StartMeasuring0 = 'S',
        StartMeasuring1 = 's',
        StopMeasuring0 = 'T',
        StopMeasuring1 = 't'
    }
}
