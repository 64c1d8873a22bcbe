/*
 * Presents the log variables held by a data logger as a read-only, Id-keyed collection without
 * copying them. Every query walks the logger's experiment stores live: first each store's own
 * measurement rasters, then, for each result store, the rasters of every VPU data store. Count and
 * the Id lookup share this walk order, so both reflect the logger's contents at the moment of the
 * call.
 */
namespace torneTec.Veos.Common.Components.DataLogger.Internal {
    using torneTec.Veos.Common.Components;
    using System;

    [Serializable]
    internal class LogVariablesPlacebo : ILogVariablesPlacebo
    {
        /// <summary>
        /// The only state kept here; all stores and variables are read through it on each call, so
        /// nothing is cached.
        /// </summary>
        IDataLogger dataLogger;
        
        public LogVariablesPlacebo(IDataLogger dataLogger)
        {
            this.dataLogger = dataLogger;
        }

        /// <summary>
        /// Experiment rasters of a store are searched before its result stores, and earlier stores
        /// before later ones; the first variable whose Id matches is returned, so a duplicate Id
        /// further along is never reached.
        /// </summary>
        ILogVariable GetLogVariableById(Guid id)
        {
            foreach (IExperimentStore experimentStore in dataLogger.ExperimentStores)
            {
                foreach (IMeasurementRaster raster in experimentStore.MeasurementRasters)
                {
                    foreach (ILogVariable variable in raster.LogVariables)
                    {
                        if (variable.Id == id)
                        {
                            return variable;
                        }
                    }
                }
                foreach (ResultStore resultStore in experimentStore.ResultStores)
                {
                    foreach (IVpuDataStore vpu in resultStore.VpuDataStores)
                    {
                        foreach (IMeasurementRaster raster in vpu.MeasurementRasters)
                        {
                            foreach (ILogVariable variable in raster.LogVariables)
                            {
                                if (variable.Id == id)
                                {
                                    return variable;
                                }

                            }
                        }
                    }

                }
            }

            // Reached when no raster holds the Id, including when the logger has no experiment
            // stores.
            return null;
        }

        public int Count
        {
            get { return Counter(); }
        }

        /// <summary>
        /// Recomputed on every Count access; e.g. one experiment raster with 3 variables plus two
        /// VPU rasters with 2 each gives 7, and variables sharing an Id are counted each time.
        /// </summary>
        int Counter()
        {
            int count = 0;
            foreach (IExperimentStore experimentStore in dataLogger.ExperimentStores)
            {
                foreach (IMeasurementRaster raster in experimentStore.MeasurementRasters)
                {
                    // experiment logvariablen hinzuzählen
                    count += raster.LogVariables.Count;
                }
                // für Results-iteriere durch...
                foreach (ResultStore resultStore in experimentStore.ResultStores)
                {
                    foreach (IVpuDataStore vpu in resultStore.VpuDataStores)
                    {
                        foreach (IMeasurementRaster raster in vpu.MeasurementRasters)
                        {
                            // VPU log variablen hinzuzählen
                            count += raster.LogVariables.Count;
                        }
                    }

                }
            }
            return count;
        }

        /// <summary>
        /// Returns a value indicating whether the placebo contains a log variable with the specified ID.
        /// </summary>
        /// <param name="id">ID of the log variable.</param>
        /// <returns><c>true</c> if the placebo contains a log variable with the specified ID; otherwise false</returns>
        public bool ContainsKey(Guid id)
        {
            // A full search, so calling ContainsKey and then the indexer walks the stores twice.
            if (GetLogVariableById(id) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the log variable with the specified ID.
        /// </summary>
        public ILogVariable this[Guid id]
        {
            get
            {
                // An unknown Id yields null here instead of an exception.
                return GetLogVariableById(id);
            }
        }
    }
}
