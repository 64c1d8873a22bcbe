namespace torneTec.Veos.Common.Components.DataLogger
{
    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    /// <summary>
    /// Raised after a ring buffer was resized.
    /// </summary>
    public delegate void BufferResizedHandler(IRingBuffer ringBuffer, int oldSize, int newSize);

    /// <summary>
    /// Raised before a ring buffer is resized; a handler may lower the allowed size.
    /// </summary>
    public delegate void BufferResizeHandler(IRingBuffer ringBuffer, int oldSize, int newSize, out int allowedSize);

    /// <summary>
    /// A buffer of a fixed or growing number of items; in ring buffer mode the oldest items are overwritten.
    /// </summary>
    public interface IRingBuffer
    {
        int ArraySize { get; }

        int MaximumNumberOfItems { get; }

        int NumberOfItems { get; }

        int OverallNumberOfItems { get; }

        bool Overflow { get; }

        bool RingBufferMode { get; set; }

        event BufferResizedHandler OnBufferResized;

        event BufferResizeHandler OnBufferResize;

        void Reset();

        void Minimize();

        void Delete();
    }

    /// <summary>
    /// The ring buffer of one simulator variable, read by its base type.
    /// </summary>
    public interface ISimulatorDataRingBuffer : IRingBuffer
    {
        IExtendedVariableDescriptor Variable { get; }

        int ByteCount { get; }

        void Put(byte[] item, int startIndex, int size, BaseType dataType);

        bool GetBoolean(int index);

        sbyte GetInt8(int index);

        byte GetUInt8(int index);

        short GetInt16(int index);

        ushort GetUInt16(int index);

        int GetInt32(int index);

        uint GetUInt32(int index);

        long GetInt64(int index);

        ulong GetUInt64(int index);

        float GetFloat32(int index);

        double GetFloat64(int index);

        double GetPhysicalValue(int index);
    }
}
