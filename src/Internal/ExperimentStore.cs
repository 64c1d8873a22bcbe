using System;
using torneTec.Veos.Common.Components.DataLogger.Messages;


namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using torneTec.Veos.Common.Components.DataLogger.Exceptions;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.WcfTypes;

    using Properties;

    /// <summary>
    /// This class contains measurement rasters (simulations without a result) or result stores (simulation with result).
    /// </summary>
    internal class ExperimentStore : DataLoggerBase, IExperimentStore
    {
        /// <summary>
        /// Current result store that is actively logging.
        /// </summary>
        public IResultStore ActiveResultStore { get; private set; }

        /// <summary>
        /// Logging of results are held in result stores.
        /// </summary>
        public IResultStores ResultStores { get; private set; }

        /// <summary>
        /// Online plotting of signals is done in rasters.
        /// </summary>
        public IMeasurementRasters MeasurementRasters { get; private set; }
       
        /// <inheritdoc/>
        public void ActivateResultStore(Guid resultStoreId)
        {
            // The owner's owner must implement IDataLogger. Otherwise the cast yields null and
            // taking the lock throws.
            lock ((this.Owner.Owner as torneTec.Veos.Common.Components.IDataLogger).LockObject)
            {
                if (!this.ResultStores.ContainsKey(resultStoreId))
                {
                    // An unknown ID throws and leaves the current active result store unchanged.
                    throw new DataLoggerException(
                        string.Format(
                        Resources.ResultStoreNotAllocated,
                        resultStoreId.ToString()));
                }

                this.ActiveResultStore = this.ResultStores[resultStoreId];
            }
        }

        /// <summary>
        /// Adds log variable to a measurement raster. If specified measurement raster is not known, the raster is created.
        /// </summary>
        /// <param name="rasterName">Name of the measurement raster.</param>
        /// <param name="logVariable">Log variable to add.</param>
        public void AssignLogVariable(string rasterName, ILogVariable logVariable)
        {

            // Determine the DataLogger object and lock it over the fill time of this method
            var dataLogger = DataLoggerHelper.FindDataLogger(this);
            // The lock covers creating the raster, the duplicate check and the insert, so two
            // callers cannot add the same raster or variable twice.
            lock (dataLogger.LockObject)
            {
                // Create a new measurement raster, if not there already
                if (!this.MeasurementRasters.ContainsKey(rasterName))
                {
                    this.MeasurementRasters.AddNewOrGetExisting(rasterName);
                }

                // Find the measurement raster to use
                var rasterToUse = this.MeasurementRasters.GetMeasurementRasterByName(rasterName);

                // Check if LogVariable does already exists on this raster
                if (rasterToUse.LogVariables.Contains(logVariable))
                {
                    // A variable already held by this raster is rejected rather than added a
                    // second time.
                    throw new DataLoggerException(Resources.LogVariableAlreadyExists);
                }

                // Add solution and set link to the parent class
                logVariable.Owner = rasterToUse;
                // The owner is set before insertion so the variable can find its raster as soon as
                // it is in the list.
                rasterToUse.LogVariables.Add(logVariable);
            }
        }

        /// <summary>
        /// Adds log variable to a measurement raster. If specified measurement raster is not known, the raster is created.
        /// </summary>
        /// <param name="rasterId">Id of the measurement raster.</param>
        /// <param name="logVariable">Log variable to add.</param>
        public void AssignLogVariable(uint rasterId, ILogVariable logVariable)
        {

            // Numeric raster IDs map to their decimal text, e.g. 5 becomes "5", so both overloads
            // address the same rasters.
            this.AssignLogVariable(rasterId.ToString(), logVariable);
        }

        /// <summary>
        /// Removes a LogVariable and the raster if no more LogVariables below it exist.
        /// </summary>
        /// <param name="rasterId">The id of the raster containing the variable.</param>
        /// <param name="logVariable">The LogVariable to remove.</param>
        public void RemoveLogVariable(uint rasterId, ILogVariable logVariable)
        {
            lock ((this.Owner.Owner as torneTec.Veos.Common.Components.IDataLogger).LockObject)
            {

                // Check if the raster exists
                if (!this.MeasurementRasters.ContainsKey(rasterId.ToString())) {
                    // An unknown raster is silently ignored.
                    return;
                }

                var raster = this.MeasurementRasters.GetMeasurementRasterByName(rasterId.ToString());

                // Check all variables in this raster for a matching one and remove it.
                foreach (var logVar in raster.LogVariables)
                {
                    // Interfaces cannot overload ==, so this compares references: only the exact
                    // same instance matches.
                    if (logVar == logVariable)
                    {
                        raster.LogVariables.Remove(logVar);
                        // Leaving the loop right after Remove avoids continuing to enumerate a
                        // collection that was just changed.
                        break;
                    }
                }

                // If the collection is empty after removing the LogVariable, raster can be removed as well
                if (raster.LogVariables.Count == 0)
                {
                    // The raster is dropped whenever it is empty, even if the variable was not
                    // found in it.
                    this.MeasurementRasters.RemoveMeasurementRasterByName(rasterId.ToString());
                }
            }
        }

        /// <summary>
        /// Tries to remove a LogVariable and the raster if no more LogVariables below it exist. First the rasters are
        /// traversed on the suspicion that it is most probable that live logging raster data should be deleted.
        /// </summary>
        /// <param name="logVariableId">Id of the LogVariable to remove.</param>
        /// <returns>Returns true if Id was found and removed. Returns false if there was no LogVariable with this
        /// Id to remove.</returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            // Remove the variable and return a boolean
            if (this.MeasurementRasters.RemoveLogVariable(logVariableId) ||
                this.ResultStores.RemoveLogVariable(logVariableId))
            {
                // The || short-circuits, so result stores are searched only when no measurement
                // raster held the ID.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Constructor of experiment store.
        /// Initializes all members.
        /// </summary>
        /// <param name="owner">Owner of this object.</param>
        /// <param name="experimentStoreId">Id of this object.</param>
        public ExperimentStore(IDataLoggerBase owner, Guid experimentStoreId)
            : base(owner, experimentStoreId)
        {
            this.ActiveResultStore = null;
            this.Owner = owner;
            // Both collections exist from construction on, so callers never find them null.
            this.ResultStores = new ResultStores(this);
            this.MeasurementRasters = new MeasurementRasters(this);
        }
    }
}
