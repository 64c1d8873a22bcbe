namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using System;

    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Components.DataLogger.Exceptions;
    using torneTec.Veos.Common.Components.DataLogger.Properties;

    /// <summary>
    /// Stores all measured data groupped by their VPUs.
    /// </summary>
    [Serializable]
    internal class ResultStore : DataLoggerBase, IResultStore
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResultStore"/> class.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="id">The id.</param>
        /// <param name="simulationId">The simulation id.</param>
        public ResultStore(IDataLoggerBase owner, Guid id, Guid simulationId)
            : base(owner, id)
        {
            // The result is bound to one simulation for its lifetime; SimulationId has a private
            // setter.
            this.SimulationId = simulationId;
            this.VpuDataStores = new VpuDataStores(this);
            // Uses local time, not UTC.
            this.CreatedAt = DateTime.Now;
            // Results start as not persistent; callers mark them persistent explicitly.
            this.Persistent = false;
        }
        #endregion

        #region IResultStore Members

        /// <summary>
        /// Gets or sets when the result was created/measured.
        /// </summary>
        /// <value>The created date.</value>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether result is persistent or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if result is persistent; otherwise, <c>false</c>.
        /// </value>
        public bool Persistent { get; set; }

        /// <summary>
        /// Gets the data store for all logvariables assigned to a virtual processing unit.
        /// </summary>
        /// <value>The VPU data stores.</value>
        public IVpuDataStores VpuDataStores { get; private set; }

        /// <summary>
        /// Gets id of the simulation this result was measured for.
        /// </summary>
        /// <value>The simulation id.</value>
        public Guid SimulationId { get; private set; }

        /// <summary>
        /// Assigns the log variable.
        /// </summary>
        /// <param name="vpuId">The vpu id.</param>
        /// <param name="name">The name.</param>
        /// <param name="logVariable">The log variable.</param>
        public void AssignLogVariable(Guid vpuId, string name, ILogVariable logVariable)
        {
            // The VPU store is created on first use, so assigning is the only way VPUs enter the
            // result.
            IVpuDataStore vpuDataStore = this.VpuDataStores.AddNewOrGetExisting(vpuId);
            if (!vpuDataStore.MeasurementRasters.ContainsKey(name))
            {
                // Rasters are keyed by name; RemoveLogVariable looks them up by the raster id as a
                // string, so names must match that form.
                vpuDataStore.MeasurementRasters.AddNewOrGetExisting(name);
            }

            IMeasurementRaster measurementRaster = vpuDataStore.MeasurementRasters.GetMeasurementRasterByName(name);
            // The same log variable may appear at most once per raster; a duplicate throws instead
            // of being logged twice.
            if (measurementRaster.LogVariables.Contains(logVariable))
            {
                throw new DataLoggerException(Resources.LogVariableAlreadyExists);
            }

            measurementRaster.LogVariables.Add(logVariable);
        }

        /// <summary>
        /// Removes a single log variable from the result store. If it is the last one of its vpu, the vpu gets removed, too.
        /// </summary>
        /// <param name="vpuId">The vpu id.</param>
        /// <param name="rasterId">The raster id.</param>
        /// <param name="logVariable">The log variable.</param>
        public void RemoveLogVariable(Guid vpuId, uint rasterId, ILogVariable logVariable)
        {
            // Unknown VPUs and rasters are ignored rather than reported, so removal can be
            // repeated.
            if (!this.VpuDataStores.ContainsKey(vpuId))
            {
                return;
            }

            IVpuDataStore vpuDataStore = this.VpuDataStores.GetVpuDataStoreByGuid(vpuId);
            if (!vpuDataStore.MeasurementRasters.ContainsKey(rasterId.ToString()))
            {
                return;
            }

            IMeasurementRaster measurementRaster = vpuDataStore.MeasurementRasters.GetMeasurementRasterByName(rasterId.ToString());
            // Only the first matching entry is removed; the loop exits right after, before the
            // collection is enumerated further.
            foreach (ILogVariable tmpLogVariable in measurementRaster.LogVariables)
            {
                if (tmpLogVariable == logVariable)
                {
                    measurementRaster.LogVariables.Remove(tmpLogVariable);
                    break;
                }
            }

            // remove measurement raster container if no log variables are assigned anymore
            if (measurementRaster.LogVariables.Count == 0)
            {
                // Delete runs before the raster leaves the collection so its time axis buffer is
                // unregistered from the factory.
                measurementRaster.Delete();

                vpuDataStore.MeasurementRasters.RemoveMeasurementRasterByName(rasterId.ToString());

                // remove vpu from result if no signals logging
                if (vpuDataStore.MeasurementRasters.Count == 0)
                {
                    // The VPU store goes once its last raster is gone, so no empty VPUs remain.
                    this.VpuDataStores.Remove(vpuDataStore);
                }
            }
        }

        /// <summary>
        /// Removes a single log variable by its unqique ID. If it is the last one of its vpu, the vpu gets removed, too.
        /// </summary>
        /// <param name="logVariableId">The logvariable id.</param>
        /// <returns>
        /// A value indicating whether the log variable was found (then it was deleted) or not.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            return this.VpuDataStores.RemoveLogVariable(logVariableId);
        }
        #endregion
    }
}
