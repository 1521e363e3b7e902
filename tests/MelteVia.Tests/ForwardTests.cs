/*
 * Checks the worker's print forwarding end to end. A synthetic BMP is built and turned into
 * "<BMP>;<length>;<SN>" pieces, which the worker must split apart and send. A local HTTP listener
 * stands in for the server: it supplies the token-checked push keys and the equipment list, and it
 * records each print task. The test then checks each task's content by command type, its HMAC
 * signature, and the log entry for a length mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MelteVia.Interfaces;
using Xunit;

namespace MelteVia.Tests
{
    // Print forwarding: "<BMP>;<length>;<SN>" pieces on TCP 9119 become signed print tasks at the server.
    public class ForwardTests
    {
        /// <summary>
        /// A fresh GUID-named directory keeps token and log files apart from other runs; the last
        /// test deletes it.
        /// </summary>
        static readonly string Dir = Path.Combine(Path.GetTempPath(), "meltevia-tests-" + Guid.NewGuid().ToString("N"));

        // Worker reads its token path once, so MELTEVIA_DIR is set before the class is first touched.
        static ForwardTests() => Environment.SetEnvironmentVariable("MELTEVIA_DIR", Dir);

        // A 16x8 1-bpp BMP at 1 pixel per mm; bytes 0x42 0x4D ("BM") stand in its pixel data.
        static byte[] Bmp()
        {
            var bmp = new byte[62 + 32];
            bmp[0] = 0x42; bmp[1] = 0x4D;
            // Sets bfSize 94, pixel offset 62, header size 40, width 16, height 8, planes and bit
            // count both 1 packed into one int, and 1000 pixels per metre on both axes, so each
            // pixel is 1 mm.
            foreach (var (offset, value) in new[] { (2, bmp.Length), (10, 62), (14, 40), (18, 16), (22, 8), (26, 0x10001), (38, 1000), (42, 1000) })
                BitConverter.GetBytes(value).CopyTo(bmp, offset);
            // Each 16-pixel row takes 2 bytes padded to 4, so 8 rows fill the 32 pixel bytes.
            bmp[62 + 12] = 0x42; bmp[62 + 13] = 0x4D;
            return bmp;
        }

        static byte[] Piece(byte[] bmp, int declared, string sn) => bmp.Concat(Encoding.ASCII.GetBytes($";{declared};{sn}")).ToArray();

        [Fact]
        public void Split_KeepsBmInPixelData_AndSplitsAtNextBmWhenBfSizeMissesTheTrailer()
        {
            var whole = new[] { Piece(Bmp(), 94, "SN1"), Piece(Bmp(), 94, "SN2") };
            // The stray "BM" at byte 74 lies inside the 94 bytes bfSize covers, so a split there
            // would break the first piece.
            Assert.Equal(whole, Worker.SplitBmpImages(whole.SelectMany(p => p).ToArray()));

            var noBfSize = Bmp();
            noBfSize[2] = 0; noBfSize[74] = 0; // bfSize 0, no "BM" in the pixels
            var pieces = new[] { Piece(noBfSize, 94, "SN1"), Piece(noBfSize, 94, "SN2") };
            Assert.Equal(pieces, Worker.SplitBmpImages(pieces.SelectMany(p => p).ToArray()));
        }

        [Fact]
        public async Task Pieces_BecomePrintTasks_WithContentByCommand_AndValidSignature()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "CloudToken"));
            File.WriteAllText(Path.Combine(Dir, "CloudToken", "CloudToken.txt"), "tok\n");
            // Port 0 makes the OS pick a free port, which is released again so HttpListener can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}/");
            http.Start();
            ServerInterface.Server = $"http://127.0.0.1:{port}";
            var tasks = new List<JsonElement>();
            var serving = Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    var ctx = await http.GetContextAsync();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    string path = ctx.Request.Url.AbsolutePath, answer = "{}";
                    // Every call except printTask must carry the bearer token read from
                    // CloudToken.txt; the trailing newline in that file must not reach the header.
                    if (ctx.Request.Headers["Authorization"] != "Bearer tok" && !path.EndsWith("printTask")) ctx.Response.StatusCode = 401;
                    else if (path.EndsWith("getPushVerifyInfo")) answer = "{\"data\":{\"user_key\":\"ukey\",\"user_secret\":\"usecret\"}}";
                    else if (path.EndsWith("equipment/list"))
                        answer = "{\"code\":200,\"data\":{\"list\":[{\"equipment_sn\":\"SNESC01\",\"command\":\"ESC\"},{\"equipment_sn\":\"SNTSPL01\",\"command\":\"TSPL\"},{\"equipment_sn\":\"Y100SN01\",\"command\":\"TSPL\"}]}}";
                    else if (path == "/api/v1/printTask") tasks.Add(JsonDocument.Parse(body).RootElement.Clone());
                    await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer));
                    ctx.Response.Close();
                }
            });

            var worker = new Worker();
            await worker.StartAsync(default);
            var bmp = Bmp();
            // SNBAD01 declares 95 bytes against an actual 94, so it yields no task; SNNONE01 is
            // absent from the equipment list.
            var sent = new[] { Piece(bmp, 94, "SNESC01"), Piece(bmp, 95, "SNBAD01"), Piece(bmp, 94, "SNTSPL01"), Piece(bmp, 94, "Y100SN01"), Piece(bmp, 94, "SNNONE01") };
            TcpClient client = null;
            // Retries every 100 ms; once i reaches 50 the filter fails and the SocketException
            // ends the test.
            for (int i = 0; client == null; i++) // the worker starts listening on its own thread
                try { client = new TcpClient(); await client.ConnectAsync(IPAddress.Loopback, 9119); }
                catch (SocketException) when (i < 50) { client = null; await Task.Delay(100); }
            using (client)
            {
                var stream = client.GetStream();
                await stream.WriteAsync(sent.SelectMany(p => p).ToArray());
                // Half-closing the send side marks the end of input so the worker can flush the
                // last piece.
                client.Client.Shutdown(SocketShutdown.Send);
                await stream.CopyToAsync(Stream.Null); // the service closes once every piece is handled
            }
            await worker.StopAsync(default);
            http.Stop();

            string b64 = Convert.ToBase64String(bmp), esc = $"<Init><image>{b64}</image><BR><DCUT m=65 n=0>", tspl = $"CLS<Rn/><Bitmap x=0 y=0>{b64}<BR/>";
            // Tasks arrive in send order. SNNONE01 falls back to ESC, and the Y100 device gets a
            // SIZE line: 16 px and 8 px at 1 px/mm give 16mm,8mm.
            var expected = new[] { ("SNESC01", "ESC", esc), ("SNTSPL01", "TSPL", tspl), ("Y100SN01", "TSPL", "SIZE  16mm,8mm<Rn/>" + tspl), ("SNNONE01", "ESC", esc) };
            Assert.Equal(expected, tasks.Select(t => (t.GetProperty("equipment_sn").GetString(), t.GetProperty("print_type").GetString(), t.GetProperty("content").GetString())));
            foreach (var task in tasks)
            {
                // The expected signature is HMAC-SHA256 keyed with user_secret over user_key plus
                // the decimal timestamp, in lowercase hex.
                var hash = HMACSHA256.HashData(Encoding.UTF8.GetBytes("usecret"), Encoding.UTF8.GetBytes("ukey" + task.GetProperty("timestamp").GetInt64()));
                Assert.Equal(Convert.ToHexStringLower(hash), task.GetProperty("signature").GetString());
            }
            // The rejected piece must leave a log line giving actual 94 and declared 95.
            Assert.Contains("图片大小不匹配: 实际=94, 声明=95", string.Concat(Directory.GetFiles(Path.Combine(Dir, "ServiceLogs")).Select(File.ReadAllText)));
            Directory.Delete(Dir, true);
        }
    }
}
