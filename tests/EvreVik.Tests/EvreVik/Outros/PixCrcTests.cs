using System.Text;
using EvreVik.ApiPix;
using Xunit;

namespace EvreVik.Tests.Outros
{
    /// <summary>
    /// The checksum ClassURL_PIX.URLPIX appends to a PIX BR Code after "6304": CRC-16/CCITT-FALSE
    /// over everything before it, written as four uppercase hex digits.
    /// </summary>
    public class PixCrcTests
    {
        [Fact]
        public void ChecksumIsCrc16CcittFalseAndClosesABrCode()
        {
            var crc = new Crc16CcittKermit();

            // The catalogue check value of CRC-16/CCITT-FALSE.
            Assert.Equal(0x29B1, crc.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));

            // The static BR Code example of the PIX specification, which ends in 6304 1D3D.
            const string corpo = "00020126580014br.gov.bcb.pix0136123e4567-e12b-12d1-a456-426655440000"
                + "5204000053039865802BR5913Fulano de Tal6008BRASILIA62070503***6304";
            Assert.Equal("1D3D", crc.ComputeChecksum(Encoding.UTF8.GetBytes(corpo)).ToString("x4").ToUpper());
        }
    }
}
