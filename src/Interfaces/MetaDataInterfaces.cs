namespace torneTec.Veos.Common.Components.DataLogger.MetaData
{
    using System;

    /// <summary>
    /// Meta data of a result, kept in the text block of its MDF file.
    /// </summary>
    public interface ISystemDeskMetaDataResult
    {
        string AuthorName { get; set; }

        DateTime? DateTime { get; set; }

        string Description { get; set; }

        ISystemDeskMetaDataConfiguration Configuration { get; set; }

        ISystemDeskMetaDataSimulationSystem SimulationSystem { get; set; }

        ISystemDeskMetaDataMeasurementsFolder[] MeasurementsFolder { get; set; }

        bool IsSystemDeskResult { get; set; }

        Guid Id { get; set; }

        string Name { get; set; }

        Guid SimulationId { get; set; }

        bool IsPersistent { get; set; }

        ISystemDeskMetaDataConfiguration GenerateConfiguration();

        ISystemDeskMetaDataSimulationSystem GenerateSimulationSystem();

        ISystemDeskMetaDataMeasurementsFolder[] GenerateMeasurementsFolder(int count);
    }

    /// <summary>
    /// Meta data of the configuration of a result.
    /// </summary>
    public interface ISystemDeskMetaDataConfiguration
    {
        string AuthorName { get; set; }

        string Description { get; set; }

        string Name { get; set; }

        double StartTime { get; set; }

        double StopTime { get; set; }
    }

    /// <summary>
    /// Meta data of the simulation system of a result.
    /// </summary>
    public interface ISystemDeskMetaDataSimulationSystem
    {
        ISystemDeskMetaDataVpu[] Vpus { get; set; }

        string AuthorName { get; set; }

        string Description { get; set; }

        string Name { get; set; }

        Guid ARSystemId { get; set; }

        ISystemDeskMetaDataVpu[] GenerateVpus(int count);
    }

    /// <summary>
    /// Meta data of a virtual processing unit.
    /// </summary>
    public interface ISystemDeskMetaDataVpu
    {
        string AuthorName { get; set; }

        string Description { get; set; }

        string Name { get; set; }

        Guid Id { get; set; }

        Guid EcuConfigurationId { get; set; }

        string Tsm { get; set; }

        double Offset { get; set; }

        double Drift { get; set; }
    }

    /// <summary>
    /// A folder of measurements of a result.
    /// </summary>
    public interface ISystemDeskMetaDataMeasurementsFolder
    {
        ISystemDeskMetaDataMeasurement[] Measurements { get; set; }

        string AuthorName { get; set; }

        string Description { get; set; }

        string Name { get; set; }

        ISystemDeskMetaDataMeasurement[] GenerateMeasurements(int count);
    }

    /// <summary>
    /// Meta data of one measured log variable.
    /// </summary>
    public interface ISystemDeskMetaDataMeasurement
    {
        string Description { get; set; }

        string Name { get; set; }

        string AuthorName { get; set; }

        byte MeasurementType { get; set; }

        Guid LogVariableId { get; set; }

        string TargetSymbolName { get; set; }

        Guid VpuId { get; set; }

        int VpuIndex { get; set; }

        Guid DataTypeDataElemInterRunVar { get; set; }
    }
}
