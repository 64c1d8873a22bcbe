namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using System;

    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
    using torneTec.Veos.Common.Components.DataLogger.Exceptions;
    using torneTec.Veos.Common.Components.DataLogger.Properties;

    /// <summary>
    /// Owns a list of logvariables and the timevalues of the measured values.
    /// </summary>
    [Serializable]
    internal class MeasurementRaster : DataLoggerBase, IMeasurementRaster
    {
        #region Fields

        /// <summary>
        /// Defines the count of seconds, the timevalues of the measured values should cover.
        /// </summary>
        private double signalHistory;

        /// <summary>
        /// Indicates whether the the ringbuffermode for temporarily necessary ringbuffers got deactivated by the dynamic buffer size adaption or not.
        /// </summary>
        [NonSerialized]
        private bool ringbufferDeactivated;

        /// <summary>
        /// A lock object to prevent concurrent access to ring buffers.
        /// </summary>
        [NonSerialized]
        private object locker;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementRaster"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="name">The name.</param>
        public MeasurementRaster(IDataLoggerBase owner, string name)
            : base(owner)
        {
            this.Name = name;
            this.LogVariables = new LogVariables(this);
        }
        #endregion

        #region IMeasurementRaster Members
        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the logvariable collection.
        /// </summary>
        /// <value>The log variables.</value>
        public ILogVariables LogVariables { get; private set; }

        /// <summary>
        /// Gets the time axis value store.
        /// </summary>
        /// <value>The time axis value store.</value>
        public ISimulatorDataRingBuffer TimeAxisValueStore { get; private set; }

        /// <summary>
        /// Gets the parent Vpu data store.
        /// </summary>
        /// <value>The vpu data store.</value>
        public IVpuDataStore VpuDataStore
        {
            get
            {
                return DataLoggerHelper.FindVpuDataStore(this);
            }
        }

        /// <summary>
        /// Gets the parent measurement store.
        /// </summary>
        /// <value>The measurement store.</value>
        public IExperimentStore ExperimentStore
        {
            get
            {
                return DataLoggerHelper.FindExperimentStore(this);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the timeaxis.
        /// </summary>
        /// <param name="variable">The variable.</param>
        public void Initialize(IExtendedVariableDescriptor variable)
        {
            // -1 means no data logger was found; the buffer is then created with the factory's
            // default size.
            int measurementQueueSize = -1;
            IDataLogger dataLogger = DataLoggerHelper.FindDataLogger(this);

            // Both branches do the same; the signal history and buffer size always come from the
            // data logger when one is found.
            if (this.Owner.Owner is IVpuDataStore)
            {
                if (dataLogger != null)
                {
                    this.signalHistory = dataLogger.SignalHistory;
                    measurementQueueSize = dataLogger.NumberOfItemsPerBuffer;
                }
            }
            else
            {
                if (dataLogger != null)
                {
                    this.signalHistory = dataLogger.SignalHistory;
                    measurementQueueSize = dataLogger.NumberOfItemsPerBuffer;
                }
            }

            // A size from the data logger overrides the factory default.
            if (measurementQueueSize < 0)
            {
                this.TimeAxisValueStore = SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable);
            }
            else
            {
                this.TimeAxisValueStore = SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable, measurementQueueSize);
            }
        }

        /// <summary>
        /// Initializes the timeaxis with an external ring buffer (e.g. an OIL vector reference ring buffer).
        /// </summary>
        /// <param name="ringBuffer">The ring buffer instance.</param>
        public void Initialize(ISimulatorDataRingBuffer ringBuffer)
        {
            // The external buffer is used as is; Delete will still unregister and delete it.
            this.TimeAxisValueStore = ringBuffer;
        }

        /// <summary>
        /// Initiates the whole raster container, along with its children, to be deleted.
        /// </summary>
        public void Delete()
        {
            // Delete can be called more than once; after the first call the store is null and
            // nothing happens.
            if (this.TimeAxisValueStore != null)
            {
                SimulatorDataRingBufferFactory.Instance.UnregisterSimulatorDataRingBuffer(this.TimeAxisValueStore);
                this.TimeAxisValueStore.Delete();
                this.TimeAxisValueStore = null;
            }
        }

        /// <summary>
        /// Adds a new time value to the timevalue ringbuffer.
        /// </summary>
        /// <param name="value">The value represented as a byte array.</param>
        /// <param name="startIndex">The start index offset within the byte array.</param>
        /// <param name="size">The size of bytes to put into the container.</param>
        /// <param name="type">The type of the timevalue in byte array.</param>
        public void AddValueToTimeAxis(byte[] value, int startIndex, int size, BaseType type)
        {
            // Either Initialize overload must run before values are added.
            if (this.TimeAxisValueStore == null)
            {
                throw new ValueStoreNotInitializedException(string.Format(Resources.ValueStoreNotInitialized, "MeasurementRaster"));
            }

            // The lock is the data logger's shared lock object, taken lazily because it is not
            // serialized; without a data logger it stays null and the lock statement throws.
            if (this.locker == null)
            {
                this.AcquireLockObject();
            }

            lock (this.locker)
            {
                // Order matters: first re-enable ring mode left off by the previous value, then
                // check whether the incoming value needs it off, then store it.
                this.DynamicBufferSizeAdaptionPostprocess();
                this.DynamicBufferSizeAdaption(value, startIndex);

                this.TimeAxisValueStore.Put(value, startIndex, size, type);
            }
        }

        /// <summary>
        /// Removes a single log variable by its unqique ID.
        /// </summary>
        /// <param name="logVariableId">The logvariable id.</param>
        /// <returns>
        /// A value indicating whether the log variable was found (then it was deleted) or not.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            return this.LogVariables.Remove(logVariableId);
        }
        #endregion
        #endregion

        #region Privates

        /// <summary>
        /// Dynamics the buffer size adaption.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="startIndex">The start index.</param>
        private void DynamicBufferSizeAdaption(byte[] value, int startIndex)
        {
            // Timestamps are read as Float64, so the time axis must hold doubles at startIndex.
            double oldestTimestamp;
            if (this.TimeAxisValueStore.NumberOfItems > 0)
            {
                // item 0 is the oldest one
                oldestTimestamp = this.TimeAxisValueStore.GetFloat64(0);
            }
            else
            {
                // An empty buffer counts from zero, so the difference equals the new timestamp.
                oldestTimestamp = 0.0;
            }

            double actualNewestTimestamp = BitConverter.ToDouble(value, startIndex);
            double actualTimestampDifference = actualNewestTimestamp - oldestTimestamp;

            // if the ring buffer is full but does not yet cover the signal history duration, temporarily deactivate ring buffer mode
            if (this.TimeAxisValueStore.NumberOfItems == this.TimeAxisValueStore.ArraySize && actualTimestampDifference <= this.signalHistory)
            {
                // Log variables switch together with the time axis so values and timestamps stay
                // aligned.
                foreach (ILogVariable logVariable in this.LogVariables)
                {
                    logVariable.DeactivateRingbufferMode();
                }

                this.TimeAxisValueStore.RingBufferMode = false;
                this.ringbufferDeactivated = true;
            }
        }

        /// <summary>
        /// Dynamics the buffer size adaption postprocess.
        /// </summary>
        private void DynamicBufferSizeAdaptionPostprocess()
        {
            // ring buffer mode must become true as soon as the timestamp difference between the newest and the oldest entry gets larger than the predefined signal history
            // this way the buffer will never become larger than necessary to cover the signal history duration
            if (this.ringbufferDeactivated)
            {
                // Ring mode is off for only one Put at a time; each value rechecks coverage, so
                // the buffer grows just until it spans the signal history.
                foreach (ILogVariable logVariable in this.LogVariables)
                {
                    // ring buffer resizing will take effect at the next arriving value
                    logVariable.ActivateRingbufferMode();
                }

                this.TimeAxisValueStore.RingBufferMode = true;
                this.ringbufferDeactivated = false;
            }
        }

        /// <summary>
        /// Acquires the lock object.
        /// </summary>
        private void AcquireLockObject()
        {
            IDataLogger dataLogger = DataLoggerHelper.FindDataLogger(this);
            // Without a data logger the lock stays null.
            if (dataLogger != null)
            {
                this.locker = dataLogger.LockObject;
            }
        }
        #endregion
    }
}
