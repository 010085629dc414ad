// Stand-in for the PayGo/Muxx TEF library (payment terminal): its progress log.
using System.Diagnostics;
using System.Threading;

namespace Muxx.Lib.Helpers
{
    public static class Log
    {
        /// <summary>Writes a progress line, tagged with the calling thread's id, to the debug output.</summary>
        public static void PrintThread(string mensagem)
        {
            Debug.WriteLine(string.Format("[{0}] {1}", Thread.CurrentThread.ManagedThreadId, mensagem));
        }
    }
}
