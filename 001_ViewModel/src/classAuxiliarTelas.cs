using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace ViewModel
{
    /// <summary>
    /// Conversion, formatting and validation helpers shared by the windows and the data classes.
    /// Text typed by the user follows the Brazilian conventions: comma as decimal separator and dot
    /// as thousands separator ("1.234,56"), dates as dd/MM/yyyy. Text written to SQL, JSON or the
    /// fiscal XML uses a dot as decimal separator ("1234.56").
    /// </summary>
    public class classAuxiliarTelas
    {
        private static readonly CultureInfo ptBR = new CultureInfo("pt-BR");

        #region Numbers

        /// <summary>
        /// Reads a number written either the Brazilian way ("R$ 1.234,56", "18,5%") or with a dot as
        /// decimal separator ("1234.56", as the web service and decimal.ToString under an invariant
        /// culture write it). When a comma is present it is the decimal separator and dots are
        /// thousands separators; without a comma a single dot is the decimal separator. Currency
        /// symbols, spaces and other characters are ignored. Empty or unreadable text gives 0.
        /// </summary>
        public decimal ConverterParaDecimal(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return 0;

            StringBuilder sb = new StringBuilder();
            foreach (char ch in valor)
            {
                if (char.IsDigit(ch) || ch == ',' || ch == '.' || ch == '-') sb.Append(ch);
            }
            string s = sb.ToString();

            if (s.Contains(","))
                s = s.Replace(".", "").Replace(",", ".");
            else if (s.Count(ch => ch == '.') > 1)
                s = s.Replace(".", "");

            decimal resultado;
            if (decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out resultado))
                return resultado;
            return 0;
        }

        /// <summary>Same reading as ConverterParaDecimal.</summary>
        public decimal ConverteStringDecimal(string valor)
        {
            return ConverterParaDecimal(valor);
        }

        /// <summary>Same reading as ConverterParaDecimal, as a float.</summary>
        public float ConverterParaFloat(string valor)
        {
            return (float)ConverterParaDecimal(valor);
        }

        /// <summary>
        /// A whole number from text ("42", " 7 "); empty or non-integer text gives 0.
        /// </summary>
        public int StringToInt(string valor)
        {
            int resultado;
            if (int.TryParse(valor == null ? null : valor.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out resultado))
                return resultado;
            return 0;
        }

        /// <summary>
        /// The number in the form SQL expects: "1.234,56" gives "1234.56", empty text gives "0".
        /// </summary>
        public string ConverterParaNumeric(string valor)
        {
            return ConverterParaDecimal(valor).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Turns a comma decimal separator into a dot for SQL and JSON: "1.234,56" gives "1234.56",
        /// "12,5" gives "12.5", currency text "R$ 1.234,50" gives "1234.50". Text without a comma
        /// comes back as it is.
        /// </summary>
        public string ReplaceVirgula(string valor)
        {
            if (string.IsNullOrEmpty(valor) || !valor.Contains(",")) return valor;
            return valor.Replace("R$", "").Replace("\u00A0", "").Replace(" ", "").Replace(".", "").Replace(",", ".");
        }

        /// <summary>A decimal with a dot as decimal separator, e.g. 1234.5 gives "1234.5".</summary>
        public string ConverterDecimalString(decimal valor)
        {
            return valor.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Cuts (does not round) to the given number of decimals: 1.2399 with 2 gives 1.23.</summary>
        public decimal Truncar(decimal valor, int casas)
        {
            decimal fator = 1;
            for (int i = 0; i < casas; i++) fator *= 10;
            return Math.Truncate(valor * fator) / fator;
        }

        /// <summary>
        /// Truncar written with exactly that many decimals and a dot, as the fiscal XML needs:
        /// 10.567 with 2 gives "10.56", 18 with 4 gives "18.0000".
        /// </summary>
        public string TruncarDStr(decimal valor, int casas)
        {
            return Truncar(valor, casas).ToString("F" + casas.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>True for a whole number made of digits only (an optional leading minus), of any length.</summary>
        public bool IsInteiro(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return false;
            string s = valor.Trim();
            if (s.StartsWith("-")) s = s.Substring(1);
            return s.Length > 0 && s.All(char.IsDigit);
        }

        /// <summary>True for a number written the Brazilian way or with a dot ("1.234,56", "12.5", "-3").</summary>
        public bool IsNumeric(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return false;
            string s = valor.Trim();
            decimal resultado;
            return decimal.TryParse(s, NumberStyles.Number, ptBR, out resultado)
                || decimal.TryParse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out resultado);
        }

        /// <summary>True when the text holds at least one digit.</summary>
        public bool ContemNumeros(string texto)
        {
            return !string.IsNullOrEmpty(texto) && texto.Any(char.IsDigit);
        }

        #endregion

        #region Booleans

        /// <summary>
        /// True for "true", "t", "1", "s", "sim" (any case, as PostgreSQL and the web service write a
        /// boolean); anything else, empty included, is false.
        /// </summary>
        public bool ConvertToBoolean(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return false;
            switch (valor.Trim().ToLowerInvariant())
            {
                case "true":
                case "t":
                case "1":
                case "s":
                case "sim":
                    return true;
                default:
                    return false;
            }
        }

        #endregion

        #region Dates

        /// <summary>
        /// Reads a date written dd/MM/yyyy (with or without time, also with dots) or yyyy-MM-dd as the
        /// database and web service send it. Empty or unreadable text gives DateTime.MinValue.
        /// </summary>
        public DateTime ConverterParaData(string data)
        {
            if (string.IsNullOrWhiteSpace(data)) return DateTime.MinValue;
            string s = data.Trim();
            DateTime resultado;
            if (DateTime.TryParse(s.Replace('.', '/'), ptBR, DateTimeStyles.AllowWhiteSpaces, out resultado))
                return resultado;
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out resultado))
                return resultado;
            return DateTime.MinValue;
        }

        /// <summary>
        /// A date as yyyy-MM-dd, which PostgreSQL reads the same under any datestyle (the database runs
        /// 'ISO, DMY'): 25 Dec 2024 gives "2024-12-25". The name is kept for the code that calls it.
        /// </summary>
        public string FormatData_MMddyyyy(DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date as yyyy-MM-dd, which PostgreSQL reads the same under any datestyle: 25 Dec 1990 gives
        /// "1990-12-25". The name is kept for the code that calls it.
        /// </summary>
        public string FormatTO_MMddyyyy(DateTime data)
        {
            return data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date and time as a quoted SQL literal in ISO form, which PostgreSQL reads the same under
        /// any datestyle: "'2024-12-25 14:30:00'".
        /// </summary>
        public string FormatToDataSQL(DateTime data)
        {
            return "'" + data.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// A date as sent by the web service ("2024-12-25" or "2024-12-25 10:00:00") shown as
        /// dd/MM/yyyy; text that is not a date comes back as it is.
        /// </summary>
        public string FormatDataToString(string data)
        {
            DateTime d = ConverterParaData(data);
            if (d == DateTime.MinValue) return data;
            return d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The instalment days of a payment term description, joined by "/":
        /// "30/60/90 DIAS" gives "30/60/90", "30, 60 E 90" gives "30/60/90", "A VISTA" gives "0".
        /// </summary>
        public string FormataPrazoPagamento(string prazo)
        {
            if (string.IsNullOrEmpty(prazo)) return "0";
            string[] dias = Regex.Matches(prazo, @"\d+").Cast<Match>().Select(m => m.Value).ToArray();
            if (dias.Length == 0) return "0";
            return string.Join("/", dias);
        }

        #endregion

        #region Text

        /// <summary>
        /// Removes the mask characters of CNPJ, CPF, CEP, phone and date (. - / ( ) ,):
        /// "12.345.678/0001-90" gives "12345678000190". Spaces inside are kept; null gives "".
        /// </summary>
        public string SemFormatacao(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return "";
            StringBuilder sb = new StringBuilder();
            foreach (char ch in valor)
            {
                if (".-/(),".IndexOf(ch) < 0) sb.Append(ch);
            }
            return sb.ToString().Trim();
        }

        /// <summary>Removes punctuation (dots, dashes, slashes and the like): "789.1234-5" gives "78912345".</summary>
        public string RemovePontos(string valor)
        {
            if (string.IsNullOrEmpty(valor)) return valor;
            return new string(valor.Where(ch => !char.IsPunctuation(ch)).ToArray());
        }

        /// <summary>
        /// Plain ASCII text for printers, the PIX code and bank files: accented letters lose their
        /// accent ("Ação" gives "Acao") and any other character outside printable ASCII is replaced by
        /// substituto.
        /// </summary>
        public string SubstituiCaracterEspecial(string texto, string substituto)
        {
            if (string.IsNullOrEmpty(texto)) return texto;
            string decomposto = texto.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            foreach (char ch in decomposto)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
                if (ch >= ' ' && ch <= '~') sb.Append(ch);
                else sb.Append(substituto);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// Text for the fiscal XML: accents removed, characters outside printable ASCII dropped, runs
        /// of spaces reduced to one and the ends trimmed ("  Pão  de   Açúcar " gives "Pao de Acucar").
        /// </summary>
        public string RemoveCaracterEspecial(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return texto;
            return Regex.Replace(SubstituiCaracterEspecial(texto, ""), @"\s+", " ").Trim();
        }

        /// <summary>
        /// Text for a JSON string value, with backslashes, double quotes and line breaks and tabs
        /// escaped: a"b gives a\"b. A null gives "".
        /// </summary>
        public string EscapaJson(string texto)
        {
            return (texto ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// A search condition in which every word of busca must appear in coluna, in any order and
        /// case: ("p.descricao", "parafuso inox") gives
        /// "(p.descricao ILIKE '%parafuso%' AND p.descricao ILIKE '%inox%')". Quotes are doubled.
        /// </summary>
        public string LikeAprimorado(string coluna, string busca)
        {
            string[] palavras = (busca ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (palavras.Length == 0) palavras = new[] { "" };
            return "(" + string.Join(" AND ", palavras.Select(p => coluna + " ILIKE '%" + p.Replace("'", "''") + "%'")) + ")";
        }

        #endregion

        #region Documents (CNPJ, CPF, CEP, EAN)

        private static string SoDigitos(string valor)
        {
            return new string((valor ?? "").Where(char.IsDigit).ToArray());
        }

        /// <summary>"12345678000190" gives "12.345.678/0001-90"; text without 14 digits comes back as it is.</summary>
        public string FormatCNPJ(string cnpj)
        {
            string d = SoDigitos(cnpj);
            if (d.Length != 14) return cnpj;
            return d.Substring(0, 2) + "." + d.Substring(2, 3) + "." + d.Substring(5, 3) + "/" + d.Substring(8, 4) + "-" + d.Substring(12, 2);
        }

        /// <summary>"12345678909" gives "123.456.789-09"; text without 11 digits comes back as it is.</summary>
        public string FormatCPF(string cpf)
        {
            string d = SoDigitos(cpf);
            if (d.Length != 11) return cpf;
            return d.Substring(0, 3) + "." + d.Substring(3, 3) + "." + d.Substring(6, 3) + "-" + d.Substring(9, 2);
        }

        /// <summary>"01310100" gives "01310-100"; text without 8 digits comes back as it is.</summary>
        public string FormataCep(string cep)
        {
            string d = SoDigitos(cep);
            if (d.Length != 8) return cep;
            return d.Substring(0, 5) + "-" + d.Substring(5, 3);
        }

        /// <summary>Check digits of a CPF or CNPJ typed with or without its mask.</summary>
        public bool ValidaCPF_CNPJ(string valor)
        {
            return ValidaCPF_CNPJSemFormatacao(SoDigitos(valor));
        }

        /// <summary>
        /// Check digits of a CPF (11 digits) or CNPJ (14 digits) given as digits only; any other
        /// character, another length, or all digits equal, is invalid.
        /// </summary>
        public bool ValidaCPF_CNPJSemFormatacao(string valor)
        {
            if (string.IsNullOrEmpty(valor) || !valor.All(char.IsDigit)) return false;
            if (valor.Distinct().Count() == 1) return false;
            if (valor.Length == 11)
                return valor.EndsWith(DigitosCPF(valor.Substring(0, 9)));
            if (valor.Length == 14)
                return valor.EndsWith(DigitosCNPJ(valor.Substring(0, 12)));
            return false;
        }

        private static string DigitosCPF(string base9)
        {
            string numero = base9;
            for (int n = 0; n < 2; n++)
            {
                int soma = 0;
                for (int i = 0; i < numero.Length; i++)
                    soma += (numero[i] - '0') * (numero.Length + 1 - i);
                int resto = soma % 11;
                numero += (resto < 2 ? 0 : 11 - resto).ToString(CultureInfo.InvariantCulture);
            }
            return numero.Substring(9);
        }

        private static string DigitosCNPJ(string base12)
        {
            int[] peso1 = { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] peso2 = { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            string numero = base12;
            foreach (int[] pesos in new[] { peso1, peso2 })
            {
                int soma = 0;
                for (int i = 0; i < pesos.Length; i++)
                    soma += (numero[i] - '0') * pesos[i];
                int resto = soma % 11;
                numero += (resto < 2 ? 0 : 11 - resto).ToString(CultureInfo.InvariantCulture);
            }
            return numero.Substring(12);
        }

        /// <summary>A random CPF with valid check digits, masked: "123.456.789-09".</summary>
        public string GerarCpf()
        {
            Random rnd = new Random();
            string base9;
            do
            {
                base9 = "";
                for (int i = 0; i < 9; i++) base9 += rnd.Next(0, 10).ToString(CultureInfo.InvariantCulture);
            } while (base9.Distinct().Count() == 1);
            return FormatCPF(base9 + DigitosCPF(base9));
        }

        /// <summary>
        /// True for a GTIN/EAN (8, 12, 13 or 14 digits) whose last digit is the check digit: from the
        /// right, the digits before it are weighted 3, 1, 3, 1...; "7891000315507" is valid.
        /// </summary>
        public bool IsValidEAN(string codigo)
        {
            if (string.IsNullOrEmpty(codigo) || !codigo.All(char.IsDigit)) return false;
            if (codigo.Length != 8 && codigo.Length != 12 && codigo.Length != 13 && codigo.Length != 14) return false;
            int soma = 0;
            for (int i = codigo.Length - 2, peso = 3; i >= 0; i--, peso = 4 - peso)
                soma += (codigo[i] - '0') * peso;
            int digito = (10 - soma % 10) % 10;
            return digito == codigo[codigo.Length - 1] - '0';
        }

        /// <summary>
        /// The 8-digit random numeric code (cNF) of a fiscal document, each digit drawn uniformly
        /// from a cryptographic generator.
        /// </summary>
        public string cNF()
        {
            StringBuilder codigo = new StringBuilder();
            using (var oRand = RandomNumberGenerator.Create())
            {
                byte[] sorteio = new byte[1];
                for (int i = 0; i < 8; i++)
                {
                    do
                    {
                        oRand.GetBytes(sorteio);
                    } while (sorteio[0] >= 250);
                    codigo.Append((char)('0' + sorteio[0] % 10));
                }
            }
            return codigo.ToString();
        }

        #endregion

        #region Environment

        /// <summary>True when this computer has a Wi-Fi interface that is connected.</summary>
        public bool RedeWifi()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && n.OperationalStatus == OperationalStatus.Up);
        }

        #endregion

        #region PostgreSQL errors

        /// <summary>
        /// Failures of the connection itself (server off or unreachable, refused login, database
        /// missing, too many connections, connection dropped), found in the exception text. The
        /// errors of a statement (keys, constraints, dates, syntax) are not among them: the callers
        /// handle those themselves.
        /// </summary>
        private static readonly string[][] errosConexao =
        {
            new[] { "password authentication failed", "O usuário ou a senha do banco de dados não foram aceitos pelo servidor. Verifique a configuração da conexão." },
            new[] { "28P01", "O usuário ou a senha do banco de dados não foram aceitos pelo servidor. Verifique a configuração da conexão." },
            new[] { "3D000", "O banco de dados configurado não existe no servidor. Verifique a configuração da conexão." },
            new[] { "too many clients", "O servidor do banco de dados atingiu o número máximo de conexões. Tente novamente em alguns instantes." },
            new[] { "53300", "O servidor do banco de dados atingiu o número máximo de conexões. Tente novamente em alguns instantes." },
            new[] { "Failed to connect", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "Connection refused", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "actively refused", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "No such host is known", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "Name or service not known", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "Timeout during connecting", "O servidor do banco de dados não respondeu a tempo. Verifique a rede e tente novamente." },
            new[] { "Exception while connecting", "Não foi possível conectar ao servidor do banco de dados. Verifique se o servidor está ligado e se este computador está na rede." },
            new[] { "terminating connection", "A conexão com o banco de dados foi encerrada pelo servidor. Tente novamente." },
            new[] { "Exception while reading from stream", "A conexão com o banco de dados foi interrompida. Verifique a rede e tente novamente." },
            new[] { "Exception while writing to stream", "A conexão com o banco de dados foi interrompida. Verifique a rede e tente novamente." },
        };

        /// <summary>
        /// Looks in the text of a database (Npgsql) exception for a connection failure. When it finds
        /// one it tells the user what happened, in a message box, and returns true: the caller then
        /// neither e-mails nor shows the raw error. Any other error, and any exception that does not
        /// come from Npgsql (an HTTP failure, say), returns false and is left to the caller.
        /// </summary>
        public bool MessagemErrosPostgres(string erro)
        {
            if (string.IsNullOrEmpty(erro) || erro.IndexOf("Npgsql", StringComparison.Ordinal) < 0) return false;
            foreach (string[] e in errosConexao)
            {
                if (erro.IndexOf(e[0], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    MostraMensagem(e[1]);
                    return true;
                }
            }
            return false;
        }

        private static void MostraMensagem(string mensagem)
        {
            MessageBox.Show(mensagem, "SSL - Banco de Dados", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion

        #region Machine

        /// <summary>
        /// The IPv4 address of this machine on the local network (the one PortScannerIP reports).
        /// </summary>
        public string GetLocalIPAddress()
        {
            return PortScannerIP.GetLocalIPAddress();
        }

        /// <summary>
        /// Days from today until the digital certificate expires; 0 or less once it has, or when it
        /// can't be found. info_certificado is the certificate's subject, as CertificadoDigital
        /// stores it: the certificate is looked up by that subject in the user's certificate store,
        /// else read from apps.CaminhoCertificado with apps.SenhaCertificado.
        /// </summary>
        public int ValidadeCertificado(string info_certificado)
        {
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            try
            {
                var store = new System.Security.Cryptography.X509Certificates.X509Store(
                    System.Security.Cryptography.X509Certificates.StoreName.My,
                    System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                foreach (var c in store.Certificates)
                {
                    if (c.Subject.Equals(info_certificado) && (cert == null || c.NotAfter > cert.NotAfter))
                        cert = c;
                }
                store.Close();
            }
            catch (Exception)
            {
            }

            try
            {
                if (cert == null && !string.IsNullOrEmpty(SharedVariables.apps.CaminhoCertificado))
                    cert = new System.Security.Cryptography.X509Certificates.X509Certificate2(SharedVariables.apps.CaminhoCertificado, SharedVariables.apps.SenhaCertificado);
            }
            catch (Exception)
            {
            }

            if (cert == null) return 0;
            return (cert.NotAfter.Date - DateTime.Now.Date).Days;
        }

        #endregion
    }
}
