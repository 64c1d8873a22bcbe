/*
 * Error message that SaveMdfFile submits when MDF export fails in the wrapper; it is tagged Error
 * and shown masked.
 */
namespace torneTec.Veos.Common.Components.DataLogger.Messages
{
    using torneTec.Veos.Common.Libraries.VeosTypes;
    using torneTec.Veos.Common.Libraries.WcfTypes;

    public class MdfExportWrapperErrorMessage : OffSimRawMessage
    {
        public MdfExportWrapperErrorMessage(object result)
            : base(Severity.Error)
        {
            this.ModuleName = "DataLogger";
            this.MainModuleNumber = 99;
            this.SubModuleNumber = 300;
            this.MessageCode = 1002;
            this.DialogFormat = DialogFormat.Masked;
            // Passing null throws here, because ToString is called on result before the parameter
            // is added.
            this.AddParameter(result.ToString());
        }    
    }
}
