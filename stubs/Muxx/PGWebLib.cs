// Stand-in for the PayGo/Muxx TEF library (payment terminal): library-wide settings and the PIN-pad display.
// No terminal is attached, so nothing is shown.
using Muxx.Lib.ValueObjects.Enums;

namespace Muxx.Lib
{
    public static class PGWebLib
    {
        /// <summary>True when the fiscal documents run in the test (homologation) environment.</summary>
        public static bool NFeHomologacao { get; set; }

        public static DebugType DebugType { get; set; }

        /// <summary>
        /// Writes a message on the PIN-pad display. With no PIN-pad attached nothing is written and the
        /// call returns a non-zero (failure) code.
        /// </summary>
        public static int PW_iPPDisplay(string mensagem)
        {
            return -1;
        }
    }
}
