namespace torneTec.Veos.Common.Components.DataLogger.Exceptions
{
    using System;

    /// <summary>
    /// A failure of the data logger.
    /// </summary>
    public class DataLoggerException : Exception
    {
        public DataLoggerException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failure while saving or loading a MDF file.
    /// </summary>
    public class MdfImportExportException : DataLoggerException
    {
        public MdfImportExportException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A failure of the MDF import/export wrapper.
    /// </summary>
    public class MdfImportExportWrapperException : MdfImportExportException
    {
        public MdfImportExportWrapperException(string message)
            : base(message)
        {
        }
    }

    public class CsvImportException : DataLoggerException
    {
        public CsvImportException(string message)
            : base(message)
        {
        }
    }

    public class CsvExportException : DataLoggerException
    {
        public CsvExportException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A value was added before the value store was initialized.
    /// </summary>
    public class ValueStoreNotInitializedException : DataLoggerException
    {
        public ValueStoreNotInitializedException(string message)
            : base(message)
        {
        }
    }
}
