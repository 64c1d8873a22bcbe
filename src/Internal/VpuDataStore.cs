using System;


namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Holds measurement rasters for a virtual control unit.
    /// </summary>
    [Serializable]
    internal class VpuDataStore : DataLoggerBase, IVpuDataStore
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VpuDataStore"/> class.
        /// </summary>
        /// <param name="owner">Owner of this object.</param>
        /// <param name="vpuId">Id of this object.</param>
        public VpuDataStore(IDataLoggerBase owner, Guid vpuId)
            : base(owner)
        {
            // The base is given only the owner, so the ID is assigned here.
            this.Id = vpuId;
            this.MeasurementRasters = new MeasurementRasters(this);
        }

        /// <summary>
        /// Gets the measurement rasters used by a virtual control unit.
        /// </summary>
        public IMeasurementRasters MeasurementRasters { get; private set; }

        /// <summary>
        /// Removes a LogVariable from the measurement rasters of this store.
        /// </summary>
        /// <param name="logVariableId">ID of LogVariable</param>
        /// <returns>Return true, when the LogVariabke was found and removed.</returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            // Only this store's own rasters are searched; the result is true only when a variable
            // was removed.
            return this.MeasurementRasters.RemoveLogVariable(logVariableId);
        }
    }
}
