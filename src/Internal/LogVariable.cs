using System;


namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using torneTec.Veos.Common.Components.DataLogger.Exceptions;
    using torneTec.Veos.Common.Components.DataLogger.Messages;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.WcfTypes;

    using Properties;

    /// <summary>
    /// This class contains the information of a Log Variable.
    /// </summary>
    [Serializable]
    internal class LogVariable : DataLoggerBase, ILogVariable
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="LogVariable"/> class.
        /// </summary>
        public LogVariable()
            : base(null)
        { 
            // Intentionally left empty - just to provide a default constructor to support BinaryFormatters
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogVariable"/> class.
        /// </summary>
        /// <param name="owner">Owner of this solution.</param>
        public LogVariable(IDataLoggerBase owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogVariable"/> class.
        /// </summary>
        /// <param name="owner">Owner of this object.</param>
        /// <param name="variable">The parameter describes the kind of buffer that will be used.</param>
        public LogVariable(IDataLoggerBase owner, IExtendedVariableDescriptor variable)
            : base(owner)
        {
            // The buffer comes from the shared factory and is sized by the factory's current
            // settings.
            this.Initialize(variable);
        }       

        /// <summary>
        /// Initializes a new instance of the <see cref="LogVariable"/> class.
        /// </summary>
        /// <param name="owner">Owner of this object.</param>
        /// <param name="variable">The parameter describes the kind of buffer that will be used.</param>
        /// <param name="sizeOfBuffer">The size of buffer.</param>
        public LogVariable(IDataLoggerBase owner, IExtendedVariableDescriptor variable, int sizeOfBuffer)
            : base(owner)
        {
            this.Initialize(variable, sizeOfBuffer);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogVariable"/> class.
        /// </summary>
        /// <param name="owner">Owner of this object.</param>
        /// <param name="ringbuffer">The buffer that is used.</param>
        public LogVariable(IDataLoggerBase owner, ISimulatorDataRingBuffer ringbuffer)
            : base(owner)
        {
            this.Initialize(ringbuffer);
        }
        #endregion

        #region methods

        /// <summary>
        /// Initialize LogVariable.
        /// </summary>
        /// <param name="variable">The parameter describes the kind of buffer that will be used.</param>
        public void Initialize(IExtendedVariableDescriptor variable)
        {
            // Any earlier buffer is replaced, not merged.
            this.ValueStore = SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable);
        }

        /// <summary>
        /// Initialize LogVariable.
        /// </summary>
        /// <param name="ringBuffer">Buffer containing the values.</param>
        public void Initialize(ISimulatorDataRingBuffer ringBuffer)
        {
            // The given buffer is adopted as is; a null argument leaves the variable without a
            // value store.
            this.ValueStore = ringBuffer;
        }

        /// <summary>
        /// Adds a value to the LogVariable value store.
        /// </summary>
        /// <param name="value">Data that shall be stored.</param>
        /// <param name="startIndex">Start index in the value array.</param>
        /// <param name="size">Size in bytes of the value.</param>
        /// <param name="type">Type of the value.</param>
        public void AddValueToValueStore(Byte[] value, int startIndex, int size, BaseType type)
        {
            if (this.ValueStore == null)
            {
                // This is the case after the default constructor or after Delete, where no buffer
                // is attached.
                throw new ValueStoreNotInitializedException(
                    string.Format(Resources.ValueStoreNotInitialized, "LogVariable"));
            }

            this.ValueStore.Put(value, startIndex, size, type);
        }

        /// <summary>
        /// Changes underlying buffer (circular buffer) from normal mode to ringbuffer mode (max size is fixed with as many items, becomes circular and throws no buffer full errors).
        /// </summary>
        public void ActivateRingbufferMode()
        {
            if (this.ValueStore != null)
            {
                // A variable without a buffer is left unchanged rather than raising an error.
                this.ValueStore.RingBufferMode = true;
            }
        }

        /// <summary>
        /// Changes underlying buffer (circular buffer) from ringbuffer mode ('fixed size circular buffer' that accepts infinite amount of data by roll-over) to normal circular buffer that has a variable size.
        /// </summary>
        public void DeactivateRingbufferMode()
        {
            if (this.ValueStore != null)
            {
                this.ValueStore.RingBufferMode = false;
            }
        }

        #endregion

        /// <summary>
        /// Deletes all the log data held by this instance, making a controlled (Garbage Collection) break
        /// between the removal of a log variable and its underlying implementation. 
        /// </summary>
        internal void Delete()
        {
            // Once the buffer is dropped, AddValueToValueStore throws and shrinking skips this
            // variable.
            this.ValueStore = null; 
        }

        #region extensions
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="variable">Variable.</param>
        /// <param name="sizeOfBuffer">Size of buffer.</param>
        private void Initialize(IExtendedVariableDescriptor variable, int sizeOfBuffer)
        {
            this.ValueStore = SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable, sizeOfBuffer);
        }
        #endregion

        #region attributes

        /// <summary>
        /// Gets the parent that holds this log variable (measurement raster).
        /// </summary>
        public IMeasurementRaster MeasurementRaster
        {
            get
            {
                // Resolved through the owner chain on every access, so it follows whatever Owner
                // currently holds.
                return DataLoggerHelper.FindMeasurementRaster(this);
            }
        }
        
        /// <summary>
        /// Gets the value store, the place where every value of that variable is stored.
        /// </summary>
        public ISimulatorDataRingBuffer ValueStore { get; private set; }
        #endregion

    }
}
