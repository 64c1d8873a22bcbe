using System;

using torneTec.CmnDSMDFImportExportWrapper;
using torneTec.Veos.Common.Libraries.ExperimentationSupportBase;
using torneTec.Veos.Common.Libraries.VeosCore;
using torneTec.Veos.Common.Libraries.VeosTypes;

namespace torneTec.Veos.Common.Components.DataLogger.Internal
{
    /// <summary>
    /// Provides some helper functions.
    /// </summary>
    internal static class DataLoggerHelper
    {
        /// <summary>
        /// Stores the next measurement raster id.
        /// </summary>
        private static uint nextMeasurementRasterId = 0;

        /// <summary>
        /// Gets the next measurement raster id.
        /// </summary>
        /// <value>The next measurement raster id.</value>
        public static uint NextMeasurementRasterId
        {
            get
            {
                // Returns the current value and then increments, so the first caller gets 0, the
                // next 1, and so on. The increment is not atomic; concurrent callers can receive
                // the same id.
                return nextMeasurementRasterId++;
            }
        }
        
        /// <summary>
        /// Converts the DataLogger base type to the MDF data type.
        /// </summary>
        /// <param name="baseType">Type of the base.</param>
        /// <returns>The MDF type for the DataLogger base type.</returns>
        public static MdfDataType BaseTypeToMdfDataType(BaseType baseType)
        {
            // Any base type without a case below, including values added to the enum later, maps
            // to unknown rather than throwing, so callers must check for DSMDF_VALUE_TYPE_UNKNOWN.
            MdfDataType mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_UNKNOWN;
            switch (baseType)
            {
                case BaseType.BOOL8:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_BOOL;
                    break;
                case BaseType.UINT8:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_UINT8;
                    break;
                case BaseType.SINT8:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_INT8;
                    break;
                case BaseType.UINT16:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_UINT16;
                    break;
                case BaseType.SINT16:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_INT16;
                    break;
                case BaseType.UINT32:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_UINT32;
                    break;
                case BaseType.SINT32:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_INT32;
                    break;
                case BaseType.UINT64:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_UINT64;
                    break;
                case BaseType.SINT64:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_INT64;
                    break;
                case BaseType.FLOAT32:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_FLOAT32;
                    break;
                case BaseType.FLOAT64:
                    mdfDataType = MdfDataType.DSMDF_VALUE_TYPE_FLOAT64;
                    break;
            }
            return mdfDataType;
        }

        /// <summary>
        /// Converts the MDF data type to the DataLogger base type.
        /// </summary>
        /// <param name="mdfDataType">Type of the MDF data.</param>
        /// <returns>The DataLogger base type for the MDF type.</returns>
        public static torneTec.Veos.Common.Libraries.VeosTypes.BaseType MdfDataTypeToBaseType(torneTec.CmnDSMDFImportExportWrapper.MdfDataType mdfDataType)
        {
            // Unlike the forward mapping there is no unknown result: an MDF type without a case
            // below, including unknown, comes back as SINT8, indistinguishable from a real signed
            // 8-bit type.
            torneTec.Veos.Common.Libraries.VeosTypes.BaseType baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.SINT8;
            switch (mdfDataType)
            {
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_BOOL:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.BOOL8;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_UINT8:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.UINT8;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_INT8:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.SINT8;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_UINT16:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.UINT16;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_INT16:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.SINT16;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_UINT32:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.UINT32;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_INT32:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.SINT32;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_UINT64:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.UINT64;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_INT64:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.SINT64;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_FLOAT32:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.FLOAT32;
                    break;
                case torneTec.CmnDSMDFImportExportWrapper.MdfDataType.DSMDF_VALUE_TYPE_FLOAT64:
                    baseType = torneTec.Veos.Common.Libraries.VeosTypes.BaseType.FLOAT64;
                    break;
            }
            return baseType;
        }

        /// <summary>
        /// Gets the owning experiment by checking the owner property of this object until the experiment is found.
        /// </summary>
        /// <returns>IExperimentStore of this DataLogger instance</returns>
        internal static IExperimentStore FindExperimentStore(IDataLoggerBase baseClass)
        {
            // Walks up at most 20 owner levels. If the chain is deeper, contains a cycle, or has
            // no matching owner, the result is null.
            IDataLoggerBase owner = baseClass.Owner;
            // Once owner becomes null the remaining iterations do nothing, so a short chain still
            // costs the full 20 passes but ends with null.
            for (int i = 0; i < 20; i++)
            {
                if (owner != null)
                {
                    // Only ancestors are checked; the starting object itself is never returned
                    // even if it implements the interface.
                    if (owner is IExperimentStore)
                    {
                        return owner as IExperimentStore;
                    }
                    else
                    {
                        owner = owner.Owner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the owning datalogger by checking the owner property of this object until the datalogger is found.
        /// </summary>
        /// <returns>IDataLogger of this DataLogger instance</returns>
        internal static IDataLogger FindDataLogger(IDataLoggerBase baseClass)
        {
            // Same bounded 20-level owner walk as FindExperimentStore; null when no IDataLogger
            // ancestor is found within that depth.
            IDataLoggerBase owner = baseClass.Owner;
            for (int i = 0; i < 20; i++)
            {
                if (owner != null)
                {
                    if (owner is IDataLogger)
                    {
                        return owner as IDataLogger;
                    }
                    else
                    {
                        owner = owner.Owner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the owning measurement raster by checking the owner property of this object until the measurement raster is found.
        /// </summary>
        /// <returns>IMeasurementRaster of this DataLogger instance</returns>
        internal static IMeasurementRaster FindMeasurementRaster(IDataLoggerBase baseClass)
        {
            // Same bounded 20-level owner walk; the object passed in is skipped and only its
            // owners are tested.
            IDataLoggerBase owner = baseClass.Owner;
            for (int i = 0; i < 20; i++)
            {
                if (owner != null)
                {
                    if (owner is IMeasurementRaster)
                    {
                        return owner as IMeasurementRaster;
                    }
                    else
                    {
                        owner = owner.Owner;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the owning VPU data store by checking the owner property of this object until the VPU data store is found.
        /// </summary>
        /// <returns>IVpuDataStore of this DataLogger instance</returns>
        internal static IVpuDataStore FindVpuDataStore(IDataLoggerBase baseClass)
        {
            // Same bounded 20-level owner walk; null when no IVpuDataStore ancestor is found
            // within that depth.
            IDataLoggerBase owner = baseClass.Owner;
            for (int i = 0; i < 20; i++)
            {
                if (owner != null)
                {
                    if (owner is IVpuDataStore)
                    {
                        return owner as IVpuDataStore;
                    }
                    else
                    {
                        owner = owner.Owner;
                    }
                }
            }
            return null;
        }

    }
}
