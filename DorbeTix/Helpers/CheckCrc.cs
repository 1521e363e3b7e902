namespace DorbeTix.Helpers
{
    public static class CheckCrc
    {
        /// <summary>
        /// CRC-32 (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final XOR 0xFFFFFFFF)
        /// of length bytes of data from start on, as the printer checks each firmware packet.
        /// </summary>
        public static uint GetCrc32_1(byte[] data, int start, uint length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
