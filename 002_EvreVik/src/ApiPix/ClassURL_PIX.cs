/*
 * Builds a Pix copy-and-paste payload string from key data, an amount and a note. Each field is
 * written as a two-digit ID, a length and a value, and a CRC16 checksum is appended at the end.
 * The note is first normalised: lowercased, title-cased, stripped of spaces, passed through the
 * special-character replacement and cut to 25 characters. The key is formatted according to its
 * type. The method is async but contains no awaits.
 */
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.Selects;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.ApiPix
{
    public class ClassURL_PIX
    {
        SelectDadosPix sPix = new SelectDadosPix();
        classAuxiliarTelas Aux = new classAuxiliarTelas(); App app = Application.Current as App;

        public async Task<string> URLPIX(ClassDadosPIX c, string Valor, string Obs)
        {
            Crc16CcittKermit Crc16 = new Crc16CcittKermit();

            StringBuilder dadosQR1 = new StringBuilder();

            string obsFormatada = Obs.ToLower();
            TextInfo textInfo = new CultureInfo("pt-BR", false).TextInfo;

            // Example: "pedido numero 12" becomes "Pedido Numero 12", then "PedidoNumero12".
            obsFormatada = textInfo.ToTitleCase(obsFormatada).Replace(" ", "");
            obsFormatada = Aux.SubstituiCaracterEspecial(obsFormatada, "-").Trim();

            // Caps the reference label at 25 characters; for example, a 30-character note keeps
            // only its first 25.
            Obs = obsFormatada.Length > 25 ? obsFormatada.Substring(0, 25) : obsFormatada;

            //INÍCIO QR CODE PAGAMENTO ///////////////////////////////////////////////////////////////////

            dadosQR1.Append("0002");

            //Payload Indicator
            dadosQR1.Append("01");

            //Merchant Account
            dadosQR1.Append("26");

            // Stays empty when tipo_chave is none of CPF, CNPJ, Telefone or Outros.
            string Chave = "";

            if (c.tipo_chave.Equals("CPF") || c.tipo_chave.Equals("CNPJ"))
            {
                Chave = Aux.SemFormatacao(c.chave);
            }
            else if (c.tipo_chave.Equals("Telefone"))
            {
                // Phone keys get the +55 prefix after formatting and spaces are removed.
                Chave = "+55" + Aux.SemFormatacao(c.chave).Replace(" ", "");
            }

            if (c.tipo_chave.Equals("Outros"))
                Chave = c.chave;

            // Merchant account template: sub-field 00 holds the 14-character "BR.GOV.BCB.PIX" and
            // sub-field 01 holds the key. An 11-character CPF gives 18 + 4 + 11 = 33 characters.
            string BRGOV = String.Format("0014BR.GOV.BCB.PIX01{0}{1}", Chave.Length, Chave);
            // The length is appended as a plain integer, so the 33 above produces "2633" followed
            // by the template.
            dadosQR1.Append(BRGOV.Length);
            dadosQR1.Append(BRGOV);

            // Field 52 (merchant category) is "0000", then field 53 (currency) has length 03.
            dadosQR1.Append("5204");
            dadosQR1.Append("0000");
            dadosQR1.Append("5303");

            //Código Moeda (986 = real), sempre no campo 54 é o valor da transação
            dadosQR1.Append("986");
            dadosQR1.Append("54");

            // Valor is inserted exactly as given, so the caller controls its format. For example,
            // "10.50" yields "540510.50".
            dadosQR1.Append(Valor.Length.ToString("00"));
            dadosQR1.Append(Valor);

            //Country Code ISO 3166-1 alfa 2
            dadosQR1.Append("5802");
            dadosQR1.Append("BR");

            //Merchant Name
            dadosQR1.Append("59");
            // The beneficiary name and the city below are length-prefixed with two digits.
            dadosQR1.Append(c.benficiario.Length.ToString("00"));
            dadosQR1.Append(c.benficiario);

            //Merchant City
            dadosQR1.Append("60");
            dadosQR1.Append(c.cidade.Length.ToString("00"));
            dadosQR1.Append(c.cidade);

            //Additional Data field template
            dadosQR1.Append("62");
            // The field 62 length covers the nested sub-field 05: its 2-character ID, 2-character
            // length and the note. A 14-character note gives 18.
            dadosQR1.Append((Obs.Length + 4).ToString("00"));

            //62.05 - Reference Label - identificador do lançamento mais o texto de complemento 
            dadosQR1.Append("05");
            dadosQR1.Append(Obs.Length.ToString("00"));
            dadosQR1.Append(Obs);

            //CRC16
            dadosQR1.Append("6304");

            // The checksum is computed over everything appended so far, including the "6304" ID
            // and length of the CRC field itself.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(dadosQR1.ToString().Trim());
            ushort crc = Crc16.ComputeChecksum(bytes);
            // Written as four uppercase hex digits; for example, 0x1D3 becomes "01D3".
            dadosQR1.Append(crc.ToString("x4").ToUpper());

            return dadosQR1.ToString();
        }

    }
}
