// Stand-in for the printer device. It plays one printer on loopback: the TCP port carries the
// printer's byte protocol (the USB relay of the hprtio stand-in uses the same port), the UDP port
// answers the LAN search. Every command it gets is logged on stdout.
//
// dotnet run --project stubs/printer -- --tcp <port> --udp <port> --model <model> --serial <sn>
//     --machine-code <code> --version <firmware version> --firmware-file <path>
//     [--state-file <path>] [--pack-length <bytes>] [--stop-ack-after <packets>]
//     [--update-firmware] [--whole-blocks] [--font-file <path>] [--split-acks <ms>]
// --state-file: keys and values it was set and the version a whole image was flashed with, read
// back at start. --pack-length: its getval "pack_length" (default 1024). --stop-ack-after N: firmware packets after the first N of an image
// get a refusing ack. --update-firmware: it answers do "update_firmware" NAME,LEN with OK (block
// upgrade; the image is cut to LEN). --whole-blocks: the image is kept in whole 4096-byte blocks
// as received, not cut to LEN.
// --font-file: where font_download packets go. --split-acks MS: each ota and font_download ack goes
// out as its first 3 bytes, then the rest MS milliseconds later.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--update-firmware" || args[i] == "--whole-blocks")
                {
                    options[args[i].Substring(2)] = "yes";
                }
                else if (args[i].StartsWith("--") && i + 1 < args.Length)
                {
                    options[args[i].Substring(2)] = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("Unknown argument: " + args[i]);
                    return 2;
                }
            }

            string[] required = { "tcp", "udp", "model", "serial", "machine-code", "version", "firmware-file" };
            foreach (string name in required)
            {
                if (!options.ContainsKey(name))
                {
                    Console.Error.WriteLine("Missing --" + name);
                    return 2;
                }
            }

            Printer printer = new Printer(options);
            TcpListener listener = new TcpListener(IPAddress.Loopback, printer.TcpPort);
            listener.Start();
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, int.Parse(options["udp"])));
            Log("printer " + printer.Model + " SN " + printer.Serial + " on TCP 127.0.0.1:" + printer.TcpPort + ", UDP 127.0.0.1:" + options["udp"]);

            new Thread(() => AnswerSearch(udp, printer)) { IsBackground = true }.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client, printer)) { IsBackground = true }.Start();
            }
        }

        public static void Log(string line)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
        }

        /// <summary>
        /// One connection: bytes are gathered until a whole command is there, then handled.
        /// </summary>
        private static void Serve(TcpClient client, Printer printer)
        {
            string who = client.Client.RemoteEndPoint.ToString();
            Log(who + " connected");
            client.NoDelay = true;
            Connection connection = new Connection(printer, client.GetStream(), who);
            byte[] buffer = new byte[65536];
            int count = 0;
            try
            {
                int read;
                while ((read = client.GetStream().Read(buffer, count, buffer.Length - count)) > 0)
                {
                    count += read;
                    int used = connection.Handle(buffer, count);
                    Array.Copy(buffer, used, buffer, 0, count - used);
                    count -= used;
                    if (count == buffer.Length)
                    {
                        Array.Resize(ref buffer, buffer.Length * 2);
                    }
                }
            }
            catch (IOException)
            {
            }
            connection.Closed(count);
            client.Close();
            Log(who + " closed");
        }

        /// <summary>
        /// LAN search: "ZZZSEARCHPRT\r\n" gets one datagram with the printer's identity and the
        /// network settings it was last given.
        /// </summary>
        private static void AnswerSearch(UdpClient udp, Printer printer)
        {
            while (true)
            {
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                byte[] request = udp.Receive(ref sender);
                string text = Encoding.ASCII.GetString(request);
                Log("udp " + sender + " " + text.Replace("\r", "\\r").Replace("\n", "\\n"));
                if (text == "ZZZSEARCHPRT\r\n")
                {
                    string reply = printer.SearchReply();
                    udp.Send(Encoding.ASCII.GetBytes(reply), sender);
                    Log("udp reply " + reply);
                }
            }
        }
    }
}
