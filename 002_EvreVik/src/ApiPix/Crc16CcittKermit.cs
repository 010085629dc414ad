namespace EvreVik.ApiPix
{
    /// <summary>
    /// The 16-bit checksum that closes a PIX BR Code (field 63, ClassURL_PIX.URLPIX). The BR Code
    /// follows the EMV QR code rules, whose CRC is polynomial 0x1021 with initial value 0xFFFF, no
    /// reflection and no final XOR ("123456789" gives 0x29B1); the class keeps the name its caller
    /// uses.
    /// </summary>
    public class Crc16CcittKermit
    {
        private const ushort Polinomio = 0x1021;

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = (ushort)((crc << 1) ^ Polinomio);
                    else
                        crc = (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
