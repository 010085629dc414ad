using EvreVik.Email;
using EvreVik.ViewModel;
using Newtonsoft.Json;
using SharedVariables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.classWebServiceRestFull
{
    /// <summary>
    /// The web version's side of SelectAuxNFe, SelectNfeCab, SelectProduto and the NF-e inserts:
    /// each call posts a form to AuxNFe/AuxSelectNFe.php, "Operacao" picks the action and myCNPJ,
    /// with formatting stripped, identifies the company.
    /// </summary>
    public class classWebAuxSelectNFe
    {
        EnviaEmailSSL email = new EnviaEmailSSL();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        private async Task<string> Post(Dictionary<string, string> values)
        {
            values.Add("myCNPJ", Aux.SemFormatacao(SharedVariables.apps.myCNPJ));
            using (HttpClient client = new HttpClient())
            {
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(SharedVariables.apps.UrlWebService + "AuxNFe/AuxSelectNFe.php", content);
                return (await response.Content.ReadAsStringAsync()).Replace("\t", "").Replace(Environment.NewLine, "");
            }
        }

        /// <summary>
        /// Saves one NF-e product line sent as JSON. Returns the id the server gives the line; an
        /// empty body or any failure gives 0.
        /// </summary>
        public async Task<int> InsertProdClienteNFe(string StringJson)
        {
            try
            {
                string resp = await Post(new Dictionary<string, string> { { "Operacao", "iProdNFe" }, { "StringJson", StringJson } });
                if (string.IsNullOrEmpty(resp)) resp = "0";
                return Convert.ToInt32(resp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Saves the invoice header (Operacao "iCabNFe" inserts, any other code the caller gives
        /// updates). Returns the header id the server answers; an empty body or any failure gives 0.
        /// </summary>
        public async Task<int> InsertOrUpdateCabNFe(string Operacao, string StringJson)
        {
            try
            {
                string resp = await Post(new Dictionary<string, string> { { "Operacao", Operacao }, { "StringJson", StringJson } });
                if (string.IsNullOrEmpty(resp)) resp = "0";
                return Convert.ToInt32(resp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Sends the recomputed totals of one invoice. True only when the body contains "Sucesso!";
        /// otherwise the body goes to EnviaErro.
        /// </summary>
        public async Task<bool> UpdateTotaisNFe(string StringJson)
        {
            try
            {
                string resp = await Post(new Dictionary<string, string> { { "Operacao", "uTotaisNFe" }, { "StringJson", StringJson } });
                if (resp.Contains("Sucesso!"))
                    return true;
                email.EnviaErro("classWebAuxSelectNFe - UpdateTotaisNFe()", resp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Highest id in nfe_cabecalho. An empty body or any failure gives 0.
        /// </summary>
        public async Task<int> SelectMaxID()
        {
            try
            {
                string resp = await Post(new Dictionary<string, string> { { "Operacao", "sMaxId" } });
                if (string.IsNullOrEmpty(resp)) resp = "0";
                return Convert.ToInt32(resp);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Authorized outgoing invoices, with the same arguments and the same row mapping as the
        /// database branch of SelectNfeCab.ListaNFeSaidaAutorizada. Rows read before a failure stay.
        /// </summary>
        public async Task<ObservableCollection<classNFeCabSaida>> ListaNFeSaidaAutorizada(string ValorPesquisa, string id_destinatario, string DataINI, string DataFim)
        {
            ObservableCollection<classNFeCabSaida> List = new ObservableCollection<classNFeCabSaida>();
            try
            {
                string resp = await Post(new Dictionary<string, string> {
                    { "Operacao", "sNFeSaidaAutorizada" },
                    { "ValorPesquisa", ValorPesquisa },
                    { "id_destinatario", id_destinatario },
                    { "DataINI", DataINI },
                    { "DataFim", DataFim } });

                RootNFeCabSaida root = JsonConvert.DeserializeObject<RootNFeCabSaida>("{\"rows\":" + resp + "}");
                foreach (var c in root.rows)
                {
                    uint num = Aux.StringToInt(c.modelo) == 55 ? (uint)Aux.StringToInt(c.num_nfe) : (uint)Aux.StringToInt(c.num_nfce);
                    DateTime DataSaida = string.IsNullOrEmpty(c.data_saida) ? DateTime.MinValue : Aux.ConverterParaData(c.data_saida);
                    List.Add(new classNFeCabSaida(Aux.StringToInt(c.id),
                                                  Aux.StringToInt(c.id_destinatario),
                                                  c.dest_razao_social,
                                                  num,
                                                  Aux.StringToInt(c.serie),
                                                  c.chave_nfe,
                                                  Aux.ConverterParaData(c.data_emissao),
                                                  Aux.ConverterParaDecimal(c.tot_vbc),
                                                  Aux.ConverterParaDecimal(c.tot_vicms),
                                                  Aux.ConverterParaDecimal(c.tot_vicms_deson),
                                                  Aux.ConverterParaDecimal(c.tot_vbcst),
                                                  Aux.ConverterParaDecimal(c.tot_vst),
                                                  Aux.ConverterParaDecimal(c.tot_vprod),
                                                  Aux.ConverterParaDecimal(c.tot_vfrete),
                                                  Aux.ConverterParaDecimal(c.tot_vseg),
                                                  Aux.ConverterParaDecimal(c.tot_vdesc),
                                                  Aux.ConverterParaDecimal(c.tot_vii),
                                                  Aux.ConverterParaDecimal(c.tot_vipi),
                                                  Aux.ConverterParaDecimal(c.tot_vipidevol),
                                                  Aux.ConverterParaDecimal(c.tot_vpis),
                                                  Aux.ConverterParaDecimal(c.tot_vcofins),
                                                  Aux.ConverterParaDecimal(c.tot_voutros),
                                                  Aux.ConverterParaDecimal(c.tot_vnf),
                                                  Aux.ConverterParaDecimal(c.tot_vtot_trib),
                                                  Aux.ConverterParaDecimal(c.tot_vfcp),
                                                  Aux.ConverterParaDecimal(c.tot_vfcpst),
                                                  Aux.ConverterParaDecimal(c.tot_vfcpstret),
                                                  "C".Equals(c.status),
                                                  DataSaida));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return List;
        }

        /// <summary>
        /// The link of one product to one client, rows shaped as classWebProdCliente's.
        /// </summary>
        public async Task<ObservableCollection<classProdCliente>> ListaProdClienteNFe(string id_prod, string id_cliente)
        {
            ObservableCollection<classProdCliente> List = new ObservableCollection<classProdCliente>();
            try
            {
                string resp = await Post(new Dictionary<string, string> {
                    { "Operacao", "sProdClienteNFe" },
                    { "id_prod", id_prod },
                    { "id_cliente", id_cliente } });

                var root = JsonConvert.DeserializeObject<classWebProdCliente.Rootobject>("{\"rows\":" + resp + "}");
                foreach (var c in root.rows)
                {
                    List.Add(new classProdCliente(Aux.StringToInt(c.id),
                                                  Aux.StringToInt(c.id_prod),
                                                  c.cod_cliente,
                                                  Aux.StringToInt(c.id_clifor),
                                                  c.razaosocial,
                                                  c.fone ?? "",
                                                  Aux.FormatDataToString(c.utima_compra ?? ""),
                                                  Aux.ConverterParaDecimal(c.utima_qtd_comp),
                                                  c.unid ?? "",
                                                  Aux.ConverterParaDecimal(c.vlr_prod),
                                                  Aux.ConverterParaDecimal(c.vlr_venda_cliente),
                                                  Aux.ConverterParaDecimal(c.qtd_min_venda),
                                                  Aux.ConverterParaData(c.data_alt_preco)));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return List;
        }
    }
}
