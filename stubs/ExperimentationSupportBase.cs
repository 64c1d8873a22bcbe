// Stand-in for the simulator host's ExperimentationSupportBase library: forwards a component's
// messages to the host, here to the console. Not the host's own library.
namespace torneTec.Veos.Common.Libraries.ExperimentationSupportBase
{
    using System;

    using torneTec.Veos.Common.Libraries.WcfTypes;

    public static class ExpSupMessageForwarder
    {
        /// <summary>
        /// Builds the message's text from its fields and parameters, writes it out and returns it.
        /// </summary>
        public static string Submit(OffSimRawMessage message)
        {
            string text = string.Format(
                "{0} {1} {2}/{3}/{4} ({5})",
                message.Severity,
                message.ModuleName,
                message.MainModuleNumber,
                message.SubModuleNumber,
                message.MessageCode,
                message.DialogFormat);
            if (message.Parameters.Count > 0)
            {
                text += ": " + string.Join(", ", message.Parameters);
            }

            Console.WriteLine(text);
            return text;
        }
    }
}
