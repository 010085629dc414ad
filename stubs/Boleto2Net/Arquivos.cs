// Stand-in for the Boleto2Net bank-slip library (namespace Boleto2Net): slip printing and the CNAB remittance
// and return files, written from 002_EvreVik's callers. A stand-in: CNAB and PDF generation are not rebuilt,
// so no remittance is written to the stream, a slip's PDF has no bytes and a return file yields no slips.
using System.IO;

namespace Boleto2Net
{
    public class BoletoBancario
    {
        public Boleto Boleto { get; set; }
        public bool MostrarEnderecoCedente { get; set; }

        /// <summary>Would draw the slip as a PDF; the stand-in draws nothing and returns no bytes.</summary>
        public byte[] MontaBytesPDF()
        {
            return new byte[0];
        }
    }

    public class ArquivoRemessa
    {
        private readonly Banco banco;
        private readonly TipoArquivo tipoArquivo;
        private readonly int numeroArquivoRemessa;

        public ArquivoRemessa(Banco banco, TipoArquivo tipoArquivo, int numeroArquivoRemessa)
        {
            this.banco = banco;
            this.tipoArquivo = tipoArquivo;
            this.numeroArquivoRemessa = numeroArquivoRemessa;
            NomeArquivo = numeroArquivoRemessa.ToString("00000000") + ".REM";
        }

        /// <summary>The remittance file's name: its number, with the extension ".REM".</summary>
        public string NomeArquivo { get; private set; }

        /// <summary>Would write the CNAB remittance of the slips to the stream; the stand-in writes nothing.</summary>
        public void GerarArquivoRemessa(Boletos boletos, Stream arquivo)
        {
        }
    }

    public class ArquivoRetorno
    {
        private readonly Banco banco;
        private readonly TipoArquivo tipoArquivo;
        private readonly bool lerAgora;

        /// <param name="lerAgora">kept as given (the callers pass false)</param>
        public ArquivoRetorno(Banco banco, TipoArquivo tipoArquivo, bool lerAgora)
        {
            this.banco = banco;
            this.tipoArquivo = tipoArquivo;
            this.lerAgora = lerAgora;
        }

        /// <summary>Would read the bank's CNAB return file; the stand-in reads none and yields no slips.</summary>
        public Boletos LerArquivoRetorno(Stream arquivo)
        {
            return new Boletos { Banco = banco };
        }
    }
}
