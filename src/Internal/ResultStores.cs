using System;
using System.Collections.ObjectModel;
using torneTec.Veos.Common.Libraries.VeosCore;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    [Serializable]
    internal class ResultStores : Collection<IResultStore>, IResultStores
    {
        internal ResultStores(IDataLoggerBase owner)
        {
            // The owner must be an IExperimentStore, because AddNew casts it to activate the new
            // store.
            Owner = owner;
        }

        /// <summary>
        /// Gets the unique ID of the ResultStore.
        /// </summary>
        public Guid Id
        {
            // A collection has no ID of its own, so this is always Guid.Empty.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets the reference to the owner of the ResultStore.
        /// </summary>
        public IDataLoggerBase Owner { get; set; }

        /// <summary>
        /// Gets the result data store.
        /// </summary>
        /// <value>The result data store.</value>
        public IResultStore this[Guid id]
        {
            get { return GetResultStoreById(id); }
        }

        /// <summary>
        /// Adds a new <see cref="IResultStore"/> to the ResultStores.
        /// </summary>
        /// <param name="simulationId">The ID of the simulation.</param>
        /// <returns>The new <see cref="IResultStore"/> object.</returns>
        public IResultStore AddNew(Guid simulationId)
        {
            IResultStore result;

            var dataLogger = DataLoggerHelper.FindDataLogger(this);
            // A data logger must own this collection. Creating, adding and activating happen under
            // its LockObject, so other holders of that lock see them as one step.
            lock (dataLogger.LockObject)
            {
                // Each store made by this overload gets a fresh random ID. The simulation ID is
                // kept separately.
                result = new ResultStore(this, Guid.NewGuid(), simulationId);
                Add(result);

                // Set the result data store as active
                ((IExperimentStore)Owner).ActivateResultStore(result.Id);
            }

            return result;
        }

        /// <summary>
        /// The caller's ID is used as given. No check is made against IDs already in the
        /// collection.
        /// </summary>
        public IResultStore AddNew(Guid resultStoreId, Guid simulationId)
        {
            IResultStore result;
            var dataLogger = DataLoggerHelper.FindDataLogger(this);
            lock (dataLogger.LockObject)
            {
                result = new ResultStore(this, resultStoreId, simulationId);
                Add(result);

                // Set the result data store as active
                ((IExperimentStore)Owner).ActivateResultStore(resultStoreId);
            }

            return result;
        }

        /// <summary>
        /// Removes the specified result data store.
        /// </summary>
        /// <param name="id">The id of the IResultStore which should be removed.</param>
        /// <returns>True if the result data store was removed.</returns>
        public bool Remove(Guid id)
        {
            IResultStore found = GetResultStoreById(id);
            if (found != null)
            {
                // cleanUp
                foreach (VpuDataStore vds in found.VpuDataStores)
                {
                    foreach (MeasurementRaster measRaster in vds.MeasurementRasters)
                    {
                        // Each call shrinks LogVariables, so items are removed by the first
                        // element's ID until the count is zero. Iterating with foreach would throw
                        // after the first removal.
                        while (measRaster.LogVariables.Count > 0)
                        {
                            measRaster.RemoveLogVariable(measRaster.LogVariables[0].Id);
                        }
                    }
                }
                // found is an IResultStore, so this resolves to Collection.Remove, not to
                // Remove(Guid).
                Remove(found);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the specified log variable.
        /// </summary>
        /// <param name="logVariableId">The log variable ID.</param>
        /// <returns>
        /// true if the <see cref="ILogVariable"/> is successfully found and removed; otherwise, false.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            bool success = false;

            // The loop stops at the first result store that reports a removal.
            foreach (ResultStore resultStore in this)
            {
                success = resultStore.RemoveLogVariable(logVariableId);
                if (success)
                {
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Determines whether the <see cref="IResultStore"/> with the given id is within this collection.
        /// </summary>
        /// <param name="resultStoreId">The id of the <see cref="IResultStore"/> object to test.</param>
        /// <returns>True if the <see cref="IResultStore"/> object is within the collection; otherwise, false.
        /// </returns>
        public bool ContainsKey(Guid resultStoreId)
        {
            return GetResultStoreById(resultStoreId) != null;
        }

        /// <summary>
        /// Gets the DataStore with the given identifier.
        /// </summary>
        /// <param name="id">The id of the DataStore.</param>
        /// <returns>The DataStore object or null if not found.</returns>
        private IResultStore GetResultStoreById(Guid id)
        {
            IResultStore resultStore = null;
            // This is a linear search, and the first store with a matching ID wins.
            foreach (IResultStore item in this)
            {
                if (item.Id == id)
                {
                    resultStore = item;
                    break;
                }
            }

            return resultStore;
        }

        private void Add(IResultStore resultStore)
        {
            // Calls inside this class resolve to this method, so each added store gets this
            // collection as its owner.
            resultStore.Owner = this;
            base.Add(resultStore);
        }
    }
}
