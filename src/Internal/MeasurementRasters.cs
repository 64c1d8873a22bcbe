using System;
using System.Collections.Generic;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Represents a collection of <see cref="IMeasurementRaster"/> objects.
    /// The <see cref="MeasurementRasters"/> is part of the <see cref="VpuDataStore"/>.
    /// </summary>
    [Serializable]
    internal class MeasurementRasters : List<IMeasurementRaster>, IMeasurementRasters
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeasurementRasters"/> class.
        /// </summary>
        /// <param name="owner">The owner <see cref="VpuDataStore"/>.</param>
        internal MeasurementRasters(IDataLoggerBase owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets the unique ID of the MeasurementRasters.
        /// </summary>
        /// <value>An empty GUID.</value>
        public Guid Id
        {
            // A collection has no ID of its own, so this is always Guid.Empty.
            get { return Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets the reference to the owner of the MeasurementRasters.
        /// </summary>
        public IDataLoggerBase Owner { get; set; }

        #region IMeasurementRasters

        /// <summary>
        /// Adds a new <see cref="IMeasurementRaster"/> with the given <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the measurement raster.</param>
        /// <returns></returns>
        public IMeasurementRaster AddNew(string name)
        {
            // No check for an existing raster with the same name is made here. AddNewOrGetExisting
            // is the variant that keeps names unique.
            var measurementRaster = new MeasurementRaster(this, name);

            Add(measurementRaster);

            return measurementRaster;
        }
  
        /// <summary>
        /// Adds a new <see cref="IMeasurementRaster"/> with the given <paramref name="name"/> or get the existing one.
        /// </summary>
        /// <param name="name">The name of the measurement raster.</param>
        /// <returns></returns>
        public IMeasurementRaster AddNewOrGetExisting(string name)
        {
            // Returns the first raster whose name matches, or adds one, so repeated calls with one
            // name yield the same raster.
            IMeasurementRaster measurementRaster = GetMeasurementRasterByName(name);

            // if the measurement raster does not exist, create a new one
            if (measurementRaster == null)
            {
                measurementRaster = AddNew(name);
            }

            return measurementRaster;
        }

        /// <summary>
        /// Determines whether the IMeasurementRaster with the given name is within this collection.
        /// </summary>
        /// <param name="name">The name of the measurement raster to test.</param>
        /// <returns>
        /// True if the measurement raster is within the collection; otherwise, false.
        /// </returns>
        public bool ContainsKey(string name)
        {
            IMeasurementRaster mRaster = GetMeasurementRasterByName(name);

            return mRaster != null;
        }

        /// <summary>
        /// Gets the <see cref="IMeasurementRaster"/> with the given <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the <see cref="IMeasurementRaster"/>.</param>
        /// <returns>The <see cref="IMeasurementRaster"/>.</returns>
        public IMeasurementRaster GetMeasurementRasterByName(string name)
        {
            MeasurementRaster measurementRaster = null;

            foreach (MeasurementRaster mRasterItem in this)
            {
                // String equality is ordinal and case-sensitive. A null name matches a raster
                // whose Name is null.
                if (mRasterItem.Name == name)
                {
                    measurementRaster = mRasterItem;
                    break;
                }
            }

            return measurementRaster;
        }

        /// <summary>
        /// Removes the measurement raster by the given <paramref name="name"/>
        /// </summary>
        /// <param name="name">The name of the measurement raster.</param>
        public void RemoveMeasurementRasterByName(string name)
        {
            MeasurementRaster measurementRaster = null;

            foreach (MeasurementRaster mRasterItem in this)
            {
                if (mRasterItem.Name == name)
                {
                    measurementRaster = mRasterItem;
                    break;
                }
            }

            // Deleting unregisters the time axis buffer from the factory.
            measurementRaster?.Delete();
            // When no raster has the name, null is passed and List.Remove returns false without
            // throwing.
            Remove(measurementRaster);
        }

        /// <summary>
        /// Removes the specified log variable.
        /// </summary>
        /// <param name="logVariableId">The log variable ID.</param>
        /// <returns>
        /// True if the log variable is successfully found and removed; otherwise, false.
        /// </returns>
        public bool RemoveLogVariable(Guid logVariableId)
        {
            bool success = false;
            MeasurementRaster mRasterToRemove = null;
            foreach (MeasurementRaster measRaster in this)
            {
                // The loop stops at the first raster that removed the variable.
                success = measRaster.RemoveLogVariable(logVariableId);
                if (success)
                {
                    // Only the raster emptied by this removal is remembered. It is removed after
                    // the loop, because changing the list inside foreach throws
                    // InvalidOperationException.
                    if (measRaster.LogVariables.Count == 0)
                    {
                        mRasterToRemove = measRaster;
                    }
                    break;
                }
            }

            // remove measurement raster if no more lvs are available which are recorded with this sample rate
            if (mRasterToRemove != null)
            {
                // The raster is deleted before it leaves the list, in the same order as
                // RemoveMeasurementRasterByName.
                mRasterToRemove.Delete();
                Remove(mRasterToRemove);
            }
            

            return success;
        }
    
        #endregion // IMeasurementRasters
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.</returns>
        public new IEnumerator<IMeasurementRaster> GetEnumerator()
        {
            // This hides List's struct enumerator behind the interface type. foreach over a
            // MeasurementRasters variable uses this boxed enumerator, which still throws if the
            // list changes.
            return base.GetEnumerator();
        }

        private void Add(IMeasurementRaster raster)
        {
            // Every raster added here gets this collection as its owner.
            raster.Owner = this;
            base.Add(raster);
        }
    }
}
