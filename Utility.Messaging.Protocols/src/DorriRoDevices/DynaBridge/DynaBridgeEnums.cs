namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    /// <summary>
    /// The numeric values are sent on the wire; the order is the one of the homing status flags.
    /// </summary>
    public enum DynaBridgeCameraAxis
    {
        Horizontal = 0,
        Vertical = 1,
        Zoom = 2
    }

    /// <summary>
    /// Homing moves to the mechanical zero, or from it to the lens maximum position.
    /// </summary>
    public enum DynaBridgeHomingDirection
    {
        ToZero = 0,
        ToMaximum = 1
    }
}
