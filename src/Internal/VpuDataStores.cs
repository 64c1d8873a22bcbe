using System;
using System.Collections.ObjectModel;
using torneTec.Veos.Common.Libraries.VeosCore;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Represents a collection of <see cref="VpuDataStore"/> objects.
    /// </summary>
    [Serializable]
    internal class VpuDataStores : Collection<IVpuDataStore>, IVpuDataStores
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VpuDataStores"/> class.
        /// </summary>
        /// <param name="owner">The owner <see cref="ResultStore"/>.</param>
        internal VpuDataStores(IDataLoggerBase owner)
        {
            // The owner is the link DataLoggerHelper uses to find the data logger.
            Owner = owner;
        }

        /// <summary>
        /// Gets the unique ID of the VpuDataStores.
        /// </summary>
        /// <value>An empty GUID.</value>
        public Guid Id
        {
            // A collection has no ID of its own, so this is always Guid.Empty.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets the reference to the owner of the VpuDataStores.
        /// </summary>
        public IDataLoggerBase Owner { get; set; }

        #region IVpuDataStores
        /// <summary>
        /// Adds a new <see cref="IVpuDataStore"/> object to the <see cref="VpuDataStores"/>.
        /// </summary>
        /// <param name="vpuId">The ID of the VPU.</param>
        /// <returns>The new <see cref="IVpuDataStore"/> object.</returns>
        public IVpuDataStore AddNew(Guid vpuId)
        {
            // No check is made for an existing store with this VPU ID. AddNewOrGetExisting is the
            // variant that keeps IDs unique.
            var vpuDataStore = new VpuDataStore(this, vpuId);

            // adds the new VpuDataStore to the collection
            Add(vpuDataStore);

            return vpuDataStore;
        }

        /// <summary>
        /// Adds a new <see cref="IVpuDataStore"/> object or get
        /// the existing <see cref="IVpuDataStore"/> with the given ID.
        /// </summary>
        /// <param name="vpuGuid">The GUID of the <see cref="IVpuDataStore"/>.</param>
        /// <returns>The <see cref="IVpuDataStore"/> object.</returns>
        public IVpuDataStore AddNewOrGetExisting(Guid vpuGuid)
        {
            IVpuDataStore vpuDataStore = GetVpuDataStoreByGuid(vpuGuid);

            // This returns the first store with the VPU ID, or adds one, so repeated calls yield
            // the same store.
            return vpuDataStore ?? AddNew(vpuGuid);
        }

        /// <summary>
        /// Removes the VpuDataStore with the specified GUID from the collection.
        /// </summary>
        /// <param name="vpuGuid">The GUID of the VpuDataStore to be removed.</param>
        /// <returns>
        /// true if the VpuDataStore is successfully found and removed; otherwise, false.
        /// </returns>
        public bool Remove(Guid vpuGuid)
        {
            IVpuDataStore vpu = GetVpuDataStoreByGuid(vpuGuid);

            // For an unknown GUID, null is passed to Collection.Remove, which finds nothing. The
            // result comes from the lookup instead.
            Remove(vpu);
            return vpu != null;

            // IMPORTANT: do not delete MeasurementRaster automatically.
            // Otherwise, foreach loops will fail, because of collection was modified, etc.
        }

        /// <summary>
        /// Removes the specified log variable.
        /// </summary>
        /// <param name="logVariableId">The log variable ID.</param>
        /// <returns>
        /// true if the referenced ILogVariable is successfully found and removed; otherwise, false.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            bool success = false;

            // The loop stops at the first VPU data store that reports a removal.
            foreach (IVpuDataStore vpuDataStore in this)
            {
                success = vpuDataStore.RemoveLogVariable(logVariableId);
                if (success)
                {
                    break;
                }
            }

            return success;
        }
        #endregion // IVpuDataStores

        /// <summary>
        /// Gets the VpuDataStore with the given GUID.
        /// </summary>
        /// <param name="vpuId">The GUID of the VpuDataStore.</param>
        /// <returns>
        /// The VpuDataStore or null if not found.
        /// </returns>
        public IVpuDataStore GetVpuDataStoreByGuid(Guid vpuId)
        {
            // This is a linear search, and the first store with a matching ID wins.
            foreach (IVpuDataStore item in this)
            {
                if (item.Id == vpuId)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether the VpuDataStore with the given GUID is within this collection.
        /// </summary>
        /// <param name="vpuGuid">The GUID of the VpuDataStore to test.</param>
        /// <returns>
        /// true if the VpuDataStore is within the collection; otherwise, false.
        /// </returns>
        public bool ContainsKey(Guid vpuGuid)
        {
            return GetVpuDataStoreByGuid(vpuGuid) != null;
        }
    }
}
