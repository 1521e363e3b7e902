using DorbeTix.Models;
using DorbeTix.Models.Enums;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DorbeTix.Helpers
{
    public static class UDPPrinterSearchService
    {
        /// <summary>
        /// Binds UDP port 3289 on all interfaces when the type is first used; a second process
        /// holding that port makes type initialization throw.
        /// </summary>
        public static UdpClient UDPsend = new UdpClient(new IPEndPoint(IPAddress.Any, 3289));

    }
}
