/*
 * Loads Clifor records from the web service and sends edits back. ListaClifor posts search
 * parameters, wraps the reply array as {"rows": ...} and deserializes it into RootClifor. It then
 * converts each row's strings to typed values for classListClifor. CRUD posts a JSON string built
 * by the caller to a separate insert/update script and reports the outcome as a bool. Problems are
 * shown to the user in a MessageBox: the exception message in ListaClifor and the server reply in
 * CRUD.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using EvreVik.ViewModel;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    public class webCliforList
    {
        private App app = Application.Current as App;
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        #region Lista Cliente/Fornecedor 
        /// <summary>
        /// Tag, TipoBusca and Parametro are passed to the service as they are. Any exception is
        /// shown to the user in a message, and the rows collected before it are returned.
        /// </summary>
        public async Task<ObservableCollection<classListClifor>> ListaClifor(string Tag, string TipoBusca, string Parametro)
        {
            ObservableCollection<classListClifor> ListClifor = new ObservableCollection<classListClifor>();

            IFormatProvider culture = new System.Globalization.CultureInfo("pt-BR", true);

            RootClifor root;

            // The try sits inside the using, so the catch and its message box run before the
            // client is disposed.
            using (var client = new HttpClient())
            {
                try
                {
                    var values = new Dictionary<string, string>
                    {
                       { "Operacao", "sClifor" },
                       { "Tag", Tag },
                       { "TipoBusca", TipoBusca },
                       { "Parametro", Parametro },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                    var content = new FormUrlEncodedContent(values);
                    var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Clifor/Clifor.php", content);
                    var StringJson = await response.Content.ReadAsStringAsync();
                    // Unlike the other lists, the reply is also trimmed before being placed under
                    // "rows".
                    StringJson = @"{""rows"":" + StringJson.Replace("\t", "").Replace(Environment.NewLine, "").Trim() + "}";
                    root = Newtonsoft.Json.JsonConvert.DeserializeObject<RootClifor>(StringJson);
                    string razaosocial_nf_redu = "";
                    foreach (RowClifor c in root.rows)
                    {
                        razaosocial_nf_redu = c.razaosocial;
                        // Names longer than 38 characters are cut. For example, a 40-character
                        // name becomes its first 34 characters plus "...", 37 characters in total,
                        // while names of 38 characters or fewer are kept whole. A null razaosocial
                        // throws here and ends the loop.
                        if (c.razaosocial.Length > 38)
                        {
                            razaosocial_nf_redu = c.razaosocial.Substring(0, 34) + "...";
                        }
                        string timeString = c.datacadastro + " 00:00:00";
                        DateTime datacadastro = Aux.ConverterParaData(c.datacadastro);
                        string data_nascto = "";
                        // data_nascto stays "" when the field is null or empty. Otherwise it is
                        // parsed with Aux.ConverterParaData and formatted with ToShortDateString,
                        // which uses the current culture.
                        if (!string.IsNullOrEmpty(c.data_nascto))
                            data_nascto = Aux.ConverterParaData(c.data_nascto).ToShortDateString();

                        // Each cad_* flag, usar_ccorrente and nfse_incentivocultural is false only
                        // for "F" or "f" and true for any other text; a null in any of them
                        // throws. Numbers go through Aux.StringToInt or Aux.ConverterParaDecimal,
                        // and desc_ramoatividade falls back to "" when null or empty. Arguments
                        // are positional, so their order must follow the classListClifor
                        // constructor exactly.
                        ListClifor.Add(new classListClifor(Convert.ToInt32(c.id_clifor), c.cnpj_cpf,
                           c.tipojuridico, c.inscricao_ci, c.razaosocial, razaosocial_nf_redu, c.nomefantasia,
                           c.logradouro, c.numero, c.complemento, c.bairro, c.cep, c.uf,
                           Aux.StringToInt(c.codcidade), c.cidade, datacadastro, Aux.StringToInt(c.ramoatividade), string.IsNullOrEmpty(c.desc_ramoatividade) ? "" : c.desc_ramoatividade,
                           Aux.ConverterParaDecimal(c.mediavendas), c.estadocivil, Aux.ConverterParaDecimal(c.limitedecredito),
                           Aux.StringToInt(c.transportadorpadrao), Aux.StringToInt(c.default_pagtofrete), c.cad_cliente.ToUpper().Equals("F") ? false : true,
                           c.cad_fornecedor.ToUpper().Equals("F") ? false : true, c.cad_transportador.ToUpper().Equals("F") ? false : true, c.cad_representante.ToUpper().Equals("F") ? false : true, c.cad_funcionario.ToUpper().Equals("F") ? false : true,
                           data_nascto, Aux.StringToInt(c.id_prazopagamento), Aux.ConverterParaDecimal(c.tabela_desconto), c.sitcadastro, Aux.StringToInt(c.prazoentrega), c.usar_ccorrente.ToUpper().Equals("F") ? false : true, c.abc,
                           Aux.StringToInt(c.carteira), 
                           c.placa_transp, c.placauf_transp, c.transp_rntc,
                           c.tit_ultimopgto, c.desconto_modo, c.inscricao_municipal, c.identidade, c.filiacao_mae, c.filiacao_pai,
                           c.nat_operacao, Aux.StringToInt(c.nfe_crtribut), c.criado_modificado, Aux.StringToInt(c.nfse_regimeespecial), c.nfse_incentivocultural.ToUpper().Equals("F") ? false : true,
                           Aux.StringToInt(c.cont_contab), c.www, Aux.StringToInt(c.cfop), Aux.StringToInt(c.uf_ibge), Aux.StringToInt(c.ind_pres), Aux.StringToInt(c.crt), Aux.StringToInt(c.ind_ie_dest), c.ind_escala,
                           Aux.StringToInt(c.indfinal), Aux.StringToInt(c.id_representante), Aux.StringToInt(c.repre_dia_vcto), Aux.StringToInt(c.repre_dia_fechamento), c.crc_contador, Aux.ConverterParaDecimal(c.valor_cashback), Aux.ConvertToBoolean(c.lgpd_aceite), c.lgpd_protocolo));
                    }
                }
                catch (Exception ex)
                {
                    // The message shows only ex.Message. Rows converted before the error are still
                    // returned below.
                    MessageBox.Show("Houve um erro ao carregar a lista de cadastros. \r\n\r\n\r\n" + ex.Message, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            return ListClifor;
        }
        #endregion

        #region CRUD

        #region Crud Clifor
        /// <summary>
        /// Posts TipoCrud and the caller's serialized StringJson as form fields, with no Operacao
        /// field. Request exceptions are not caught here and reach the caller.
        /// </summary>
        public async Task<bool> CRUD(string TipoCrud, string StringJson)
        {
            using (var client = new HttpClient())
            {
                var values = new Dictionary<string, string>
                    {
                       { "TipoCrud", TipoCrud },
                       { "StringJson", StringJson },
                       { "myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ) }
                    };

                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService.ToString() + "Clifor/CliforInsertUpdate.php", content);
                var responseString = await response.Content.ReadAsStringAsync();
                // Returns true only when the reply contains "Sucesso!". Otherwise the whole reply
                // text is shown to the user, and the method returns false.
                if (responseString.Contains("Sucesso!"))
                {
                    return true;                    
                }
                else
                {
                    MessageBox.Show("Houve um erro ao salvar esse cadastro. \r\n\r\n\r\n" + responseString, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
        }
        #endregion

        #endregion
    }
}
