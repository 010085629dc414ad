/*
 * Product-related lookup and configuration types, plus two classes that reach storage. SelectNCM
 * searches the NCM table and keeps the result in its ListNCM property; UpdateTabelas writes a
 * product group's sequential number. Both check SharedVariables.apps.VersaoWeb on every call: when
 * it is set they go through the web service client, otherwise straight to PostgreSQL via Npgsql
 * with the given connection string. The other classes are value holders filled through
 * constructors, and the Root/Row pairs hold rows arrays whose fields are all strings, such as the
 * document sequence numbers and tax settings.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Net.Http;
using Npgsql;
using EvreVik.Email;
using ViewModel;
using EvreVik.classWebServiceRestFull;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// Each call replaces ListNCM with a new collection, so a caller still holding the previous
    /// collection keeps seeing the old results.
    /// </summary>
    public class SelectNCM
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Used only in the catch block of ListaNCM, where EnviaErro receives the method label and
        /// the full exception text.
        /// </summary>
        private EvreVik.Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres result decides whether the catch block goes on to send and
        /// show the error.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        public System.Collections.ObjectModel.ObservableCollection<classNCM> ListNCM { get; set; }

        /// <summary>
        /// Returns the matching NCM rows. StrCnn is ignored in the web branch, and Pesquisa is
        /// passed on unchanged there. In the database branch nothing is awaited, so the query runs
        /// synchronously on the calling thread.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<classNCM>> ListaNCM(string StrCnn, string Pesquisa)
        {
            // When set, the web client's collection becomes ListNCM and is returned at once, so
            // the SQL and the NULL handling below do not apply.
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebNCM w_web = new classWebNCM();
                ListNCM = new System.Collections.ObjectModel.ObservableCollection<classNCM>();
                ListNCM = await w_web.ListaNCM(Pesquisa);
                return ListNCM;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                // Created before the try block, so if reading fails partway the method still
                // returns the rows read so far, or an empty collection if the connection never
                // opened.
                ListNCM = new System.Collections.ObjectModel.ObservableCollection<classNCM>();
                try
                {
                    Conex1.Open();

                    // Keeps only codes longer than 7 characters and matches either an ncm that
                    // starts with the uppercased search text or a descricao that contains it. For
                    // example, Pesquisa "8471" gives ncm LIKE '8471%' or descricao LIKE '%8471%'.
                    // Only the search text is uppercased; the columns are compared as stored.
                    string SQL = ("SELECT * from ncm_cest nc where length(nc.ncm) > 7 and (ncm LIKE upper(@pesquisa || '%') or descricao like upper('%' || @pesquisa || '%')) order by ncm");

                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // A null search becomes an empty string, so both patterns reduce to '%'
                        // and every code longer than 7 characters is returned, ordered by ncm.
                        Cmd1.Parameters.AddWithValue("pesquisa", (object)Pesquisa ?? "");

                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            // With no rows the loop is skipped and the collection stays empty.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {

                                    // Optional columns start as empty text or zero and are
                                    // overwritten only when the database value is not NULL.
                                    string cest ="";
                                    string ex = "";
                                    string aliq_ipi ="";
                                    string segmento="";
                                    string item = "";
                                    string situacao = "";
                                    string ncm = "";

                                    decimal aliqnac = 0;
                                    decimal aliqimp = 0;
                                    decimal aliqestadual = 0;
                                    decimal aliqmunicipal = 0;


                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cest")))
                                        cest = ds1.GetString(ds1.GetOrdinal("cest"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ex")))
                                        ex = ds1.GetString(ds1.GetOrdinal("ex"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi")))
                                        aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliqnac")))
                                        aliqnac = ds1.GetDecimal(ds1.GetOrdinal("aliqnac"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliqimp")))
                                        aliqimp = ds1.GetDecimal(ds1.GetOrdinal("aliqimp"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliqestadual")))
                                        aliqestadual = ds1.GetDecimal(ds1.GetOrdinal("aliqestadual"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliqmunicipal")))
                                        aliqmunicipal = ds1.GetDecimal(ds1.GetOrdinal("aliqmunicipal"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("segmento")))
                                        segmento = ds1.GetString(ds1.GetOrdinal("segmento"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("item")))
                                        item = ds1.GetString(ds1.GetOrdinal("item"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("situacao")))
                                        situacao = ds1.GetString(ds1.GetOrdinal("situacao"));

                                    // ncm and descricao are read without a NULL check, so a NULL
                                    // in either throws; the loop stops, control moves to the catch
                                    // block, and the rows already added stay in ListNCM.
                                    ListNCM.Add(new classNCM(ds1.GetString(ds1.GetOrdinal("ncm")), cest, ex, aliq_ipi, ds1.GetString(ds1.GetOrdinal("descricao")), aliqnac, aliqimp, aliqestadual, aliqmunicipal, segmento, item, situacao));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A true result means the error counts as handled; otherwise it is e-mailed
                    // with the method label and also shown in a message box.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        e_email.EnviaErro("SelectNCM - ListaNCM()", ex.ToString());
                        MessageBox.Show(ex.ToString());
                    }

                }
            }
            return ListNCM;

        }
    }

    public class classMarca
    {
        public int id { get; set; }
        public string marca { get; set; }

        public classMarca(int id, string marca)
        {
            this.id = id;
            this.marca = marca;
        }
    }

    /// <summary>
    /// Next sequence numbers and series for three document kinds; the nfse series is text, while
    /// the other two series are ints.
    /// </summary>
    public class classNumNFe
    {
        public uint nfe_num_seq { get; set; }
        public int serie { get; set; }
        public uint nfce_num_seq { get; set; }
        public int serie_nfce { get; set; }
        public uint nfse_num_seq { get; set; }
        public string nfse_serie { get; set; }

        public classNumNFe(uint nfe_num_seq
            , int serie
            , uint nfce_num_seq
            , int serie_nfce
            , uint nfse_num_seq
            , string nfse_serie)
        {
            this.nfe_num_seq = nfe_num_seq;
            this.serie = serie;
            this.nfce_num_seq = nfce_num_seq;
            this.serie_nfce = serie_nfce;
            this.nfse_num_seq = nfse_num_seq;
            this.nfse_serie = nfse_serie;
        }
    }
    public class RootSeq_homo
    {
        public RowSeq_homo[] rows { get; set; }
    }

    /// <summary>
    /// RowSeq_homo and RowSeq_prod carry the same six values and differ only in the _homo suffix on
    /// every field name, so each matches its own set of columns.
    /// </summary>
    public class RowSeq_homo
    {
        public string nfe_num_seq_homo { get; set; }
        public string serie_homo { get; set; }
        public string nfce_num_seq_homo { get; set; }
        public string serie_nfce_homo { get; set; }
        public string nfse_num_seq_homo { get; set; }
        public string nfse_serie_homo { get; set; }
    }
    public class RootSeq_prod
    {
        public RowSeq_prod[] rows { get; set; }
    }

    public class RowSeq_prod
    {
        public string nfe_num_seq { get; set; }
        public string serie { get; set; }
        public string nfce_num_seq { get; set; }
        public string serie_nfce { get; set; }
        public string nfse_num_seq { get; set; }
        public string nfse_serie { get; set; }
    }
    /// <summary>
    /// Both values are ints here, while RowNumCartaCorrecao holds them as strings.
    /// </summary>
    public class classNumCartaCorrecao
    {
        public int carta_nseqevento { get; set; }
        public int id_lote { get; set; }

        public classNumCartaCorrecao(int carta_nseqevento, int id_lote)
        {
            this.carta_nseqevento = carta_nseqevento;
            this.id_lote = id_lote;
        }
    }
    public class RootNumCartaCorrecao
    {
        public RowNumCartaCorrecao[] rows { get; set; }
    }

    public class RowNumCartaCorrecao
    {
        public string carta_nseqevento { get; set; }
        public string id_lote { get; set; }
    }
    public class classUnidade
    {
        public int id { get; set; }
        public string sigla { get; set; }
        public string descricao { get; set; }
        public decimal unid_valor { get; set; }
        public bool flgExcluir { get; set; }

        public classUnidade(int id, string sigla, string descricao, decimal unid_valor, bool flgExcluir)
        {
            this.id = id;
            this.sigla = sigla;
            this.descricao = descricao;
            this.unid_valor = unid_valor;
            this.flgExcluir = flgExcluir;
        }
    }
    public class classExtArquivos
    {
        public int id { get; set; }
        public string tipo { get; set; }

        public classExtArquivos(int id, string tipo)
        {
            this.id = id;
            this.tipo = tipo;
        }
    }
    /// <summary>
    /// dias_entre_parc and qtd_parcela are plain ints; nothing here computes dates from them or
    /// rejects zero or negative values.
    /// </summary>
    public class classPrazoPagamento
    {
        public int id { get; set; }
        public string desc_prazo { get; set; }
        public int dias_entre_parc { get; set; }
        public int qtd_parcela { get; set; }

        public classPrazoPagamento(int id, string desc_prazo, int dias_entre_parc, int qtd_parcela)
        {
            this.id = id;
            this.desc_prazo = desc_prazo;
            this.dias_entre_parc = dias_entre_parc;
            this.qtd_parcela = qtd_parcela;
        }
    }
    public class classDesconto
    {
        public int id_desc { get; set; }
        public decimal valor { get; set; }

        public classDesconto(int id_desc, decimal valor)
        {
            this.id_desc = id_desc;
            this.valor = valor;
        }
    }
    public class classAuxEstado
    {
        public int id { get; set; }
        public string sigla { get; set; }
        public string nome { get; set; }
        public int cod_ibge { get; set; }
        public string site_sintegra { get; set; }
        public decimal icms_uf { get; set; }
        public string Bandeira { get; set; }
        public string iest { get; set; }
        public string consulta_nfc { get; set; }
        public string consulta_nfce_homo { get; set; }

        /// <summary>
        /// Ten values in property order; Bandeira, iest, consulta_nfc and consulta_nfce_homo are
        /// four consecutive strings, so swapping any two of them still compiles.
        /// </summary>
        public classAuxEstado(int id, string sigla, string nome, int cod_ibge, string site_sintegra, decimal icms_uf, string Bandeira, string iest, string consulta_nfc, string consulta_nfce_homo)
        {
            this.id = id;
            this.sigla = sigla;
            this.nome = nome;
            this.cod_ibge = cod_ibge;
            this.site_sintegra = site_sintegra;
            this.icms_uf = icms_uf;
            this.Bandeira = Bandeira;
            this.iest = iest;
            this.consulta_nfc = consulta_nfc;
            this.consulta_nfce_homo = consulta_nfce_homo;
        }
    }
    public class classCST_IPI
    {
        public string codigo { get; set; }
        public string descricao { get; set; }

        public classCST_IPI(string codigo, string descricao)
        {
            this.codigo = codigo;
            this.descricao = descricao;
        }
    }
    /// <summary>
    /// cst is stored as text, so a leading zero in a code is kept, which an int would drop.
    /// </summary>
    public class classCST_ICMS
    {
        public string cst { get; set; }
        public string descricao { get; set; }
        public bool pdv { get; set; }
        public string uso { get; set; }
        public string situacao { get; set; }
        public bool ex_sublimite { get; set; }
        public string desc_uso { get; set; }

        public classCST_ICMS(string cst, string descricao, bool pdv, string uso, string situacao, bool ex_sublimite, string desc_uso)
        {
            this.cst = cst;
            this.descricao = descricao;
            this.pdv = pdv;
            this.uso = uso;
            this.situacao = situacao;
            this.ex_sublimite = ex_sublimite;
            this.desc_uso = desc_uso;
        }
    }
    public class classCST_PIS_COFINS
    {
        public string codigo { get; set; }
        public string descricao { get; set; }

        public classCST_PIS_COFINS(string codigo, string descricao)
        {
            this.codigo = codigo;
            this.descricao = descricao;
        }
    }
    public class UpdateTabelas
    {
        private App app = Application.Current as App;

        /// <summary>
        /// Sets num_sequencial of one produto_grupo row to Serial and reports the outcome as a bool
        /// instead of throwing.
        /// </summary>
        public async Task<bool> UpdadeSerialGrupo(int id_grupo, int Serial, string StrConn)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                classWebProduto wProduto = new classWebProduto();
                // The web branch sends both numbers as strings and returns whatever the client
                // reports.
                return await wProduto.UpdadeSerialGrupo(id_grupo.ToString(), Serial.ToString());
            }
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
                {
                    Conex1.Open();
                    // Built by concatenation from two ints. For example, id_grupo 5 and Serial 120
                    // give: update produto_grupo set num_sequencial ='120' where id_grupo ='5'.
                    String UPDATE = "update produto_grupo set num_sequencial ='" + Serial.ToString() + "' where id_grupo ='" + id_grupo.ToString() + "'";

                    using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                    {
                        try
                        {
                            // The affected-row count is ignored, so true comes back even when no
                            // group has that id.
                            pgCom.ExecuteNonQuery();
                            return true;
                        }
                        catch (Exception)
                        {
                            // A failure while executing the command gives false.
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Failures before the command runs, such as opening the connection, also give
                // false, so callers cannot tell which step failed.
                return false;
            }
        }
    }

    /// <summary>
    /// Valor is kept as text and is not parsed here, while Vencimento is already a DateTime.
    /// </summary>
    public class classWsBoletos
    {
        public DateTime Vencimento { get; set; }
        public string Valor { get; set; }

        public classWsBoletos(DateTime Vencimento, string Valor)
        {
            this.Vencimento = Vencimento;
            this.Valor = Valor;
        }
    }
    /// <summary>
    /// Typed form of RowCentralImposto; the property is spelled pecentual in both, so any
    /// name-based mapping between them relies on that spelling.
    /// </summary>
    public class classCentralImposto
    {
        public int id { get; set; }
        public string tipo { get; set; }
        public decimal pecentual { get; set; }
        public string onde { get; set; }

        public classCentralImposto(int id, string tipo, decimal pecentual, string onde)
        {
            this.id = id;
            this.tipo = tipo;
            this.pecentual = pecentual;
            this.onde = onde;
        }
    }
    public class RootCentralImposto
    {
        public RowCentralImposto[] rows { get; set; }
    }

    public class RowCentralImposto
    {
        public string id { get; set; }
        public string tipo { get; set; }
        public string pecentual { get; set; }
        public string onde { get; set; }

    }
    public class confgImposto
    {
        public string imposto { get; set; }
        public string situacao { get; set; }
        public confgImposto(string imposto, string situacao)
        {
            this.imposto = imposto;
            this.situacao = situacao;
        }
    }
    public class RootConfgImp
    {
        public RowConfgImp[] rows { get; set; }
    }
}
