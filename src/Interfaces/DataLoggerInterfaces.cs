namespace torneTec.Veos.Common.Components.DataLogger
{
    using System;
    using System.Collections.Generic;

    using torneTec.Veos.Common.Libraries.ExperimentationSupportTypes;
    using torneTec.Veos.Common.Libraries.VeosTypes;

    /// <summary>
    /// An element of the data logger tree: it has an id and knows its owner.
    /// </summary>
    public interface IDataLoggerBase
    {
        Guid Id { get; }

        IDataLoggerBase Owner { get; set; }
    }

    /// <summary>
    /// An experiment: live measurement rasters and the results of its simulations.
    /// </summary>
    public interface IExperimentStore : IDataLoggerBase
    {
        IResultStore ActiveResultStore { get; }

        IResultStores ResultStores { get; }

        IMeasurementRasters MeasurementRasters { get; }

        void ActivateResultStore(Guid resultStoreId);

        void AssignLogVariable(string rasterName, ILogVariable logVariable);

        void AssignLogVariable(uint rasterId, ILogVariable logVariable);
    }

    /// <summary>
    /// The experiment stores of the data logger.
    /// </summary>
    public interface IExperimentStores : IDataLoggerBase, IList<IExperimentStore>
    {
        IExperimentStore this[Guid id] { get; }

        IExperimentStore AddNew(Guid experimentStoreId);

        void Remove(Guid id);

        bool RemoveLogVariable(Guid logVariableId);

        bool ContainsKey(Guid experimentStoreId);
    }

    /// <summary>
    /// The result of one simulation run, grouped by VPU.
    /// </summary>
    public interface IResultStore : IDataLoggerBase
    {
        DateTime CreatedAt { get; set; }

        bool Persistent { get; set; }

        IVpuDataStores VpuDataStores { get; }

        Guid SimulationId { get; }

        void AssignLogVariable(Guid vpuId, string name, ILogVariable logVariable);

        void RemoveLogVariable(Guid vpuId, uint rasterId, ILogVariable logVariable);

        bool RemoveLogVariable(Guid logVariableId);
    }

    /// <summary>
    /// The results of an experiment store; a new result becomes the active one.
    /// </summary>
    public interface IResultStores : IDataLoggerBase, IList<IResultStore>
    {
        IResultStore this[Guid id] { get; }

        IResultStore AddNew(Guid simulationId);

        IResultStore AddNew(Guid resultStoreId, Guid simulationId);

        bool Remove(Guid id);

        bool RemoveLogVariable(Guid logVariableId);

        bool ContainsKey(Guid resultStoreId);
    }

    /// <summary>
    /// The measurement rasters of one virtual processing unit within a result.
    /// </summary>
    public interface IVpuDataStore : IDataLoggerBase
    {
        IMeasurementRasters MeasurementRasters { get; }

        bool RemoveLogVariable(Guid logVariableId);
    }

    /// <summary>
    /// The VPU stores of a result.
    /// </summary>
    public interface IVpuDataStores : IDataLoggerBase, IList<IVpuDataStore>
    {
        IVpuDataStore AddNew(Guid vpuId);

        IVpuDataStore AddNewOrGetExisting(Guid vpuGuid);

        bool Remove(Guid vpuGuid);

        bool RemoveLogVariable(Guid logVariableId);

        IVpuDataStore GetVpuDataStoreByGuid(Guid vpuId);

        bool ContainsKey(Guid vpuGuid);
    }

    /// <summary>
    /// A time axis and the log variables sampled on it.
    /// </summary>
    public interface IMeasurementRaster : IDataLoggerBase
    {
        string Name { get; }

        ILogVariables LogVariables { get; }

        ISimulatorDataRingBuffer TimeAxisValueStore { get; }

        IVpuDataStore VpuDataStore { get; }

        IExperimentStore ExperimentStore { get; }

        void Initialize(IExtendedVariableDescriptor variable);

        void Initialize(ISimulatorDataRingBuffer ringBuffer);

        void Delete();

        void AddValueToTimeAxis(byte[] value, int startIndex, int size, BaseType type);

        bool RemoveLogVariable(Guid logVariableId);
    }

    /// <summary>
    /// Measurement rasters, found by name.
    /// </summary>
    public interface IMeasurementRasters : IDataLoggerBase, IList<IMeasurementRaster>
    {
        IMeasurementRaster AddNew(string name);

        IMeasurementRaster AddNewOrGetExisting(string name);

        bool ContainsKey(string name);

        IMeasurementRaster GetMeasurementRasterByName(string name);

        void RemoveMeasurementRasterByName(string name);

        bool RemoveLogVariable(Guid logVariableId);
    }

    /// <summary>
    /// A logged signal with the ring buffer that holds its values.
    /// </summary>
    public interface ILogVariable : IDataLoggerBase
    {
        IMeasurementRaster MeasurementRaster { get; }

        ISimulatorDataRingBuffer ValueStore { get; }

        void Initialize(IExtendedVariableDescriptor variable);

        void Initialize(ISimulatorDataRingBuffer ringBuffer);

        void AddValueToValueStore(byte[] value, int startIndex, int size, BaseType type);

        void ActivateRingbufferMode();

        void DeactivateRingbufferMode();
    }

    /// <summary>
    /// The log variables of a measurement raster.
    /// </summary>
    public interface ILogVariables : IDataLoggerBase, IList<ILogVariable>
    {
        ILogVariable AddNew();

        ILogVariable AddNew(Guid guid);

        ILogVariable AddNew(IExtendedVariableDescriptor variableDescriptor);

        bool Remove(Guid logVariableId);

        bool ContainsKey(Guid logVariableId);
    }

    /// <summary>
    /// Finds log variables by id in all experiment and result stores.
    /// </summary>
    public interface ILogVariablesPlacebo
    {
        int Count { get; }

        bool ContainsKey(Guid id);

        ILogVariable this[Guid id] { get; }
    }
}
