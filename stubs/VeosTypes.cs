// Stand-in for the simulator host's VeosTypes library: the type enumerations that the
// DataLogger component uses. Not the host's own library.
namespace torneTec.Veos.Common.Libraries.VeosTypes
{
    /// <summary>
    /// Base type of a simulator variable. Each type has two names, and both name one value.
    /// </summary>
    public enum BaseType
    {
        BOOL8,
        Boolean = BOOL8,
        SINT8,
        Int8 = SINT8,
        UINT8,
        UInt8 = UINT8,
        SINT16,
        Int16 = SINT16,
        UINT16,
        UInt16 = UINT16,
        SINT32,
        Int32 = SINT32,
        UINT32,
        UInt32 = UINT32,
        SINT64,
        Int64 = SINT64,
        UINT64,
        UInt64 = UINT64,
        FLOAT32,
        Float32 = FLOAT32,
        FLOAT64,
        Float64 = FLOAT64
    }

    public enum Severity
    {
        Information,
        Warning,
        Error
    }

    public enum DialogFormat
    {
        Original,
        Masked,
        ExtendedClientLog
    }

    public enum DataUnit
    {
        NotDefined
    }
}
