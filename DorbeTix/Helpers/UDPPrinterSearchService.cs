/*
 * Finds network printers by sending a short text probe over UDP and collecting their key=value
 * replies. A single static UdpClient serves every search, and a lock on it keeps two searches from
 * mixing their traffic. Each search drains stale datagrams, sends the probe to every configured
 * target, polls for replies until the deadline, parses each reply, and keeps only printers that
 * report both MODEL and IP.
 */
using DorbeTix.Models;
using DorbeTix.Models.Enums;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DorbeTix.Helpers
{
    public static class UDPPrinterSearchService
    {
        /// <summary>
        /// The client binds to local port 3289 on all interfaces when the class is first used. If
        /// that bind fails, the type initializer fails, and every later use of the class throws
        /// TypeInitializationException.
        /// </summary>
        public static UdpClient UDPsend = new UdpClient(new IPEndPoint(IPAddress.Any, 3289));

        /// <summary>
        /// LAN search: sends "ZZZSEARCHPRT\r\n" to each "host:port" of AppConfig.PrinterSearchTargets
        /// and gathers, for waitMilliseconds, the printers' replies "MODEL=..;SN=..;IP=..;MASK=..;GATEWAY=..;PORT=..",
        /// one field dictionary per answering address.
        /// </summary>
        public static List<Dictionary<string, string>> Search(int waitMilliseconds = 1500)
        {
            lock (UDPsend)
            {
                // Replies are keyed by the sender's "address:port", so a printer that answers
                // twice keeps only its latest fields.
                Dictionary<string, Dictionary<string, string>> printers = new Dictionary<string, Dictionary<string, string>>();
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                // Late replies of an earlier search are dropped first.
                try
                {
                    while (UDPsend.Available > 0)
                    {
                        UDPsend.Receive(ref sender);
                    }
                }
                catch (SocketException)
                {
                }

                // Enabling broadcast lets targets be broadcast addresses, not just single hosts.
                UDPsend.EnableBroadcast = true;
                byte[] request = Encoding.ASCII.GetBytes("ZZZSEARCHPRT\r\n");
                foreach (string target in GlobalData.AppConfig.PrinterSearchTargets ?? new string[0])
                {
                    try
                    {
                        int colon = target.LastIndexOf(':');
                        UDPsend.Send(request, request.Length, target.Substring(0, colon), int.Parse(target.Substring(colon + 1)));
                    }
                    catch (Exception)
                    {
                    }
                }

                DateTime end = DateTime.Now.AddMilliseconds(waitMilliseconds);
                while (DateTime.Now < end)
                {
                    // While no datagram is waiting, the loop sleeps 20 ms, so the wait stays close
                    // to waitMilliseconds and never blocks in Receive.
                    if (UDPsend.Available == 0)
                    {
                        Thread.Sleep(20);
                        continue;
                    }

                    try
                    {
                        string reply = Encoding.ASCII.GetString(UDPsend.Receive(ref sender));
                        printers[sender.ToString()] = reply.Split(';').Where(f => f.Contains('=')).Select(f => f.Split('=', 2))
                            .GroupBy(f => f[0].Trim()).ToDictionary(f => f.Key, f => f.First()[1].Trim());
                    }
                    catch (SocketException)
                    {
                    }
                }

                // Replies without MODEL or IP, such as noise from other devices on the port, are
                // dropped.
                return printers.Values.Where(p => p.ContainsKey("MODEL") && p.ContainsKey("IP")).ToList();
            }
        }
    }
}
