// Stand-in for the PayGo/Muxx TEF library (payment terminal): one information field returned by a flow.
using Muxx.Lib.ValueObjects.Enums;

namespace Muxx.Lib.Entities
{
    public class InfoResultado
    {
        public string Nome { get; set; }
        public string Valor { get; set; }

        /// <summary>"PWINFO_NAME: [value]", the form the caller splits on the first colon.</summary>
        public override string ToString()
        {
            return Nome + ": [" + Valor + "]";
        }
    }
}
