// Stand-in for the simulator host's WcfTypes library: the raw messages that components send to
// the host. Not the host's own library.
namespace torneTec.Veos.Common.Libraries.WcfTypes
{
    using System;
    using System.Collections.Generic;

    using torneTec.Veos.Common.Libraries.VeosTypes;

    public class OffSimRawMessage
    {
        public OffSimRawMessage(Severity severity)
        {
            Severity = severity;
            Parameters = new List<string>();
        }

        public Severity Severity { get; private set; }

        public string ModuleName { get; set; }

        public int MainModuleNumber { get; set; }

        public int SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public IList<string> Parameters { get; private set; }

        public void AddParameter(string parameter)
        {
            Parameters.Add(parameter);
        }
    }

    /// <summary>
    /// Names an object of a message by its id and a name.
    /// </summary>
    public class OffSimMessageParameter
    {
        private readonly Guid id;
        private readonly string name;

        public OffSimMessageParameter(Guid id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public override string ToString()
        {
            return name + " '" + id + "'";
        }
    }
}
