using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ViewModel
{
    /// <summary>
    /// Finds a host on the local /24 range that answers a ping and accepts a TCP connection on the
    /// given port. The range uses the same first three octets as the local IPv4 address.
    /// </summary>
    public class PortScannerIP
    {
        /// <summary>
        /// Starts one probe for each host number from 1 to 255 and waits for all of them. Returns
        /// the match with the lowest last octet, or "" when nothing matches. progressBar may be
        /// null.
        /// </summary>
        public static async Task<string> ScanIpNetworkAsync(System.Windows.Controls.ProgressBar progressBar, int Porta)
        {
            // Needs an active non-loopback IPv4 interface. With "" here, LastIndexOf gives -1 and
            // Substring throws.
            string localIP = GetLocalIPAddress();
            Console.WriteLine("Escaneando a faixa de IP da rede local: " + localIP.Substring(0, localIP.LastIndexOf('.')));

            List<Task<string>> scanTasks = new List<Task<string>>();

            if (progressBar != null)
            {
                progressBar.Value = 0;
                // Maximum covers all 255 hosts, but Value only advances for hosts that answer the
                // ping.
                progressBar.Maximum = 255;
            }

            // The step of 5 only groups the numbers; all 255 probes are started before anything is
            // awaited. Example: i = 251 yields 251 to 255, then 256 breaks.
            for (int i = 1; i <= 255; i += 5)
            {
                for (int j = 0; j < 5; j++)
                {
                    int ipNumber = i + j;
                    if (ipNumber > 255)
                        break;

                    string ip = localIP.Substring(0, localIP.LastIndexOf('.')) + "." + ipNumber;
                    scanTasks.Add(ScanPortAsync(progressBar, ip, Porta));
                }
            }

            // WhenAll keeps task order, so results[k] belongs to host k+1 whichever probe finished
            // first.
            var results = await Task.WhenAll(scanTasks);
            foreach (string result in results)
            {
                if (!String.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the first IPv4 address of the first interface that is up and not loopback, in
        /// the order the system lists them, or "" if there is none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            string localIP = "";

            // Obter todas as interfaces de rede disponíveis
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIP = ip.Address.ToString();
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(localIP))
                    {
                        break;
                    }
                }
            }

            return localIP;
        }

        // Função para realizar o Ping em um endereço IP
        public static async Task<string> ScanPortAsync(System.Windows.Controls.ProgressBar progressBar, string ip, int port)
        {
            using (Ping ping = new Ping())
            {
                try
                {
                    // The 500 ms ping gates the TCP attempt, so hosts that do not answer ICMP are
                    // never tried on the port.
                    PingReply reply = await ping.SendPingAsync(ip, 500);
                    if (reply.Status == IPStatus.Success)
                    {
                        using (TcpClient client = new TcpClient())
                        {
                            try
                            {
                                if (progressBar != null)
                                    progressBar.Value++;

                                AllowUIToUpdate();

                                // Only a SocketException counts as a closed port. Other exceptions
                                // propagate and make the WhenAll above throw.
                                await client.ConnectAsync(ip, port);
                                return ip;
                            }
                            catch (SocketException)
                            {
                            }
                        }
                    }
                }
                catch (PingException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Pushes a nested dispatcher frame until queued Render-priority work has run, then flushes
        /// Background work so the progress bar repaints. CurrentDispatcher belongs to the calling
        /// thread, so this is meant for the UI thread.
        /// </summary>
        private static void AllowUIToUpdate()
        {
            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render,
                new System.Windows.Threading.DispatcherOperationCallback(
                    delegate (object parameter)
                    {
                        frame.Continue = false;
                        return null; // Retorna null, o que indica que a operação foi concluída.
                    }), null);

            System.Windows.Threading.Dispatcher.PushFrame(frame);
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(delegate { }));
        }
    }
}
