namespace Privenex.Domain.Devices.Configurations
{
    /// <summary>
    /// Type of each value in the Modbus registers; 16-bit types take one register, 32-bit two and
    /// 64-bit four.
    /// </summary>
    public enum ModbusDataType
    {
        Int16,
        UInt16,
        Int32,
        UInt32,
        Int64,
        UInt64,
        Float32,
        Float64
    }

    /// <summary>
    /// Which registers the Modbus input reads.
    /// </summary>
    public enum ModbusRegisterType
    {
        Holding,
        Input
    }
}
