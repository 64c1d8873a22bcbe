using System;
using System.Collections.Generic;
using torneTec.Veos.Common.Components.DataLogger.Exceptions;
using torneTec.Veos.Common.Components.DataLogger.Messages;
using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.WcfTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Represents a collection of <see cref="ExperimentStore"/> objects.
    /// </summary>
    [Serializable]
    internal class ExperimentStores : List<IExperimentStore>, IExperimentStores
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentStores"/> class.
        /// </summary>
        /// <param name="owner">The DataLogger of the experiment.</param>
        internal ExperimentStores(IDataLoggerBase owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets the unique ID of the ExperimentStores .
        /// </summary>
        /// <value>An empty GUID.</value>
        public Guid Id
        {
            // The collection has no identity of its own, so every instance reports Guid.Empty.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets the reference to the owner of the DataStore.
        /// </summary>
        public IDataLoggerBase Owner { get; set; }

        #region IExperimentStores

        /// <summary>
        /// Gets the experiment store.
        /// </summary>
        /// <value>The experiment store.</value>
        public IExperimentStore this[Guid id]
        {
            // Returns null when no store has the ID, rather than throwing like a list indexer.
            get { return GetExperimentStoreById(id); }
        }

        /// <summary>
        /// Adds a new <see cref="IExperimentStore"/> object to the <see cref="ExperimentStores"/>.
        /// </summary>
        /// <returns>The new <see cref="IExperimentStore"/> object.</returns>
        public IExperimentStore AddNew(Guid experimentStoreId)
        {
            // Each ID may occur only once. A duplicate is sent to the message forwarder and the
            // simulator output, and then rejected with a DataLoggerException before anything is
            // created.
            if (ContainsKey(experimentStoreId))
            {
                string message = ExpSupMessageForwarder.Submit(new ExperimentStoreAlreadyExistsErrorMessage(
                    new OffSimMessageParameter(experimentStoreId, "experiment")));

                SimulatorOutput.WriteLine("DataLogger", message, OutputMode.Error);

                throw new DataLoggerException(message);
            }
            
            // The new store is given this collection as its owner.
            var experimentStore = new ExperimentStore(this, experimentStoreId);

            // adds the new experiment store to the collection
            Add(experimentStore);

            return experimentStore;
        }

        /// <summary>
        /// Removes the <see cref="IExperimentStore"/> with the specified ID from the collection.
        /// </summary>
        /// <param name="id">The Id.</param>
        public void Remove(Guid id)
        {
            IExperimentStore experimentStore = GetExperimentStoreById(id);

            // When the ID is unknown, null is passed to List.Remove, which finds nothing and
            // returns false. An unknown ID is therefore ignored without an error.
            Remove(experimentStore);
        }

        /// <summary>
        /// Removes the specified log variable.
        /// </summary>
        /// <param name="logVariableId">The log variable ID.</param>
        /// <returns>
        /// true if the LogVariable is successfully found and removed; otherwise, false.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            bool success = false;

            // The loop stops at the first store that reports a removal, so a variable ID present
            // in several stores leaves only the first. Each item is cast to ExperimentStore.
            foreach (ExperimentStore experimentStore in this)
            {
                success = experimentStore.RemoveLogVariable(logVariableId);
                if (success)
                {
                    break;
                }
            }

            return success;
        }

        /// <summary>
        /// Determines whether the <see cref="IExperimentStore"/> with the given GUID is within this collection.
        /// </summary>
        /// <param name="experimentStoreId">The GUID of the <see cref="IExperimentStore"/> object to test.</param>
        /// <returns>
        /// true if the <see cref="IExperimentStore"/> object is within the collection; otherwise, false.
        /// </returns>
        public bool ContainsKey(Guid experimentStoreId)
        {
            return GetExperimentStoreById(experimentStoreId) != null;
        }

        /// <summary>
        /// Returns the experiment store by the given id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns></returns>
        private IExperimentStore GetExperimentStoreById(Guid id)
        {
            IExperimentStore experimentStore = null;

            // This is a linear search, and the first store with a matching ID wins.
            foreach (ExperimentStore storeItem in this)
            {
                if (storeItem.Id == id)
                {
                    experimentStore = storeItem;
                    break;
                }
            }

            return experimentStore;
        }

        #endregion // IExperimentStores
    }
}
