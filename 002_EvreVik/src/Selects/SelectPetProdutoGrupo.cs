/*
 * Loads the products of one group from PostgreSQL, optionally filtered by a search text, and turns
 * each row into a classProduto. ListaProduto builds and runs a single query and reads every row
 * into local defaults. It passes them to the classProduto constructor and stores the results in
 * the public ListProduto collection, which it also returns. Any exception is caught inside the
 * method, so callers always receive a collection, possibly empty or partly filled. Errors go to
 * the classAuxiliarTelas checker first, then by e-mail and to a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

using Npgsql;
using EvreVik.classWebServiceRestFull;
using EvreVik.Email;

namespace EvreVik.Selects
{
    /// <summary>
    /// Each call to ListaProduto replaces ListProduto with a new collection, so a binding to the
    /// old instance does not see later results unless it is rebound.
    /// </summary>
    public class SelectPetProdutoGrupo
    {

        // Atributos
        private App app = Application.Current as App;
        private ClassUpdate CRUD = new ClassUpdate();
        /// <summary>
        /// Sends the error report built in the catch block of ListaProduto when the Postgres
        /// message check returns false.
        /// </summary>
        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        private classWebProduto wProduto = new classWebProduto();
        /// <summary>
        /// Supplies the LIKE condition for the description in the query and the Postgres error
        /// check used in the catch block.
        /// </summary>
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private classWebCodBarra webBarras = new classWebCodBarra();
        private classWebAuxSelectNFe wAuxNFe = new classWebAuxSelectNFe();

        // PROPRIEDADES
        public ObservableCollection<classProduto> ListProduto { get; set; }
        /// <summary>
        /// Opens its own connection from StrCnn for each call and does all of its work before
        /// returning, so the returned Task is already complete. Busca controls both the filter and
        /// the row limit, and id_grupo selects the group.
        /// </summary>
        public async Task<ObservableCollection<classProduto>> ListaProduto(string StrCnn, string Busca, int id_grupo)
        {
            // The property is reset before the connection opens, so a failure leaves it empty or
            // holding only the rows read before the exception.
            ListProduto = new ObservableCollection<classProduto>();
            // The using block disposes the connection, and with it the command and reader, on
            // every path, including after the catch block has run.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    // A failed Open throws inside the try, so a bad connection string or an
                    // unreachable server is reported like any query error and yields an empty
                    // list.
                    Conex1.Open();
                    string SQL = "";
                    int Index = 0;

                    // The left join keeps products whose cst_icms has no match, and their cst_desc
                    // comes back null. The ncm_cest subquery must return at most one row per NCM,
                    // because PostgreSQL raises an error for a scalar subquery that returns more
                    // rows. When Busca is null or empty no terminating limit is added, so for
                    // example Busca "" with id_grupo 7 returns at most 50 rows of group 7 ordered
                    // by codigo and then descricao. A non-empty Busca returns every match.
                    SQL = "SELECT p.*, cst.descricao as cst_desc, (select n.aliq_ipi from ncm_cest n where n.ncm = p.cod_ncm ) as aliq_ipi from produto_cad p left join cst_icms cst on p.cst_icms = cst.cst where id_grupo ='" + id_grupo.ToString() +
                          "' and (" + Aux.LikeAprimorado("p.descricao", Busca) + " or p.codigo LIKE @busca) " +
                          "order by p.codigo, p.descricao" + (!string.IsNullOrEmpty(Busca) ? ";" : " Limit 50;");
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        // The pattern wraps Busca in wildcards, so Busca "12" matches any codigo
                        // containing "12". A null Busca concatenates to "%%", which matches every
                        // non-null codigo.
                        Cmd1.Parameters.AddWithValue("busca", "%" + Busca + "%");
                        // The reader streams rows one at a time while the connection stays open,
                        // so every value must be read inside the loop.
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            // When there are no rows nothing is added, and the empty collection
                            // created above is returned.
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The locals are declared inside the loop so each row starts
                                    // from its own defaults and values never carry over between
                                    // rows. A null prod_origem, modbc or modbcst stays -1, which
                                    // keeps it distinct from a stored 0. The other integers
                                    // default to 0.
                                    int id_marca = 0; int prod_origem = -1; int forn_padrao = 0; int tipo_produto = 0; int cfop_entrada = 0; int cfop_saida = 0;
                                    int modbc = -1; int modbcst = -1; int id_tipo_servico = 0;
                                    string codigo = "", descricao = "", desc_reduzida = "", localizador = "", unid_compra = "", cod_ncm = "", cod_cest = "",
                                        extipi = "", cst_ipi = "", enq_ipi = "", cst_icms = "", cod_barra_princ = "", nfci = "", cst_pis = "", cst_cofins = "",
                                        unid_dimensao = "", peso_unidade = "", ind_escala = "", cnpj_fab = "", inf_adprod = "", Cod_Clifor = "", unid_uso = "", aliq_ipi = "",
                                        aux_cor = "", aux_tamanho = "", cst_desc = "";
                                    // Nullable decimal columns fall back to 0 when null, so a null
                                    // rate and a zero rate look the same in classProduto.
                                    decimal aliq_icms = 0, aliq_icms_redu = 0, pcredsn = 0, icms_pfcpst = 0, predbcst = 0, picmsst = 0, pmvast = 0, predbc = 0, valor_venda = 0, peso = 0;

                                    // This overwrites the id_grupo parameter with the row's value.
                                    // If the column is null, the earlier value stays, which is the
                                    // filter value or the value from the previous row.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo"))) id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("tipo_produto"))) { tipo_produto = ds1.GetInt32(ds1.GetOrdinal("tipo_produto")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("codigo"))) { codigo = ds1.GetString(ds1.GetOrdinal("codigo")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("descricao"))) { descricao = ds1.GetString(ds1.GetOrdinal("descricao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("desc_reduzida"))) { desc_reduzida = ds1.GetString(ds1.GetOrdinal("desc_reduzida")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("localizador"))) { localizador = ds1.GetString(ds1.GetOrdinal("localizador")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_marca"))) { id_marca = ds1.GetInt32(ds1.GetOrdinal("id_marca")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_compra"))) { unid_compra = ds1.GetString(ds1.GetOrdinal("unid_compra")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_uso"))) { unid_uso = ds1.GetString(ds1.GetOrdinal("unid_uso")); }
                                    // prod_origem, modbc and modbcst are read with GetInt16, so
                                    // these columns must be smallint in the database; another type
                                    // makes the read throw.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("prod_origem"))) { prod_origem = ds1.GetInt16(ds1.GetOrdinal("prod_origem")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_ncm"))) { cod_ncm = ds1.GetString(ds1.GetOrdinal("cod_ncm")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cest"))) { cod_cest = ds1.GetString(ds1.GetOrdinal("cod_cest")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("extipi"))) { extipi = ds1.GetString(ds1.GetOrdinal("extipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_ipi"))) { cst_ipi = ds1.GetString(ds1.GetOrdinal("cst_ipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("enq_ipi"))) { enq_ipi = ds1.GetString(ds1.GetOrdinal("enq_ipi")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_icms"))) cst_icms = ds1.GetString(ds1.GetOrdinal("cst_icms"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_desc"))) cst_desc = ds1.GetString(ds1.GetOrdinal("cst_desc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_icms"))) { aliq_icms = ds1.GetDecimal(ds1.GetOrdinal("aliq_icms")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_icms_redu"))) { aliq_icms_redu = ds1.GetDecimal(ds1.GetOrdinal("aliq_icms_redu")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("valor_venda"))) { valor_venda = ds1.GetDecimal(ds1.GetOrdinal("valor_venda")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cod_barra_princ"))) { cod_barra_princ = ds1.GetString(ds1.GetOrdinal("cod_barra_princ")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("nfci"))) { nfci = ds1.GetString(ds1.GetOrdinal("nfci")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_pis"))) { cst_pis = ds1.GetString(ds1.GetOrdinal("cst_pis")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cst_cofins"))) { cst_cofins = ds1.GetString(ds1.GetOrdinal("cst_cofins")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("peso"))) { peso = ds1.GetDecimal(ds1.GetOrdinal("peso")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("peso_unidade"))) { peso_unidade = ds1.GetString(ds1.GetOrdinal("peso_unidade")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("unid_dimensao"))) { unid_dimensao = ds1.GetString(ds1.GetOrdinal("unid_dimensao")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("ind_escala"))) { ind_escala = ds1.GetString(ds1.GetOrdinal("ind_escala")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cnpj_fab"))) { cnpj_fab = ds1.GetString(ds1.GetOrdinal("cnpj_fab")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("forn_padrao"))) forn_padrao = ds1.GetInt32(ds1.GetOrdinal("forn_padrao"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("inf_adprod"))) { inf_adprod = ds1.GetString(ds1.GetOrdinal("inf_adprod")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_entrada"))) { cfop_entrada = ds1.GetInt32(ds1.GetOrdinal("cfop_entrada")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cfop_saida"))) { cfop_saida = ds1.GetInt32(ds1.GetOrdinal("cfop_saida")); }
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbc"))) modbc = ds1.GetInt16(ds1.GetOrdinal("modbc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("modbcst"))) modbcst = ds1.GetInt16(ds1.GetOrdinal("modbcst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pcredsn"))) pcredsn = ds1.GetDecimal(ds1.GetOrdinal("pcredsn"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbc"))) predbc = ds1.GetDecimal(ds1.GetOrdinal("predbc"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("pmvast"))) pmvast = ds1.GetDecimal(ds1.GetOrdinal("pmvast"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("picmsst"))) picmsst = ds1.GetDecimal(ds1.GetOrdinal("picmsst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("predbcst"))) predbcst = ds1.GetDecimal(ds1.GetOrdinal("predbcst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("icms_pfcpst"))) icms_pfcpst = ds1.GetDecimal(ds1.GetOrdinal("icms_pfcpst"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_tipo_servico"))) id_tipo_servico = ds1.GetInt32(ds1.GetOrdinal("id_tipo_servico"));
                                    // aliq_ipi comes from the ncm_cest subquery and is read as
                                    // text, so that column must be a string type. A product whose
                                    // NCM has no row in ncm_cest gets an empty string.
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aliq_ipi"))) aliq_ipi = ds1.GetString(ds1.GetOrdinal("aliq_ipi"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aux_cor"))) aux_cor = ds1.GetString(ds1.GetOrdinal("aux_cor"));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("aux_tamanho"))) aux_tamanho = ds1.GetString(ds1.GetOrdinal("aux_tamanho"));
                                    // GetOrdinal throws when cod_cliente is not in the result set.
                                    // Catching here lets the row still be built with an empty
                                    // Cod_Clifor instead of aborting the whole listing.
                                    try
                                    {
                                        if (!ds1.IsDBNull(ds1.GetOrdinal("cod_cliente"))) { Cod_Clifor = ds1.GetString(ds1.GetOrdinal("cod_cliente")); }
                                    }
                                    catch
                                    {
                                        Cod_Clifor = "";
                                    }

                                    // Index++ gives each product its zero-based position in the
                                    // result, so the first row gets 0 and the second gets 1. The
                                    // columns read directly here, without a null check, must be
                                    // non-null, including id_prod, situacao, num_ra, the booleans,
                                    // the promotion dates and the cost and stock amounts. A null
                                    // in any of them throws, ends the loop, and returns the rows
                                    // added so far after the catch block reports the error.
                                    ListProduto.Add(new classProduto(Index++, ds1.GetInt32(ds1.GetOrdinal("id_prod")), id_grupo,
                                        tipo_produto, codigo,
                                        Cod_Clifor,
                                        descricao, desc_reduzida,
                                        ds1.GetString(ds1.GetOrdinal("situacao")),
                                        id_marca,
                                        localizador,
                                        unid_compra,
                                        unid_uso,
                                        ds1.GetInt32(ds1.GetOrdinal("num_ra")),
                                        ds1.GetString(ds1.GetOrdinal("status_ra")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_conv")),
                                        ds1.GetDecimal(ds1.GetOrdinal("val_conv")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_compras")),
                                        ds1.GetBoolean(ds1.GetOrdinal("gerar_etiqueta")),
                                        ds1.GetBoolean(ds1.GetOrdinal("controlar_estoque")),
                                        ds1.GetBoolean(ds1.GetOrdinal("soma_estoque")),
                                        peso,
                                        peso_unidade,
                                        ds1.GetDecimal(ds1.GetOrdinal("altura")),
                                        ds1.GetDecimal(ds1.GetOrdinal("largura")),
                                        ds1.GetDecimal(ds1.GetOrdinal("comprimento")),
                                        unid_dimensao,
                                        aliq_ipi,
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_cofins")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_iss")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_iof")),
                                        ds1.GetDecimal(ds1.GetOrdinal("valor_issqn")),
                                        forn_padrao,
                                        ds1.GetBoolean(ds1.GetOrdinal("cod_pai")),
                                        ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")),
                                        prod_origem,
                                        cod_ncm,
                                        cod_cest,
                                        ind_escala,
                                        cnpj_fab,
                                        extipi,
                                        cst_ipi, enq_ipi, cst_icms,
                                        aliq_icms, aliq_icms_redu,
                                        valor_venda,
                                        ds1.GetDecimal(ds1.GetOrdinal("margem_venda")),
                                        inf_adprod, cod_barra_princ,
                                        nfci,
                                        cst_pis, cst_cofins,
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_mp")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pe")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd_estq_pa")),
                                        ds1.GetInt32(ds1.GetOrdinal("ax_padrao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("custo_sem_imp")),
                                        ds1.GetDecimal(ds1.GetOrdinal("custo_com_imp")),
                                        "F",
                                        ds1.GetBoolean(ds1.GetOrdinal("permite_venda_pdv")),
                                        cfop_entrada,
                                        cfop_saida,
                                        modbc,
                                        pcredsn, predbc,
                                        modbcst,
                                        pmvast, picmsst, predbcst, icms_pfcpst,
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_pis")),
                                        ds1.GetDecimal(ds1.GetOrdinal("aliq_cofins")),
                                        id_tipo_servico,
                                        ds1.GetDecimal(ds1.GetOrdinal("estoq_min")),
                                        ds1.GetBoolean(ds1.GetOrdinal("em_promocao")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_ini_promo")),
                                        ds1.GetDateTime(ds1.GetOrdinal("data_fim_promo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_desc_promo")),
                                        ds1.GetDecimal(ds1.GetOrdinal("vlr_desc_promo")),
                                        aux_cor,
                                        aux_tamanho,
                                        cst_desc,
                                        ds1.GetDecimal(ds1.GetOrdinal("prc_desc_avista")),
                                        ds1.GetBoolean(ds1.GetOrdinal("preferencial")),
                                        ds1.GetBoolean(ds1.GetOrdinal("desc_por_atacado"))
                                        ));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    // MessagemErrosPostgres receives the full exception text. The e-mail and the
                    // message box run only when it returns false.
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {
                        //Envia Email de erro
                        e_email.EnviaErro("SelectPetProdutoGrupo - ObservableCollection<classProduto> ListaProduto()", ex.ToString());

                        // The message box shows the full exception text, including the stack
                        // trace, and blocks until the user closes it.
                        System.Windows.MessageBox.Show(ex.ToString(), "SSL - Info",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    }
                }
            }
            // This is the same instance as ListProduto, so callers reading either the return value
            // or the property see the same collection.
            return ListProduto;
        }

    }
}
