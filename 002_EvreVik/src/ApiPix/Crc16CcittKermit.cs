namespace EvreVik.ApiPix
{
    /// <summary>
    /// The checksum that closes a PIX BR Code (field 63): CRC-16 with the CCITT polynomial 0x1021,
    /// start value 0xFFFF, bits taken most significant first, no final XOR, as the BR Code
    /// specification asks. "123456789" gives 0x29B1.
    /// </summary>
    public class Crc16CcittKermit
    {
        const ushort Polinomio = 0x1021;
        readonly ushort[] tabela = new ushort[256];

        public Crc16CcittKermit()
        {
            for (int i = 0; i < 256; i++)
            {
                ushort valor = (ushort)(i << 8);
                for (int j = 0; j < 8; j++)
                    valor = (valor & 0x8000) != 0 ? (ushort)((valor << 1) ^ Polinomio) : (ushort)(valor << 1);
                tabela[i] = valor;
            }
        }

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
                crc = (ushort)((crc << 8) ^ tabela[((crc >> 8) ^ b) & 0xFF]);
            return crc;
        }
    }
}
