namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    using System;
    using System.Collections.Generic;

    using torneTec.Veos.Common.Components.DataLogger.Exceptions;
    using torneTec.Veos.Common.Components.DataLogger.Messages;
    using torneTec.Veos.Common.Components.DataLogger.MetaData;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
    using torneTec.Veos.Common.Libraries.VeosCore;
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.WcfTypes;
    
    using Internal.MetaData;

    using Properties;

    /// <summary>
    /// Main Data Logger class.
    /// </summary>
    internal class DataLoggerPart : DataLoggerBase, IDataLogger, IDataLoggerBase
    {
        #region attributes from interface

        /// <summary>
        /// Reset signal - experiment store list will be cleared.
        /// </summary>
        public void Reset()
        {
            // Clearing the stores and setting both timing values back to NaN makes
            // NumberOfItemsPerBuffer fall back to its default until the backend supplies new
            // values.
            this.ExperimentStores.Clear();
            this.ActiveExperimentStore = null;
            this.signalHistory = double.NaN;
            this.sampleTime = double.NaN;
            // This also clears the shared ring buffer factory and restores its 100 MB byte limit,
            // overwriting any value set through DataLoggerBufferSize.
            this.ResetRingBufferFactorySettings();
        }

        /// <summary>
        /// Selects an experiment store if this store exists.
        /// </summary>
        /// <param name="experimentStoreId">
        /// The unique identifier of the experiment store.
        /// </param>
        public void ActivateExperimentStore(Guid experimentStoreId)
        {
            // Check if store exists
            this.CheckExperimentStore(experimentStoreId);

            // and select it
            this.ActiveExperimentStore = this.ExperimentStores[experimentStoreId];
        }

        /// <summary>
        /// Creates an experiment store.
        /// </summary>
        /// <param name="experimentStoreId">
        /// The unique identifier of the experiment store.
        /// </param>
        /// <returns>
        /// The experiment store that was created.
        /// </returns>
        public IExperimentStore CreateExperimentStore(Guid experimentStoreId)
        {
            var experimentStore = this.ExperimentStores.AddNew(experimentStoreId);
            // A newly created store becomes the active one at once, replacing whichever store was
            // active.
            this.ActiveExperimentStore = experimentStore;
            return experimentStore;
        }

        /// <summary>
        /// Removes an experiment store.
        /// </summary>
        /// <param name="experimentStoreId">
        /// The unique identifier of the experiment store.
        /// </param>
        public void RemoveExperimentStore(Guid experimentStoreId)
        {
            // The existence check, deselection and removal run as one step for every caller that
            // also locks LockObject.
            lock (this.LockObject)
            {
                // Check if store exists
                this.CheckExperimentStore(experimentStoreId);

                // Unselect the store if we want to delete the active one
                if (this.ActiveExperimentStore != null && this.ActiveExperimentStore.Id == experimentStoreId)
                {
                    // Deselect before removing so ActiveExperimentStore never points at a store
                    // that is no longer in the collection.
                    this.ActiveExperimentStore = null;
                }

                // Delete it
                this.ExperimentStores.Remove(experimentStoreId);
            }
        }

        /// <summary>
        /// Removes a log variable from the currently active experiment store.
        /// If there is no more output LogVariable belonging to a certain raster, the raster and the timeAxisValueStore
        /// will be removed as well.
        /// </summary>
        /// <param name="logVariableId">Unique ID of the LogVariable to remove.</param>
        public void RemoveLogVariable(Guid logVariableId)
        {
            this.ExperimentStores.RemoveLogVariable(logVariableId);
        }

        /// <summary>
        /// Marks a log variable, the timeAxisValueStore and the raster (if required) to be removed when
        /// CleanupAndShrinkLogvariables() is called.
        /// </summary>
        /// <param name="logVariableId">Unique ID of the LogVariable to remove.</param>
        public void MarkLogVariableForRemoval(Guid logVariableId)
        {
            // IDs are only queued here; nothing is removed until CleanupAndShrinkLogvariables
            // runs. The list accepts duplicates, so the same ID can be queued and removed twice.
            this.logVariablesMarkedForDeletion.Add(logVariableId);
        }

        /// <summary>
        /// Removes log variables marked for deletion and minimizes ringbuffer sizes.
        /// </summary>
        public void CleanupAndShrinkLogvariables()
        {
            // If a removal throws, the list is not cleared and shrinking does not run, so the same
            // IDs are tried again on the next call.
            foreach (Guid logVariableId in this.logVariablesMarkedForDeletion)
            {
                this.ExperimentStores.RemoveLogVariable(logVariableId);
            }

            this.logVariablesMarkedForDeletion.Clear();
            // Shrinking runs after the removals so that buffers are minimized against the
            // variables that remain.
            this.ShrinkLogvariables();
        }

        /// <inheritdoc/>
        public bool RemoveOldestResultStore()
        {
            // Persistent result stores are never candidates. With equal CreatedAt the first one
            // found is kept, because the comparison is strict.
            IResultStore resultStoreToErase = null;
            // Search through all experimentStores and result stores for the oldest non-persistent entry. Store it.
            foreach (IExperimentStore experimentStore in this.ExperimentStores)
            {
                foreach (IResultStore resultStore in experimentStore.ResultStores)
                {
                    if (!resultStore.Persistent)
                    {
                        if (resultStoreToErase == null || resultStore.CreatedAt < resultStoreToErase.CreatedAt)
                        {
                            resultStoreToErase = resultStore;
                        }
                    }
                }
            }

            // Null here means no experiment store holds a non-persistent result.
            if (resultStoreToErase != null)
            {
                // Only the single oldest candidate is considered. If it is the active result
                // store, nothing is removed and false is returned, even when newer non-persistent
                // results exist.
                if (this.ActiveExperimentStore == null || resultStoreToErase != this.ActiveExperimentStore.ActiveResultStore)
                {
                    ((IResultStores)resultStoreToErase.Owner).Remove(resultStoreToErase.Id);
                    // The event is raised only after the store has been removed, and only when
                    // someone has subscribed.
                    if (this.OnResultStoreDeleted != null)
                    {
                        this.OnResultStoreDeleted(resultStoreToErase.Id);
                    }

                    // The warning goes out only when a result was actually deleted; true is
                    // returned in that case alone.
                    ExpSupMessageForwarder.Submit(new ResultDeletedWarningMessage(new OffSimMessageParameter(resultStoreToErase.Id, "result")));
                    SimulatorOutput.WriteLine("DataLogger", "Removed result with guid " + resultStoreToErase.Id.ToString(), OutputMode.Diagnostic);
                    return true;
                }

                SimulatorOutput.WriteLine("DataLogger", "Oldest result is active result, did not delete it.", OutputMode.Diagnostic);
                return false;
            }

            return false;
        }

        /// <inheritdoc/>
        public ISystemDeskMetaDataResult LoadMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename)
        {
            // The store check runs outside the try, so a missing store raises DataLoggerException
            // directly rather than being wrapped as MdfImportExportException.
            this.CheckExperimentStore(experimentStoreId);
            try
            {
                return MdfImportExport.LoadMdfFile(experimentStoreId, resultStoreId, filename);
            }
            catch (MdfImportExportWrapperException loadException)
            {
                // Wrapper exceptions are rethrown unchanged, so the caller keeps their type and
                // stack trace.
                ExpSupMessageForwarder.Submit(new MdfImportWrapperErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", loadException.Message, OutputMode.Diagnostic);
                throw;
            }
            catch (Exception e)
            {
                // Every other failure is turned into MdfImportExportException that carries only
                // the message; the original exception is not attached.
                ExpSupMessageForwarder.Submit(new MdfImportErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", e.Message, OutputMode.Diagnostic);
                throw new MdfImportExportException(e.Message);
            }
        }

        /// <inheritdoc/>
        public ISystemDeskMetaDataMeasurement[] LoadMdfFile(Guid experimentStoreId, string filename)
        {
            // Same contract as the overload above: a missing store throws before the try, wrapper
            // errors pass through unchanged, and everything else is wrapped.
            this.CheckExperimentStore(experimentStoreId);
            try
            {
                return MdfImportExport.LoadMdfFile(experimentStoreId, filename);
            }
            catch (MdfImportExportWrapperException loadException)
            {
                ExpSupMessageForwarder.Submit(new MdfImportWrapperErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", loadException.Message, OutputMode.Diagnostic);
                throw;
            }
            catch (Exception e)
            {
                ExpSupMessageForwarder.Submit(new MdfImportErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", e.Message, OutputMode.Diagnostic);
                throw new MdfImportExportException(e.Message);
            }
        }

        /// <inheritdoc/>
        public void SaveMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename, ISystemDeskMetaDataResult mdfMetaDataResult)
        {
            // A missing store throws here before any file access is attempted.
            this.CheckExperimentStore(experimentStoreId);
            try
            {
                MdfImportExport.SaveMdfFile(experimentStoreId, resultStoreId, filename, mdfMetaDataResult);
            }
            catch (MdfImportExportWrapperException saveException)
            {
                // The message names the result by mdfMetaDataResult.Name, so that argument must
                // not be null on this path.
                ExpSupMessageForwarder.Submit(new MdfExportWrapperErrorMessage(new OffSimMessageParameter(resultStoreId, mdfMetaDataResult.Name)));
                SimulatorOutput.WriteLine("DataLogger", saveException.Message, OutputMode.Diagnostic);
                throw;
            }
            catch (Exception e)
            {
                // Unlike the wrapper case, this message carries the exception text itself.
                ExpSupMessageForwarder.Submit(new MdfExportErrorMessage(e.Message));
                SimulatorOutput.WriteLine("DataLogger", e.Message, OutputMode.Diagnostic);
                throw new MdfImportExportException(e.Message);
            }
        }

        public ISystemDeskMetaDataResult CreateSystemDeskMetaDataResult()
        {
            // Each call returns a fresh instance that is not attached to any store.
            return new SystemDeskMetaDataResult();
        }

        /// <summary>
        /// Import a csv file.
        /// </summary>
        /// <param name="experimentStoreId">ID for the experiment store on which the file will be imported.</param>
        /// <param name="filename">Path of the csv file.</param>
        /// <returns>An array of ILogVariables holding the data previously contained in the file.</returns>
        public ILogVariable[] ImportCsvFile(Guid experimentStoreId, string filename)
        {
            // The store check sits outside the try, so a missing store is reported as
            // DataLoggerException rather than as CsvImportException.
            this.CheckExperimentStore(experimentStoreId);
            try
            {
                return CsvImport.ImportCSVFile(experimentStoreId, filename);
            }
            catch (Exception e)
            {
                ExpSupMessageForwarder.Submit(new CsvImportErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", e.Message, OutputMode.Diagnostic);
                // Any import failure becomes CsvImportException with the original message only.
                throw new CsvImportException(e.Message);
            }
        }

        /// <inheritdoc/>
        public void ExportCsvFile(ILogVariable[] logVariables, IDictionary<ILogVariable, string> rasterNames, IDictionary<ILogVariable, string> measurementNames, string filename, string resultName)
        {
            try
            {
                // Export does not check any experiment store; only failures raised by the export
                // itself are wrapped.
                CsvImport.ExportCSVFile(logVariables, rasterNames, measurementNames, filename, resultName);
            }
            catch (Exception e)
            {
                ExpSupMessageForwarder.Submit(new CsvExportErrorMessage());
                SimulatorOutput.WriteLine("DataLogger", e.Message, OutputMode.Diagnostic);
                throw new CsvExportException(e.Message);
            }
        }

        #endregion

        #region attributes from IDataLogger

        /// <inheritdoc/>
        public object LockObject { get; private set; }

        /// <inheritdoc/>
        public IExperimentStore ActiveExperimentStore { get; private set; }

        /// <inheritdoc/>
        public IExperimentStores ExperimentStores { get; private set; }

        public ILogVariablesPlacebo LogVariables { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the signalHistory from experimentation backend application.
        /// Will reset the ringbuffer factory settings.
        /// </summary>
        public double SignalHistory
        {
            get
            {
                return this.signalHistory;
            }

            set
            {
                // Every assignment clears the shared ring buffer factory, even when the value is
                // unchanged.
                this.signalHistory = value;
                this.ResetRingBufferFactorySettings();
            }
        }

        /// <summary>
        /// Gets/sets the sampleTime from experimentation backend application.
        /// Will reset the ringbuffer factory settings.
        /// </summary>
        public double SampleTime
        {
            get
            {
                return this.sampleTime;
            }

            set
            {
                this.sampleTime = value;
                // A zero or negative sample time becomes 0.001 so NumberOfItemsPerBuffer never
                // divides by zero or by a negative step. NaN fails this comparison and stays NaN,
                // which makes NumberOfItemsPerBuffer use its default.
                if (this.sampleTime <= 0)
                {
                    this.sampleTime = 0.001;
                }

                // Resetting the factory also restores the 100 MB limit set in
                // ResetRingBufferFactorySettings.
                this.ResetRingBufferFactorySettings();
            }
        }

        /// <summary>
        /// Gets/sets the vpuTimerDrift from experimentation backend
        /// application.
        /// </summary>
        public double VpuTimerDrift { get; set; }

        /// <summary>
        /// Gets the number of ring buffer items for log variables and raster logging.
        /// If signalHistory cannot be computed by parameters default value is delivered.
        /// </summary>
        public int NumberOfItemsPerBuffer
        {
            get
            {
                // If one or both values aren't initialized yet take a default value
                if (double.IsNaN(this.signalHistory) || this.signalHistory <= 0 || double.IsNaN(this.sampleTime) || double.IsNaN(this.VpuTimerDrift))
                {
                    // The default is 100, set in the constructor.
                    return this.NumberOfItemsPerBufferDefault;
                }

                // Else compute length of buffer
                // minimum logging time step in seconds is sampel time multiplied by vpu timer factor
                double minTimeLoggingStep = this.sampleTime * this.GetVpuTimerFactor();

                // the maximum number of elements needed if minimal exactly logging time step is needed
                // is given by "signal history" / "minimum logging time step +"
                // ceil leads to rounded complete number of items
                double maxNumberOfItemsAsDouble = Math.Ceiling(this.signalHistory / minTimeLoggingStep);

                // convert to int 
                int maxNumberOfItemsAsInt = (int)maxNumberOfItemsAsDouble;

                // +1 because of parallel access
                maxNumberOfItemsAsInt = maxNumberOfItemsAsInt + 1;
                // Example: signal history 2 s, sample time 0.125 s and drift 0 give a step of
                // 0.125, 16 items and 17 returned. With drift 1 the factor is 0.5, the step
                // 0.0625, giving 32 items and 33 returned.
                return maxNumberOfItemsAsInt;
            }
        }

        /// <summary>
        /// Gets the default value for number of ring buffer items.
        /// This value is given if signal history canot be computed by known parameters.
        /// </summary>
        public int NumberOfItemsPerBufferDefault { get; private set; }

        /// <summary>
        /// Gets and sets the maximum size in MB of the buffer used by the data loogger.
        /// </summary>
        public int DataLoggerBufferSize
        {
            get
            {
                // Bytes are converted to whole MB with a right shift, which truncates: 104857600
                // bytes gives 100.
                return SimulatorDataRingBufferFactory.Instance.MaximumByteCount >> 20;
            }

            set
            {
                // The shift is done in int, so values of 2048 MB and above wrap. The limit is
                // global to the factory and is overwritten by every Reset and every SignalHistory
                // or SampleTime assignment.
                SimulatorDataRingBufferFactory.Instance.MaximumByteCount = value << 20;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the automatic clean up should be done. The clean up removes old simulations.
        /// </summary>
        public bool AutomaticCleanUp { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of old simulation results which should be saved. This also includes current simulations.
        /// </summary>
        public uint MaximumNumberOfOldResults { get; set; }

        #endregion

        #region events

        /// <summary>
        /// An event that is raised when a result store is deleted.
        /// </summary>
        public event ResultStoreDeletedHandler OnResultStoreDeleted;

        #endregion

        #region helper methods
        /// <summary>
        /// Initializes a new instance of the <see cref="DataLoggerPart"/> class.
        /// </summary>
        public DataLoggerPart()
            : base(null)
        {
            this.LockObject = new object();
            this.ActiveExperimentStore = null;
            this.ExperimentStores = new ExperimentStores(this);
            this.LogVariables = new LogVariablesPlacebo(this);
            // This default is used whenever NumberOfItemsPerBuffer cannot be computed.
            this.NumberOfItemsPerBufferDefault = 100;
            // NaN marks the timing values as not yet supplied by the backend.
            this.signalHistory = double.NaN;
            this.sampleTime = double.NaN;

            // Wire up instances needed
            MdfImportExport.RpDataLogger = this;
            // Both static helpers reference a single logger, so the instance constructed last is
            // the one they use.
            CsvImport.RpDataLogger = this;

            this.AutomaticCleanUp = true;
            // With cleanup enabled, PrepareSimulation keeps at most this many non-persistent
            // results per simulation ID, counting the one about to start.
            this.MaximumNumberOfOldResults = 10;

            // This runs last so the shared factory starts every new instance from the standard
            // settings.
            this.ResetRingBufferFactorySettings();
        }

        /// <summary>
        /// Returns the VpuTimerFactor which can be used to calculate
        /// the required number of items for special buffers, e. g.
        /// raster data or log variables.
        /// </summary>
        private double GetVpuTimerFactor()
        {
            // Example: a drift of 0.25 gives a factor of 1 / 1.25 = 0.8. A NaN or infinite drift
            // gives a neutral factor of 1.
            if (!double.IsNaN(this.VpuTimerDrift) && !double.IsInfinity(this.VpuTimerDrift))
            {
                return 1 / (1 + this.VpuTimerDrift);
            }

            return 1;
        }


        /// <summary>
        /// Minimizes all known ringbuffer sizes.
        /// </summary>
        private void ShrinkLogvariables()
        {
            // Iterate over all active experiment stores
            foreach (IExperimentStore experimentStore in this.ExperimentStores)
            {
                // Attempt to shrink experiment store measurement rasters
                // These rasters correspond to the currently active online results
                foreach (IMeasurementRaster measurementRaster in experimentStore.MeasurementRasters)
                {
                    // Value stores can be null, for example after LogVariable.Delete, so they are
                    // skipped rather than minimized.
                    if (measurementRaster.TimeAxisValueStore != null)
                    {
                        measurementRaster.TimeAxisValueStore.Minimize();
                    }

                    foreach (ILogVariable logVariable in measurementRaster.LogVariables)
                    {
                        if (logVariable.ValueStore != null)
                        {
                            logVariable.ValueStore.Minimize();
                        }
                    }
                }

                // Iterate over all known results
                foreach (ResultStore resultStore in experimentStore.ResultStores)
                {
                    // Result data sits one level deeper, in the rasters of each VPU data store, so
                    // these are shrunk separately from the live rasters.
                    foreach (IVpuDataStore vpuDataStore in resultStore.VpuDataStores)
                    {
                        foreach (IMeasurementRaster measurementRaster in vpuDataStore.MeasurementRasters)
                        {
                            if (measurementRaster.TimeAxisValueStore != null)
                            {
                                measurementRaster.TimeAxisValueStore.Minimize();
                            }

                            foreach (ILogVariable logVariable in measurementRaster.LogVariables)
                            {
                                if (logVariable.ValueStore != null)
                                {
                                    logVariable.ValueStore.Minimize();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if store exists.
        /// </summary>
        /// <param name="experimentStoreId">
        /// The unique identifier of the experiment store.
        /// </param>
        private void CheckExperimentStore(Guid experimentStoreId)
        {
            // The text returned by the forwarder becomes the exception message, so the log and the
            // exception carry the same wording.
            if (!this.ExperimentStores.ContainsKey(experimentStoreId))
            {
                // experiment store with guid not found
                string message = ExpSupMessageForwarder.Submit(new ExperimentStoreNotFoundErrorMessage(new OffSimMessageParameter(experimentStoreId, "experiment")));
                SimulatorOutput.WriteLine("DataLogger", message, OutputMode.Diagnostic);
                throw new DataLoggerException(message);
            }
        }

        /// <summary>
        /// Resets the internal ring buffer factory settings.
        /// </summary>
        private void ResetRingBufferFactorySettings()
        {
            // Clearing first drops all state the factory held before the defaults are applied.
            SimulatorDataRingBufferFactory.Instance.Clear();
            SimulatorDataRingBufferFactory.Instance.StartNumberOfItems = 100;
            // With no item cap, MaximumByteCount is the only limit on buffer growth.
            SimulatorDataRingBufferFactory.Instance.MaximumNumberOfItems = int.MaxValue;

            // Annahme von 100 MB Memory für DataLogger
            SimulatorDataRingBufferFactory.Instance.MaximumByteCount = 100 * 1024 * 1024;
            SimulatorDataRingBufferFactory.Instance.SwitchToManualRingBufferMode(true);
        }

        /// <summary>
        /// Counts non-persistent results with this simulation ID across all experiment stores;
        /// persistent ones are never counted.
        /// </summary>
        private uint DetermineOldSimulationResults(Guid simulationId)
        {
            uint count = 0;
            //Go through all the data stores to search for old non-persistent simulation results
            foreach (ExperimentStore experimentStore in this.ExperimentStores)
            {
                foreach (ResultStore resultStore in experimentStore.ResultStores)
                {
                    if (resultStore.SimulationId == simulationId && resultStore.Persistent == false)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        private void DeleteOldResults(Guid simulationId, uint numberToDelete)
        {
            // The oldest result is searched again in each pass so that every pass removes the next
            // oldest. A pass that finds none does nothing.
            for (uint i = 0; i < numberToDelete; i++)
            {
                IResultStore resultStore = this.DetermineOldestResultStore(simulationId);
                if (resultStore != null)
                {
                    foreach (ExperimentStore experimentStore in this.ExperimentStores)
                    {
                        // Removal is attempted on every experiment store, but the event fires only
                        // for the store that actually held the result.
                        if (experimentStore.ResultStores.Remove(resultStore.Id) && this.OnResultStoreDeleted != null)
                        {
                            this.OnResultStoreDeleted(resultStore.Id);
                        }
                    }
                }
            }
        }

        private IResultStore DetermineOldestResultStore(Guid simulationId)
        {
            IResultStore oldestResult = null;

            //Go through all the data stores to search for the oldest non-persistent simulation result
            foreach (ExperimentStore experimentStore in this.ExperimentStores)
            {
                foreach (ResultStore resultStore in experimentStore.ResultStores)
                {
                    if (resultStore.SimulationId == simulationId && resultStore.Persistent == false)
                    {
                        if (oldestResult == null)
                        {
                            oldestResult = resultStore;
                        }
                        else
                        {
                            // The comparison is strict, so among equal CreatedAt values the first
                            // one found stays the choice.
                            if (resultStore.CreatedAt < oldestResult.CreatedAt)
                            {
                                oldestResult = resultStore;
                            }
                        }
                    }
                }
            }

            return oldestResult;
        }

        /// <inheritdoc/>
        public ISimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable)
        {
            return SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable);
        }

        /// <inheritdoc/>
        public ISimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable, int numberOfItems)
        {
            return SimulatorDataRingBufferFactory.Instance.CreateSimulatorDataRingBuffer(variable, numberOfItems);
        }

        /// <inheritdoc/>
        public void PrepareSimulation(Guid simulationId)
        {
            // All ring buffers are unregistered from the factory before cleanup and before the new
            // simulation starts.
            SimulatorDataRingBufferFactory.Instance.UnregisterAllRingBuffers();
            if (this.AutomaticCleanUp)
            {
                var count = this.DetermineOldSimulationResults(simulationId);
                if (count >= this.MaximumNumberOfOldResults)
                {
                    // Deletes enough so the new run fits the limit. With a maximum of 10, a count
                    // of 10 deletes 1 and a count of 12 deletes 3. The guard keeps the uint
                    // subtraction from going below zero. With a maximum of 0, one deletion is
                    // attempted even when there is nothing to remove.
                    this.DeleteOldResults(simulationId, (count - this.MaximumNumberOfOldResults) + 1);
                }
            }
        }

        /// <inheritdoc/>
        public byte[] SerializeLogVariable(Guid logVariableId)
        {
            if (!this.LogVariables.ContainsKey(logVariableId))
            {
                // An unknown ID yields an empty array rather than an exception.
                return new byte[] { };
            }

            // Get required log variable data
            var logVariable = this.LogVariables[logVariableId];
            var raster = logVariable.MeasurementRaster;
            var buffer = raster.TimeAxisValueStore;
            var rasterName = raster.Name;

            // Serialize each container and pack them together into a combined ByteArrayContainer
            var logVarBytes = SerializeDeserialize.SerializeToByteArray(logVariable, true);
            var timeAxisBufferBytes = SerializeDeserialize.SerializeToByteArray(buffer, true);
            // The raster name travels in RasterIdData; DeserializeLogVariable reads that field
            // back as the name, so both sides must keep this pairing.
            var rasterNameBytes = SerializeDeserialize.SerializeToByteArray(rasterName, true);
            var combinedContainer = new ByteArrayContainer
            {
                LogVariableData = logVarBytes,
                TimeAxisBufferData = timeAxisBufferBytes,
                RasterIdData = rasterNameBytes
            };

            // Serialize the ByteArrayContainer too and pass back the result
            return SerializeDeserialize.SerializeToByteArray(combinedContainer, true);
        }

        /// <inheritdoc/>
        public Guid DeserializeLogVariable(Guid experimentStoreId, byte[] serializedLogVariable)
        {
            // Any failure below, including in store creation, is reported by a message and by
            // returning Guid.Empty, so callers must check for Guid.Empty.
            try
            {
                // If storeId not held yet, allocate a new store
                if (!this.ExperimentStores.ContainsKey(experimentStoreId))
                {
                    // An unknown store ID creates that store and makes it active, replacing the
                    // previously active store. The store remains even if deserialization then
                    // fails.
                    this.ExperimentStores.AddNew(experimentStoreId);
                    this.ActivateExperimentStore(experimentStoreId);
                }

                var store = this.ExperimentStores[experimentStoreId];

                // Prepare access to all the data kept in ByteArrayContainer so we can use the embedded serialized data for deserialization
                var combinedContainer = (ByteArrayContainer)SerializeDeserialize.DeserializeFromByteArray(serializedLogVariable, true);

                // Deserialize all the individual data
                var logVariable = (ILogVariable)SerializeDeserialize.DeserializeFromByteArray(combinedContainer.LogVariableData, true);

                // With "as", an object of the wrong type becomes null instead of throwing here.
                var timeAxisBuffer = SerializeDeserialize.DeserializeFromByteArray(combinedContainer.TimeAxisBufferData, true) as SimulatorDataRingBuffer;

                var rasterName = SerializeDeserialize.DeserializeFromByteArray(combinedContainer.RasterIdData, true) as string;

                // Add the restored logvar to the correct raster using the name we just got
                store.AssignLogVariable(rasterName, logVariable);

                // Initialize timeaxisvaluestore from raster with deserialized buffer if not exists yet
                var targetRaster = store.MeasurementRasters.GetMeasurementRasterByName(rasterName);
                // An existing time axis store is kept; the deserialized buffer is used only for a
                // raster that has none yet.
                if (targetRaster.TimeAxisValueStore == null)
                {
                    targetRaster.Initialize(timeAxisBuffer);
                }

                // Return id of the created logvariable so that we can check if it has been correctly created
                return logVariable.Id;
            }
            catch (Exception)
            {
                ExpSupMessageForwarder.Submit(new CouldNotDeserializeLogdataMessage());
                return Guid.Empty;
            }
        }
        #endregion

        #region fields
        /// <summary>
        /// A list rather than a set, so the same ID can be queued more than once.
        /// </summary>
        private IList<Guid> logVariablesMarkedForDeletion = new List<Guid>();

        private double signalHistory;
        private double sampleTime;
        
        #endregion
    }
}
