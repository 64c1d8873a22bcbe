/*
 * Defines the data logger's user-facing messages as subclasses of OffSimRawMessage. Each
 * constructor chooses a severity through the base constructor and then sets the same module name
 * and module numbers (99, 300), a message code unique within this file, and a dialog format. A few
 * also attach one text parameter. Because the module fields are shared, MessageCode is the only
 * field that tells these messages apart, so a new message needs a code not used here.
 */
using System;
using torneTec.Veos.Common.Libraries.VeosTypes;
using torneTec.Veos.Common.Libraries.WcfTypes;
namespace torneTec.Veos.Common.Components.DataLogger.Messages
{
    public class MdfImportErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// The fields are assigned after the base constructor has run. Since it takes no arguments,
        /// this message carries no parameter text.
        /// </summary>
        public MdfImportErrorMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1003;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class MdfExportErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// messageText becomes the message's single parameter. Further AddParameter calls would
        /// follow it in call order.
        /// </summary>
        public MdfExportErrorMessage(string messageText)
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1004;
            DialogFormat = DialogFormat.ExtendedClientLog;
            AddParameter(messageText);
        }
    }

    public class CsvImportErrorMessage : OffSimRawMessage
    {
        public CsvImportErrorMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1005;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class ExperimentStoreNotFoundErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// experiment.ToString() is evaluated here, so a null argument throws
        /// NullReferenceException before the message is complete. The text is captured once at
        /// construction, so later changes to the object do not show in the message.
        /// </summary>
        public ExperimentStoreNotFoundErrorMessage(Object experiment)
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1006;
            DialogFormat = DialogFormat.ExtendedClientLog;
            AddParameter(experiment.ToString());
        }
    }

    public class ExperimentStoreAlreadyExistsErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// Built like ExperimentStoreNotFoundErrorMessage, including its null behaviour, but with
        /// code 1010 instead of 1006.
        /// </summary>
        public ExperimentStoreAlreadyExistsErrorMessage(Object experiment)
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1010;
            DialogFormat = DialogFormat.ExtendedClientLog;
            AddParameter(experiment.ToString());
        }
    }

    /// <summary>
    /// Uses Warning severity and DialogFormat.Original, unlike the error messages above, which use
    /// ExtendedClientLog.
    /// </summary>
    public class DataLoggerFullWarningMessage : OffSimRawMessage
    {
        public DataLoggerFullWarningMessage()
            : base(Severity.Warning)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1011;
            DialogFormat = DialogFormat.Original;
        }
    }

    public class ResultDeletedWarningMessage : OffSimRawMessage
    {
        /// <summary>
        /// result is turned into text with ToString at construction, so passing null throws
        /// NullReferenceException.
        /// </summary>
        public ResultDeletedWarningMessage(Object result)
            : base(Severity.Warning)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1012;
            DialogFormat = DialogFormat.Original;
            AddParameter(result.ToString());
        }
    }

    public class CsvExportErrorMessage : OffSimRawMessage
    {
        /// <summary>
        /// CsvExportErrorMessage is the only Error-severity message here that uses
        /// DialogFormat.Original instead of ExtendedClientLog.
        /// </summary>
        public CsvExportErrorMessage() : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1013;
            DialogFormat = DialogFormat.Original;
        }
    }

    public class CouldNotDeserializeLogdataMessage : OffSimRawMessage
    {
        public CouldNotDeserializeLogdataMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1014;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class NotEnoughMemoryForAnotherRingbufferMessage : OffSimRawMessage
    {
        public NotEnoughMemoryForAnotherRingbufferMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1015;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class SwitchingToRingbufferModeMessage : OffSimRawMessage
    {
        /// <summary>
        /// SwitchingToRingbufferModeMessage and DeactivatingRingbufferModeMessage are the only
        /// Information-severity messages. They use consecutive codes, 1016 and 1017.
        /// </summary>
        public SwitchingToRingbufferModeMessage()
            : base(Severity.Information)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1016;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class DeactivatingRingbufferModeMessage : OffSimRawMessage
    {
        public DeactivatingRingbufferModeMessage()
            : base(Severity.Information)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1017;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class RequestedBufferToSmallMessage : OffSimRawMessage
    {
        /// <summary>
        /// Has no parameter, so the message does not carry the requested or available size.
        /// </summary>
        public RequestedBufferToSmallMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1018;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }

    public class OutOfMemoryMessage : OffSimRawMessage
    {
        /// <summary>
        /// Like the other parameterless errors, code 1019 alone identifies this condition to the
        /// receiver.
        /// </summary>
        public OutOfMemoryMessage()
            : base(Severity.Error)
        {
            ModuleName = "DataLogger";
            MainModuleNumber = 99;
            SubModuleNumber = 300;
            MessageCode = 1019;
            DialogFormat = DialogFormat.ExtendedClientLog;
        }
    }
}
