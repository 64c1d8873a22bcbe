using System;
using System.Runtime.Serialization;

using torneTec.Veos.Common.Components.DataLogger.Properties;
using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    ///   A typed ring buffer holding the simulator values of one variable.
    /// </summary>
    [Serializable]
    public class SimulatorDataRingBuffer : ISimulatorDataRingBuffer, ISerializable
    {
        /// <summary>
        /// Sync lock.
        /// </summary>
        private static object accessLock = new object();

        /// <summary>
        /// The descriptor fixes the base type, its size in bytes and the optional scaling. The
        /// choice of typed buffer depends on it.
        /// </summary>
        private IExtendedVariableDescriptor variable;

        private IRingBuffer<bool> boolRingBuffer;
        private IRingBuffer<byte> byteRingBuffer;
        private IRingBuffer<sbyte> sbyteRingBuffer;
        private IRingBuffer<short> shortRingBuffer;
        private IRingBuffer<ushort> ushortRingBuffer;
        private IRingBuffer<int> intRingBuffer;
        private IRingBuffer<uint> uintRingBuffer;
        private IRingBuffer<long> longRingBuffer;
        private IRingBuffer<ulong> ulongRingBuffer;
        private IRingBuffer<float> floatRingBuffer;
        private IRingBuffer<double> doubleRingBuffer;

        /// <summary>
        /// Points to whichever typed buffer exists. It is used for size, mode and event handling
        /// that do not depend on the element type.
        /// </summary>
        private IRingBuffer activeRingBuffer;

        /// <summary>
        /// Event that is raised after the ringbuffer was resized.
        /// </summary>
        public event BufferResizedHandler OnBufferResized;

        /// <summary>
        /// Event that is raised before the ringbuffer is resized.
        /// </summary>
        public event BufferResizeHandler OnBufferResize;

        #region Ctor, Dtor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <param name="maximumNumberOfItems">Buffer size.</param>
        /// <param name="startNumberOfItems">Start buffer size.</param>
        /// <exception cref="System.ArgumentException"></exception>
        public SimulatorDataRingBuffer(IExtendedVariableDescriptor variable, int maximumNumberOfItems,
            int startNumberOfItems)
        {
            this.variable = variable;

            // Exactly one typed buffer is created, matching the variable's base type, and
            // activeRingBuffer points to it. The other ten stay null. Each typed Put and Get
            // overload relies on that null to reject a type that does not match the variable.
            switch (variable.BaseType)
            {
                case Libraries.VeosTypes.BaseType.Boolean:
                    boolRingBuffer = new RingBuffer<bool>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = boolRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Int8:
                    sbyteRingBuffer = new RingBuffer<sbyte>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = sbyteRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.UInt8:
                    byteRingBuffer = new RingBuffer<byte>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = byteRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Int16:
                    shortRingBuffer = new RingBuffer<short>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = shortRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.UInt16:
                    ushortRingBuffer = new RingBuffer<ushort>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = ushortRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Int32:
                    intRingBuffer = new RingBuffer<int>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = intRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.UInt32:
                    uintRingBuffer = new RingBuffer<uint>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = uintRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Int64:
                    longRingBuffer = new RingBuffer<long>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = longRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.UInt64:
                    ulongRingBuffer = new RingBuffer<ulong>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = ulongRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Float32:
                    floatRingBuffer = new RingBuffer<float>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = floatRingBuffer;
                    break;
                case Libraries.VeosTypes.BaseType.Float64:
                    doubleRingBuffer = new RingBuffer<double>(maximumNumberOfItems, startNumberOfItems);
                    activeRingBuffer = doubleRingBuffer;
                    break;
                // Any base type without a typed buffer is rejected here. The object never exists
                // without an active buffer, and ConnectEvents below relies on that.
                default:
                    throw new ArgumentException(string.Format(Resources.UnsupportedSimulatorDataType,
                        variable.BaseType.ToString()));
            }

            // Forwards resize notices from the typed buffer to this wrapper's own events. This
            // must run after activeRingBuffer is set, or it would dereference null.
            ConnectEvents();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimulatorDataRingBuffer"/> class.
        /// Serialization.
        /// </summary>
        /// <param name="info">The serialization information.</param>
        /// <param name="context">The streaming context.</param>
        protected SimulatorDataRingBuffer(SerializationInfo info, StreamingContext context)
        {
            // Entry names must stay the same as the keys written in GetObjectData. A renamed key
            // breaks reading data that was already serialized.
            variable = (IExtendedVariableDescriptor)info.GetValue("variable", typeof(IExtendedVariableDescriptor));
            boolRingBuffer = (IRingBuffer<bool>)info.GetValue("boolRingBuffer", typeof(IRingBuffer<bool>));
            byteRingBuffer = (IRingBuffer<byte>)info.GetValue("byteRingBuffer", typeof(IRingBuffer<byte>));
            sbyteRingBuffer = (IRingBuffer<sbyte>)info.GetValue("sbyteRingBuffer", typeof(IRingBuffer<sbyte>));
            shortRingBuffer = (IRingBuffer<short>)info.GetValue("shortRingBuffer", typeof(IRingBuffer<short>));
            ushortRingBuffer = (IRingBuffer<ushort>)info.GetValue("ushortRingBuffer", typeof(IRingBuffer<ushort>));
            intRingBuffer = (IRingBuffer<int>)info.GetValue("intRingBuffer", typeof(IRingBuffer<int>));
            uintRingBuffer = (IRingBuffer<uint>)info.GetValue("uintRingBuffer", typeof(IRingBuffer<uint>));
            longRingBuffer = (IRingBuffer<long>)info.GetValue("longRingBuffer", typeof(IRingBuffer<long>));
            ulongRingBuffer = (IRingBuffer<ulong>)info.GetValue("ulongRingBuffer", typeof(IRingBuffer<ulong>));
            floatRingBuffer = (IRingBuffer<float>)info.GetValue("floatRingBuffer", typeof(IRingBuffer<float>));
            doubleRingBuffer = (IRingBuffer<double>)info.GetValue("doubleRingBuffer", typeof(IRingBuffer<double>));
            // The active buffer is restored as its own entry. The formatter resolves it to the
            // same object as the one non-null typed field, so both keep pointing at one buffer.
            activeRingBuffer = (IRingBuffer)info.GetValue("activeRingBuffer", typeof(IRingBuffer));

            // Event subscriptions are not part of the serialized state, so they are wired again
            // after the buffers are restored.
            ConnectEvents();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The variable.
        /// </summary>
        public IExtendedVariableDescriptor Variable
        {
            get { return variable; }
        }

        /// <summary>
        /// The byte count of the data (only valid buffer entries are relevant).
        /// </summary>
        public int ByteCount
        {
            // Size in bytes of the allocated array, not of the valid items. For example, an array
            // size of 100 with an 8-byte Float64 base type gives 800 bytes.
            get { return activeRingBuffer.ArraySize * variable.BaseTypeSize; }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the ringbuffer.
        /// </summary>
        public object AccessLock
        {
            // The lock object is static, so every instance hands out the same one. Locking it
            // serializes access across all buffers, not only this one.
            get { return accessLock; }
        }

        /// <summary>
        /// Gets the array size.
        /// </summary>
        public int ArraySize
        {
            get { return activeRingBuffer.ArraySize; }
        }

        /// <summary>
        /// Gets the maximum number of items the ringbuffer can hold.
        /// </summary>
        public int MaximumNumberOfItems
        {
            get { return activeRingBuffer.MaximumNumberOfItems; }
        }

        /// <summary>
        /// Gets the number of items.
        /// </summary>
        public int NumberOfItems
        {
            get { return activeRingBuffer.NumberOfItems; }
        }

        /// <summary>
        /// Gets the overall number of items, including discareded ones (e. g. not enough space).
        /// </summary>
        public int OverallNumberOfItems
        {
            get { return activeRingBuffer.OverallNumberOfItems; }
        }

        /// <summary>
        /// Is true if data had to be discarded.
        /// </summary>
        public bool Overflow
        {
            get { return activeRingBuffer.Overflow; }
        }

        /// <summary>
        /// Is true if the ringbuffer is in ring mode.
        /// </summary>
        public bool RingBufferMode
        {
            get { return activeRingBuffer.RingBufferMode; }
            // The mode is kept by the typed buffer itself, so setting it here changes that buffer
            // directly.
            set { activeRingBuffer.RingBufferMode = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the ring buffer.
        /// Contents are not deleted, but simply considered invalid.
        /// </summary>
        public void Reset()
        {
            // Only the inner bookkeeping is reset. The array and its old values stay in place
            // until they are overwritten.
            activeRingBuffer.Reset();
        }

        /// <summary>
        /// Minimizes the ring buffer to a size of one item.
        /// </summary>
        public void Minimize()
        {
            activeRingBuffer.Minimize();
        }

        /// <summary>
        /// Deletes the ringbuffer and frees all referenced values (and buffers).
        /// </summary>
        public void Delete()
        {
            // Delete can be called more than once. After the first call activeRingBuffer is null
            // and later calls do nothing. Events are detached before the typed buffer is deleted,
            // so its teardown no longer reaches this wrapper.
            if (activeRingBuffer != null)
            {
                DisconnectEvents();
                activeRingBuffer.Delete();
                boolRingBuffer = null;
                byteRingBuffer = null;
                sbyteRingBuffer = null;
                shortRingBuffer = null;
                ushortRingBuffer = null;
                intRingBuffer = null;
                uintRingBuffer = null;
                longRingBuffer = null;
                ulongRingBuffer = null;
                floatRingBuffer = null;
                doubleRingBuffer = null;
                // After this point, every member that reads activeRingBuffer or variable-dependent
                // typed buffers throws a NullReferenceException. The typed Put and Get overloads
                // throw DataLoggerException instead.
                activeRingBuffer = null;
            }
        }

        #endregion

        #region Put

        /// <summary>
        /// Adds a value received as BLOB to the ring buffer, without rescaling or unit conversion.
        /// </summary>
        /// <param name="item">The byte array containing the value.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="size">The number of elements contained in item that should be used as value.</param>
        /// <param name="dataType">The data type as stated in the SimulationData Blob.</param>
        public void Put(byte[] item, int startIndex, int size, Libraries.VeosTypes.BaseType dataType)
        {
            // The type stated in the blob must match the variable's own base type. The switch
            // below therefore always finds the one typed buffer that the constructor created.
            if (dataType != variable.BaseType)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    variable.BaseType.ToString()));
            // Only the bytes left after startIndex are checked, and they must be at least one
            // element wide. The size argument plays no part in this check, and any bytes past the
            // first element are ignored. For a Float64 variable with an 8-byte element, an array
            // of 12 bytes with startIndex 6 leaves 6 bytes and throws. BitConverter would throw
            // anyway, but this check gives a logger-specific message instead.
            if (item.Length - startIndex < variable.BaseTypeSize)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongByteSize,
                    (item.Length - startIndex).ToString()));

            // BitConverter reads in the machine's byte order, so the blob is expected in that same
            // order. UInt8 and Int8 take a single byte and have no byte order.
            switch (variable.BaseType)
            {
                case Libraries.VeosTypes.BaseType.Boolean:
                    // BitConverter.ToBoolean treats any nonzero byte as true.
                    boolRingBuffer.Put(BitConverter.ToBoolean(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.Int8:

                    byte int8val = item[startIndex];
                    sbyte int8signedVal;
                    // A byte above 127 has its sign bit set and must be read as negative. A plain
                    // unchecked cast would give the same result, but this form spells out the
                    // mapping.
                    if (int8val > sbyte.MaxValue)
                    {
                        // Turns a raw byte above 127 into its two's complement negative value. For
                        // example, 200 becomes 256 - 200 = 56 and is stored as -56, and 255
                        // becomes -1. For 128 the byte keeps the value 128, and -128 still fits in
                        // an sbyte, so the full range -128..127 is covered without overflow.
                        int8val = (byte)(256 - int8val);
                        int8signedVal = (sbyte)(-int8val);
                    }
                    else
                    {
                        int8signedVal = (sbyte)int8val;
                    }
                    sbyteRingBuffer.Put(int8signedVal);

                    break;

                case Libraries.VeosTypes.BaseType.UInt8:
                    byteRingBuffer.Put(item[startIndex]);
                    break;

                case Libraries.VeosTypes.BaseType.Int16:
                    shortRingBuffer.Put(BitConverter.ToInt16(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.UInt16:
                    ushortRingBuffer.Put(BitConverter.ToUInt16(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.Int32:
                    intRingBuffer.Put(BitConverter.ToInt32(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.UInt32:
                    uintRingBuffer.Put(BitConverter.ToUInt32(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.Int64:
                    longRingBuffer.Put(BitConverter.ToInt64(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.UInt64:
                    ulongRingBuffer.Put(BitConverter.ToUInt64(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.Float32:
                    floatRingBuffer.Put(BitConverter.ToSingle(item, startIndex));
                    break;

                case Libraries.VeosTypes.BaseType.Float64:
                    doubleRingBuffer.Put(BitConverter.ToDouble(item, startIndex));
                    break;
            }
        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(bool item)
        {
            // A null field means the variable has a different base type. The value is rejected
            // instead of being converted.
            if (boolRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Boolean"));
            boolRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(sbyte item)
        {
            if (sbyteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Int8"));
            sbyteRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(byte item)
        {
            if (byteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "UInt8"));
            byteRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(short item)
        {
            if (shortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Int16"));
            shortRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(ushort item)
        {
            if (ushortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "UInt16"));
            ushortRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(int item)
        {
            if (intRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Int32"));
            intRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(uint item)
        {
            if (uintRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "UInt32"));
            uintRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(long item)
        {
            if (longRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Int64"));
            longRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(ulong item)
        {
            if (ulongRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "UInt64"));
            ulongRingBuffer.Put(item);

        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(float item)
        {
            if (floatRingBuffer == null)
                throw new Exceptions.DataLoggerException(
                    String.Format(Resources.AddWrongDataType, "Float32"));

            floatRingBuffer.Put(item);
        }

        /// <summary>
        /// Stores a simulator value.
        /// </summary>
        /// <param name="item">The value.</param>
        public void Put(double item)
        {
            if (doubleRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.AddWrongDataType,
                    "Float64"));

            doubleRingBuffer.Put(item);
        }

        #endregion

        #region Get

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public bool GetBoolean(int index)
        {
            // Rejects reading with an accessor that does not match the variable's base type. No
            // conversion between types is attempted.
            if (boolRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Boolean"));
            // FIFO index: 0 is the oldest valid item, in arrival order.
            return boolRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public bool GetBooleanAtRealIndex(int index)
        {
            if (boolRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Boolean"));
            // Real index addresses the storage array directly, independent of where the ring
            // currently starts.
            return boolRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public sbyte GetInt8(int index)
        {
            if (sbyteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int8"));
            return sbyteRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public sbyte GetInt8AtRealIndex(int index)
        {
            if (sbyteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int8"));
            return sbyteRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public byte GetUInt8(int index)
        {
            if (byteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt8"));
            return byteRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public byte GetUInt8AtRealIndex(int index)
        {
            if (byteRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt8"));
            return byteRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public short GetInt16(int index)
        {
            if (shortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int16"));
            return shortRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public short GetInt16AtRealIndex(int index)
        {
            if (shortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int16"));
            return shortRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public ushort GetUInt16(int index)
        {
            if (ushortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt16"));
            return ushortRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public ushort GetUInt16AtRealIndex(int index)
        {
            if (ushortRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt16"));
            return ushortRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public int GetInt32(int index)
        {
            if (intRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int32"));
            return intRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public int GetInt32AtRealIndex(int index)
        {
            if (intRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int32"));
            return intRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public uint GetUInt32(int index)
        {
            if (uintRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt32"));
            return uintRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public uint GetUInt32AtRealIndex(int index)
        {
            if (uintRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt32"));
            return uintRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public long GetInt64(int index)
        {
            if (longRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int64"));
            return longRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public long GetInt64AtRealIndex(int index)
        {
            if (longRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Int64"));
            return longRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public ulong GetUInt64(int index)
        {
            if (ulongRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt64"));
            return ulongRingBuffer.Get(index);
        }

        /// <summary>
        /// Returns a simulator value, indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public ulong GetUInt64AtRealIndex(int index)
        {
            if (ulongRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "UInt64"));
            return ulongRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Gets the value indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public float GetFloat32(int index)
        {
            if (floatRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Float32"));

            return floatRingBuffer.Get(index);
        }

        /// <summary>
        /// Gets the value indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public float GetFloat32AtRealIndex(int index)
        {
            if (floatRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Float32"));

            return floatRingBuffer.GetAtRealIndex(index);
        }

        /// <summary>
        /// Gets the value indexed by the FIFO order.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public double GetFloat64(int index)
        {
            if (doubleRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Float64"));

            return doubleRingBuffer.Get(index);
        }

        /// <summary>
        /// Gets the value indexed by the real index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public double GetFloat64AtRealIndex(int index)
        {
            if (doubleRingBuffer == null)
                throw new Exceptions.DataLoggerException(String.Format(Resources.GetWrongDataType,
                    "Float64"));

            return doubleRingBuffer.GetAtRealIndex(index);
        }

        #endregion

        #region Misc Get, Set

        /// <summary>
        /// Gets the internal double value (without scaling).
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public double GetInternalValue(int index)
        {
            // Dispatches on the variable's base type rather than on which field is non-null. That
            // is equivalent, because the constructor creates only the matching buffer.
            switch (variable.BaseType)
            {
                // Booleans are mapped to 1.0 and 0 so they can be plotted and scaled like numbers.
                case Libraries.VeosTypes.BaseType.Boolean: return GetBoolean(index) ? 1.0 : 0;
                case Libraries.VeosTypes.BaseType.Int8: return sbyteRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.UInt8: return byteRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.Int16: return shortRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.UInt16: return ushortRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.Int32: return intRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.UInt32: return uintRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.Int64: return longRingBuffer.Get(index);
                // Int64 and UInt64 values above 2^53 in magnitude lose precision when widened to
                // double.
                case Libraries.VeosTypes.BaseType.UInt64: return ulongRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.Float32: return floatRingBuffer.Get(index);
                case Libraries.VeosTypes.BaseType.Float64: return doubleRingBuffer.Get(index);
                // This throws only for base types the constructor already rejects. It is reachable
                // only through a deserialized variable with such a type.
                default: throw new Exceptions.DataLoggerException("Wrong data type");
            }
        }

        /// <summary>
        /// Gets the physical double value (with appropriate scaling applied, if any).
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The value.</returns>
        public double GetPhysicalValue(int index)
        {
            // The raw value is read in FIFO order, so the index has the same meaning as in the
            // typed Get methods.
            double value = GetInternalValue(index);
            // Without scaling, the physical value equals the internal value. With scaling, the
            // internal value is passed through the variable's Compute.
            if (variable.Scaling != null)
                value = variable.Scaling.Compute(value);
            return value;
        }

        #endregion

        #region ISerializable Members

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Every typed field is written, including the null ones. This keeps the key set fixed,
            // so the deserializing constructor can read all keys regardless of base type.
            info.AddValue("variable", variable);
            info.AddValue("boolRingBuffer", boolRingBuffer);
            info.AddValue("byteRingBuffer", byteRingBuffer);
            info.AddValue("sbyteRingBuffer", sbyteRingBuffer);
            info.AddValue("shortRingBuffer", shortRingBuffer);
            info.AddValue("ushortRingBuffer", ushortRingBuffer);
            info.AddValue("intRingBuffer", intRingBuffer);
            info.AddValue("uintRingBuffer", uintRingBuffer);
            info.AddValue("longRingBuffer", longRingBuffer);
            info.AddValue("ulongRingBuffer", ulongRingBuffer);
            info.AddValue("floatRingBuffer", floatRingBuffer);
            info.AddValue("doubleRingBuffer", doubleRingBuffer);
            info.AddValue("activeRingBuffer", activeRingBuffer);
        }

        #endregion

        #region RingBuffer Events

        /// <summary>
        /// Connects to the events of the contained activeRingBuffer.
        /// </summary>
        private void ConnectEvents()
        {
            activeRingBuffer.OnBufferResized += ActiveRingBufferOnBufferResized;
            activeRingBuffer.OnBufferResize += ActiveRingBufferOnBufferResize;
        }

        /// <summary>
        /// Disconneccts from the events of the contained activeRingBuffer.
        /// </summary>
        private void DisconnectEvents()
        {
            // Handlers must be removed from the same buffer they were added to. This is called
            // only while activeRingBuffer is still set.
            activeRingBuffer.OnBufferResized -= ActiveRingBufferOnBufferResized;
            activeRingBuffer.OnBufferResize -= ActiveRingBufferOnBufferResize;
        }

        /// <summary>
        /// Raises the OnBufferResized event for this SimulatorDataRingBfufer
        /// if the contained activeBuffer emits OnBufferResized.
        /// </summary>
        /// <param name="ringBuffer">The ring buffer.</param>
        /// <param name="oldSize">Old size.</param>
        /// <param name="newSize">New size.</param>
        private void ActiveRingBufferOnBufferResized(IRingBuffer ringBuffer, int oldSize, int newSize)
        {
            // The notice is forwarded with this wrapper as sender instead of the inner buffer.
            // Listeners then see the SimulatorDataRingBuffer they subscribed to.
            if (OnBufferResized != null)
            {
                OnBufferResized(this, oldSize, newSize);
            }
        }

        /// <summary>
        /// Raises the OnBufferResize event for this SimulatorDataRingBfufer
        /// if the contained activeBuffer emits OnBufferResize.
        /// </summary>
        /// <param name="ringBuffer">The ring buffer.</param>
        /// <param name="oldSize">Old size.</param>
        /// <param name="newSize">New size.</param>
        /// <param name="allowedSize">Allowed size.</param>
        private void ActiveRingBufferOnBufferResize(IRingBuffer ringBuffer, int oldSize, int newSize, out int allowedSize)
        {
            // The requested size is the default answer. If no one subscribes to this wrapper's
            // event, the resize is allowed as asked.
            allowedSize = newSize;
            if (OnBufferResize != null)
            {
                // A subscriber may overwrite allowedSize. When several subscribers are attached,
                // the value set by the last one is passed back to the typed buffer.
                OnBufferResize(this, oldSize, newSize, out allowedSize);
            }
        }

        #endregion
    }
}
