// Stand-in for the printer device: reads the commands of one TCP connection (the same bytes the
// USB link carries) and answers them the way the app's CommonCommand and PrinterHandle expect.
using System.Net.Sockets;
using System.Text;

namespace PrinterStandIn
{
    public class Connection
    {
        /// <summary>
        /// ESC FS "& V1 ": the start of every getkey, setkey, getval, setval and do command.
        /// </summary>
        private static readonly byte[] V1 = { 0x1B, 0x1C, 0x26, 0x20, 0x56, 0x31, 0x20 };
        private static readonly byte[] EscFsZ = { 0x1B, 0x1C, 0x5A };
        private static readonly byte[] GsIC = { 0x1D, 0x49, 0x43 };
        private static readonly byte[] EnterR42P = { 0x1D, 0x75, 0x55, 0xAA };
        private static readonly byte[] ZZZ = { 0x5A, 0x5A, 0x5A };
        private static readonly byte[] End = { 0x5E, 0x45, 0x4E, 0x44 };
        private const int Block = 4096;
        private const int MaxLine = 512;

        private readonly Printer printer;
        private readonly NetworkStream stream;
        private readonly string who;

        /// <summary>
        /// After do "update_firmware" is answered with OK: the 4096-byte blocks received so far,
        /// until ^END. Null when not receiving.
        /// </summary>
        private MemoryStream blocks;

        /// <summary>
        /// The length that do "update_firmware" NAME,LEN announced (-1 when it gave none): the image
        /// is cut to it at ^END, since the last block is sent whole.
        /// </summary>
        private long imageLength = -1;

        public Connection(Printer printer, NetworkStream stream, string who)
        {
            this.printer = printer;
            this.stream = stream;
            this.who = who;
        }

        /// <summary>
        /// Handles every whole command at the start of buffer[0..count) and returns how many bytes
        /// they took; the rest waits for more bytes.
        /// </summary>
        public int Handle(byte[] buffer, int count)
        {
            int used = 0;
            while (used < count)
            {
                int step;
                lock (printer.Sync)
                {
                    step = Step(new ReadOnlySpan<byte>(buffer, used, count - used));
                }

                if (step == 0)
                {
                    break;
                }

                used += step;
            }

            return used;
        }

        public void Closed(int pending)
        {
            if (blocks != null || pending > 0)
            {
                Log("connection closed with " + (blocks != null ? "update_firmware unfinished, " : string.Empty) + pending + " bytes pending; dropped");
            }
        }

        private int Step(ReadOnlySpan<byte> b)
        {
            if (blocks != null)
            {
                // A command instead of the first block abandons update_firmware.
                if (blocks.Length == 0 && b.Length >= 2 && ((b[0] == 0x1B && b[1] == 0x1C) || (b[0] == 0x1D && b[1] == 0x75)))
                {
                    Log("update_firmware abandoned: a command came instead of a block");
                    blocks = null;
                }
                else
                {
                    return StepBlock(b);
                }
            }

            int v1 = Starts(b, V1), escFsZ = Starts(b, EscFsZ), gsIC = Starts(b, GsIC), r42p = Starts(b, EnterR42P), zzz = Starts(b, ZZZ);
            if (v1 == 1)
            {
                return StepV1(b);
            }

            if (escFsZ == 1 || zzz == 1)
            {
                // ESC FS "ZZZGETMACH" CR LF, or the old "ZZZGETPRTNAME" CR LF.
                int lineEnd = LineEnd(b, 0);
                if (lineEnd < 0)
                {
                    return b.Length > MaxLine ? 1 : 0;
                }

                string line = Encoding.ASCII.GetString(b.Slice(escFsZ == 1 ? 2 : 0, lineEnd - (escFsZ == 1 ? 2 : 0)));
                if (escFsZ == 1 && line == "ZZZGETMACH")
                {
                    Reply(line, Encoding.ASCII.GetBytes(printer.MachineCode));
                }
                else
                {
                    Log(line + " (not answered by this printer)");
                }

                return lineEnd + 2;
            }

            if (gsIC == 1)
            {
                Log("GS I C (not answered by this printer)");
                return GsIC.Length;
            }

            if (r42p == 1)
            {
                printer.OtaMode = true;
                Log("1D 75 55 AA: firmware upgrade mode");
                return EnterR42P.Length;
            }

            if (v1 == 0 || escFsZ == 0 || gsIC == 0 || r42p == 0 || zzz == 0)
            {
                return 0;
            }

            // Anything else is data for the print engine, up to the next byte that may start a command.
            int length = 1;
            while (length < b.Length && b[length] != 0x1B && b[length] != 0x1D && b[length] != 0x5A)
            {
                length++;
            }

            Log(length + " bytes of print data");
            return length;
        }

        private int StepV1(ReadOnlySpan<byte> b)
        {
            int lineEnd = LineEnd(b, V1.Length);
            if (lineEnd < 0)
            {
                return b.Length > MaxLine ? 1 : 0;
            }

            string line = Encoding.UTF8.GetString(b.Slice(V1.Length, lineEnd - V1.Length));
            int end = lineEnd + 2;
            List<string> quoted = Quoted(line);

            if (line == "getkey" || line == "setkey")
            {
                // CR LF, then level (1), key (2, little-endian), length (1), and for setkey the value.
                if (b.Length < end + 4)
                {
                    return 0;
                }

                ushort key = BitConverter.ToUInt16(b.Slice(end + 1, 2));
                int length = b[end + 3];
                if (line == "getkey")
                {
                    byte[] value = printer.GetKey(key);
                    if (value == null)
                    {
                        Log("getkey 0x" + key.ToString("X4") + " (no value)");
                    }
                    else
                    {
                        // The value, cut or padded with NULs to the length asked for.
                        byte[] reply = new byte[length];
                        Array.Copy(value, reply, Math.Min(value.Length, length));
                        Reply("getkey 0x" + key.ToString("X4") + " level " + b[end] + " length " + length, reply);
                    }

                    return end + 4;
                }

                if (b.Length < end + 4 + length)
                {
                    return 0;
                }

                byte[] setValue = b.Slice(end + 4, length).ToArray();
                byte status = printer.SetKey(key, setValue);
                byte[] keyBytes = BitConverter.GetBytes(key);
                Reply("setkey 0x" + key.ToString("X4") + " level " + b[end] + " = " + Convert.ToHexString(setValue) + " status " + status, new byte[] { keyBytes[0], keyBytes[1], status });
                return end + 4 + length;
            }

            if (line.StartsWith("getval ") && quoted.Count == 1)
            {
                byte[] value = printer.GetVal(quoted[0]);
                if (value == null)
                {
                    Log("getval " + quoted[0] + " (no value)");
                }
                else
                {
                    Reply("getval " + quoted[0], value);
                }

                return end;
            }

            if (line.StartsWith("setval ") && quoted.Count == 2)
            {
                printer.SetVal(quoted[0], quoted[1]);
                Log("setval " + quoted[0] + " = " + quoted[1]);
                return end;
            }

            if (line.StartsWith("do ") && quoted.Count >= 1)
            {
                return Do(b, quoted[0], line, end);
            }

            Log("unknown command: " + line);
            return end;
        }

        private int Do(ReadOnlySpan<byte> b, string action, string line, int end)
        {
            switch (action)
            {
                case "ota":
                case "font_download":
                    // CR LF, then offset (4), length (4), CRC-32 (4), all little-endian, then the data.
                    if (b.Length < end + 12)
                    {
                        return 0;
                    }

                    uint offset = BitConverter.ToUInt32(b.Slice(end, 4));
                    int length = BitConverter.ToInt32(b.Slice(end + 4, 4));
                    uint crc = BitConverter.ToUInt32(b.Slice(end + 8, 4));
                    if (length < 0 || length > 64 * 1024 * 1024)
                    {
                        Log("do " + action + ": bad length " + length);
                        return end;
                    }

                    if (b.Length < end + 12 + length)
                    {
                        return 0;
                    }

                    byte[] data = b.Slice(end + 12, length).ToArray();
                    byte? status = printer.Packet(action == "font_download", offset, data, crc);
                    string what = "do " + action + " offset " + offset + " length " + length + " crc " + crc.ToString("X8") + (Printer.Crc32(data) == crc ? " ok" : " MISMATCH (CRC-32 " + Printer.Crc32(data).ToString("X8") + ")");
                    if (status == null)
                    {
                        Log(what + ", not in upgrade mode: not answered");
                    }
                    else
                    {
                        byte[] ack = new byte[8];
                        Array.Copy(V1, ack, 3);
                        BitConverter.GetBytes(offset).CopyTo(ack, 3);
                        ack[7] = status.Value;
                        if (printer.SplitAcks > 0)
                        {
                            stream.Write(ack, 0, 3);
                            Thread.Sleep(printer.SplitAcks);
                            ack = ack[3..];
                            what += ", ack split after 3 bytes";
                        }

                        Reply(what + ", status " + status, ack);
                    }

                    return end + 12 + length;
                case "enter_ota":
                    printer.OtaMode = true;
                    Log("do enter_ota: firmware upgrade mode");
                    return end;
                case "reset_printer":
                    printer.OtaMode = false;
                    Log("do reset_printer: restarted");
                    return end;
                case "update_firmware":
                    if (!printer.AnswersUpdateFirmware)
                    {
                        Log(line + " (not answered by this printer)");
                        return end;
                    }

                    blocks = new MemoryStream();
                    imageLength = long.TryParse(line.Substring(line.LastIndexOf(',') + 1), out long announced) ? announced : -1;
                    Reply(line, Encoding.ASCII.GetBytes("OK"));
                    return end;
            }

            Log(line);
            return end;
        }

        private int StepBlock(ReadOnlySpan<byte> b)
        {
            int end = Starts(b, End);
            if (end == 1)
            {
                byte[] image = blocks.ToArray();
                long length = printer.WholeBlocks || imageLength < 0 ? image.Length : Math.Min(imageLength, image.Length);
                printer.WriteImage(image[..(int)length]);
                Log("^END: update_firmware image of " + length + " bytes written");
                blocks = null;
                return End.Length;
            }

            if (end == 0 || b.Length < Block)
            {
                return 0;
            }

            blocks.Write(b.Slice(0, Block));
            Log("update_firmware block " + (blocks.Length / Block));
            return Block;
        }

        private void Reply(string what, byte[] reply)
        {
            stream.Write(reply, 0, reply.Length);
            Log(what + " -> " + Convert.ToHexString(reply) + Printable(reply));
        }

        private void Log(string line)
        {
            Program.Log(who + " " + line);
        }

        private static string Printable(byte[] reply)
        {
            byte[] text = reply.Reverse().SkipWhile(c => c == 0).Reverse().ToArray();
            return text.Length > 1 && text.All(c => c >= 0x20 && c < 0x7F) ? " \"" + Encoding.ASCII.GetString(text) + "\"" : string.Empty;
        }

        /// <summary>
        /// 1 when b starts with p, 0 when b is still too short to tell, -1 when it does not.
        /// </summary>
        private static int Starts(ReadOnlySpan<byte> b, byte[] p)
        {
            int n = Math.Min(b.Length, p.Length);
            if (!b.Slice(0, n).SequenceEqual(p.AsSpan(0, n)))
            {
                return -1;
            }

            return b.Length >= p.Length ? 1 : 0;
        }

        /// <summary>
        /// Index of the CR of the first CR LF at or after from, or -1.
        /// </summary>
        private static int LineEnd(ReadOnlySpan<byte> b, int from)
        {
            int at = b.Slice(from).IndexOf(new byte[] { 0x0D, 0x0A });
            return at < 0 ? -1 : from + at;
        }

        private static List<string> Quoted(string line)
        {
            string[] parts = line.Split('"');
            List<string> result = new List<string>();
            for (int i = 1; i < parts.Length - 1; i += 2)
            {
                result.Add(parts[i]);
            }

            return result;
        }
    }
}
