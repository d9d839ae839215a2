namespace PSTConverterWizard.Strings
{
    /// <summary>
    /// The CRC-32 of the ZIP headers (reflected polynomial 0xEDB88320).
    /// </summary>
    public static class Crc32
    {
        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
