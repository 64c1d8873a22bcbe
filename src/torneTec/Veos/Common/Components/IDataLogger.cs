/*
 * Declares the port through which a host reaches the data logger, plus the delegate type of its
 * result store deletion event, which carries only the deleted store's id. The interface holds
 * declarations only. The example host fetches it with GetPort after calling Start on the
 * component. It then calls CreateExperimentStore with a new id before passing that same id to
 * ImportCsvFile.
 */
namespace torneTec.Veos.Common.Components
{
    using System;
    using System.Collections.Generic;

    using torneTec.Veos.Common.Components.DataLogger;
    using torneTec.Veos.Common.Components.DataLogger.MetaData;
    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;

    /// <summary>
    /// Handler raised when a result store is deleted.
    /// </summary>
    /// <param name="resultStoreId">Id of the deleted result store.</param>
    public delegate void ResultStoreDeletedHandler(Guid resultStoreId);

    /// <summary>
    /// The port of the DataLogger component.
    /// </summary>
    public interface IDataLogger
    {
        object LockObject { get; }

        IExperimentStore ActiveExperimentStore { get; }

        IExperimentStores ExperimentStores { get; }

        ILogVariablesPlacebo LogVariables { get; }

        double SignalHistory { get; set; }

        double SampleTime { get; set; }

        double VpuTimerDrift { get; set; }

        int NumberOfItemsPerBuffer { get; }

        int NumberOfItemsPerBufferDefault { get; }

        int DataLoggerBufferSize { get; set; }

        bool AutomaticCleanUp { get; set; }

        uint MaximumNumberOfOldResults { get; set; }

        event ResultStoreDeletedHandler OnResultStoreDeleted;

        void Reset();

        IExperimentStore CreateExperimentStore(Guid experimentStoreId);

        void ActivateExperimentStore(Guid experimentStoreId);

        void RemoveExperimentStore(Guid experimentStoreId);

        void RemoveLogVariable(Guid logVariableId);

        void MarkLogVariableForRemoval(Guid logVariableId);

        void CleanupAndShrinkLogvariables();

        bool RemoveOldestResultStore();

        /// <summary>
        /// The two LoadMdfFile overloads differ in their result. With a result store id, one result
        /// meta data object is returned. With only the experiment store id and file name, an array
        /// of measurement meta data comes back.
        /// </summary>
        ISystemDeskMetaDataResult LoadMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename);

        ISystemDeskMetaDataMeasurement[] LoadMdfFile(Guid experimentStoreId, string filename);

        void SaveMdfFile(Guid experimentStoreId, Guid resultStoreId, string filename, ISystemDeskMetaDataResult mdfMetaDataResult);

        ISystemDeskMetaDataResult CreateSystemDeskMetaDataResult();

        ILogVariable[] ImportCsvFile(Guid experimentStoreId, string filename);

        /// <summary>
        /// Both dictionaries are keyed by log variable, and the example host fills each of them for
        /// every variable in the array it passes, using the raster name and the display name.
        /// </summary>
        void ExportCsvFile(ILogVariable[] logVariables, IDictionary<ILogVariable, string> rasterNames, IDictionary<ILogVariable, string> measurementNames, string filename, string resultName);

        ISimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable);

        ISimulatorDataRingBuffer CreateSimulatorDataRingBuffer(IExtendedVariableDescriptor variable, int numberOfItems);

        void PrepareSimulation(Guid simulationId);

        byte[] SerializeLogVariable(Guid logVariableId);

        Guid DeserializeLogVariable(Guid experimentStoreId, byte[] serializedLogVariable);
    }
}
