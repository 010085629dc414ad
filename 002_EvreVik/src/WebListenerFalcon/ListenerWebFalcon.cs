using System;
using System.Net;

namespace EvreVik.Sisteminha.Cadastros.Configuracoes.LayoutsReports
{
    /// <summary>
    /// The HTTP listener the server machine of a restaurant (tipo_comercio 2 or 3) opens on the
    /// LAN, port 2503, for the order devices. The requests those devices send are not in the
    /// tree, so no route is served: every request is answered 404 Not Found.
    /// </summary>
    public class ListenerWebFalcon
    {
        /// <summary>
        /// Listens on the given prefixes (for example "http://192.168.0.10:2503/") until the
        /// process ends. Runs on the caller's thread, which MainWindow starts for it.
        /// </summary>
        public void Listener1(string[] prefixes)
        {
            if (!HttpListener.IsSupported || prefixes == null || prefixes.Length == 0)
                return;

            HttpListener listener = new HttpListener();
            foreach (string s in prefixes)
                listener.Prefixes.Add(s);

            try
            {
                listener.Start();
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    HttpListenerResponse response = context.Response;
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                // Port taken, no permission for the prefix or the listener closed: the program
                // goes on without it.
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
