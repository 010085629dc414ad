/*
 * Wipes a PostgreSQL database back to an empty starting state. Apagar runs a fixed list of
 * statements that delete rows from log, financial, point-of-sale, production, fiscal-document,
 * product, order and registry tables, restart their id sequences so new rows number from 1 again,
 * and reset configuration counters and flags. Each statement goes through SQL, which opens its own
 * connection for that one command. A statement that throws is skipped and the list continues, but
 * a connection that cannot open throws and stops the run. Detail tables are listed before the
 * header or registry tables they belong with.
 */
using System;
using System.Linq;

namespace EvreVik.ViewModel
{
    public class classApagaBancoDeDados
    {
        /// <summary>
        /// The connection string is passed on every call and no state is kept between statements.
        /// The bool from each SQL call is ignored, so Apagar gives no overall success result.
        /// </summary>
        public void Apagar(string StrConn)
        {
            //logs
            SQL(StrConn, "delete from log_erros; ALTER SEQUENCE log_erros_id_erro_seq RESTART WITH 1;");

            //************************************************FINANCEIRO*********************** */

            SQL(StrConn, "delete from banco_movimentos; ALTER SEQUENCE banco_movimentos_id_seq RESTART WITH 1;");

            // Duplicates are cleared here, well before nfe_cabecalho further down, which keeps
            // detail rows ahead of their header table.
            SQL(StrConn, "delete from nfe_duplicata; ALTER SEQUENCE nfe_duplicata_id_seq RESTART WITH 1;");

            //PDV/CAIXA 
            SQL(StrConn, "delete from pdv_abertura_fechamento; ALTER SEQUENCE pdv_abertura_fechamento_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pdv_nome_caixas; ALTER SEQUENCE pdv_nome_caixas_id_seq RESTART WITH 1;");


            //PRODUÇÂO
            SQL(StrConn, "delete from pcp_roteiro_producao; ALTER SEQUENCE pcp_roteiro_producao_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pcp_processos; ALTER SEQUENCE pcp_processos_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pcp_linha_producao; ALTER SEQUENCE pcp_linha_producao_id_seq RESTART WITH 1;");

            //nfs
            SQL(StrConn, "delete from clifor_servico; ALTER SEQUENCE clifor_servico_id_seq RESTART WITH 1;");

            SQL(StrConn, "delete from nfs_servicos; ALTER SEQUENCE nfs_servicos_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfs_xml_saida; ALTER SEQUENCE nfs_xml_saida_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfse_xml_cancelamento; ALTER SEQUENCE nfse_xml_cancelamento_id_seq RESTART WITH 1;");
           

            // nfs_cabecalho comes after the service, XML and cancellation tables listed above it.
            SQL(StrConn, "delete from nfs_cabecalho; ALTER SEQUENCE nfs_cabecalho_id_seq RESTART WITH 1;");

            SQL(StrConn, "delete from nfe_end_entrega; ALTER SEQUENCE nfe_end_entrega_id_seq RESTART WITH 1;");
            //configuracoes

            SQL(StrConn, "update config_gerais set logo=null, csc_token=null, email_env_nfe=null, email_nfe_senha=null; ");
            // Resets every numbering and series counter to '0', except nfse_serie, which becomes
            // 'A', and sets tpamb to '1'. The rows remain; only their values change.
            SQL(StrConn, "update nfe_num set nfe_num_seq ='0',serie = '0',id_avulso_desp = '0', id_lote = '0', canc_nseqevento = '0', carta_nseqevento = '0', tpamb = '1', nfe_num_seq_homo = '0', serie_homo = '0', nfce_num_seq = '0', serie_nfce = '0', nfce_num_seq_homo = '0', serie_nfce_homo = '0', nfse_num_seq  = '0', nfse_serie = 'A', nfse_num_seq_homo = '0', nfse_serie_homo = '0';");


            //produto
            SQL(StrConn, "delete from produto_cod_barra_ean; ALTER SEQUENCE produto_cod_barra_ean_id_seq RESTART WITH 1;");
            // The sequence restarted here is cadmarcas_id_seq, not one named after produto_marcas.
            SQL(StrConn, "delete from produto_marcas; ALTER SEQUENCE cadmarcas_id_seq RESTART WITH 1;");

            //cadastros
            SQL(StrConn, "update aux_banco set preferencial = false;");
            // There is no delete: existing aux_pag_local rows stay, and the next generated id
            // becomes 4.
            SQL(StrConn, "ALTER SEQUENCE aux_pag_local_id_local_pag_seq RESTART WITH 4;");
            SQL(StrConn, "delete from aux_desconto; ALTER SEQUENCE tabela_desconto_id_desc_seq RESTART WITH 1;");
            // produto_foto and produto_estrutura are emptied without any sequence restart. The
            // estoque sequence is restarted in the next statement, and the estoque_movimentos
            // sequence in the one after.
            SQL(StrConn, "delete from produto_foto; delete from produto_estrutura; delete from estoque;");
            SQL(StrConn, "ALTER SEQUENCE estoque_id_seq RESTART WITH 1; delete from estoque_movimentos;");
            SQL(StrConn, "ALTER SEQUENCE estoque_movimentos_id_movimento_seq RESTART WITH 1;");
            SQL(StrConn, "delete from produto_cliente; ALTER SEQUENCE produto_cliente_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from produto_demanda; ALTER SEQUENCE produto_demanda_id_demanda_seq RESTART WITH 1;");
            SQL(StrConn, "delete from produto_fornecedor; ALTER SEQUENCE produto_fornecedor_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pedido_prod_cliente; ALTER SEQUENCE pedido_prod_cliente_id_seq RESTART WITH 1;");
            // pedido_prod_fornec is paired with pedido_produto_id_seq, not with a sequence named
            // after the table.
            SQL(StrConn, "delete from pedido_prod_fornec; ALTER SEQUENCE pedido_produto_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pedido_fornecedor; ALTER SEQUENCE pedido_fornecedor_id_ordem_seq RESTART WITH 1;");
            SQL(StrConn, "delete from pedido_cliente; ALTER SEQUENCE pedido_cliente_id_pedido_seq RESTART WITH 1;");

            //NFe OPERAÇÕES DE SAIDA E ENTRADA
            SQL(StrConn, "delete from nfe_imp_produto; ALTER SEQUENCE nfe_imp_produto_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfe_produtos; ALTER SEQUENCE nfe_produtos_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfe_carta_correcao; ALTER SEQUENCE nfe_carta_correcao_id_seq RESTART WITH 1;");


            //NFE XMLS
            SQL(StrConn, "delete from nfe_xml_entrada; ALTER SEQUENCE nfe_xml_entrada_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfe_xml_saida; ALTER SEQUENCE nfe_xml_saida_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from nfe_xml_cancelamento; ALTER SEQUENCE nfe_xml_cancelamento_id_seq RESTART WITH 1;");
            // Invoice headers go last in this group, after their products, imported taxes,
            // correction letters and XMLs.
            SQL(StrConn, "delete from nfe_cabecalho; ALTER SEQUENCE nfe_cabecalho_id_seq RESTART WITH 1;");
            //NFe DADOS IMPORTADOS TEMPORARIO
            SQL(StrConn, "delete from nfe_imp_cab_xml; ALTER SEQUENCE nfe_imp_cab_xml_id_seq RESTART WITH 1;");
            //cadastros
            SQL(StrConn, "delete from clifor_fone; ALTER SEQUENCE clifor_fone_id_fone_seq RESTART WITH 1;");
            SQL(StrConn, "delete from clifor_email; ALTER SEQUENCE clifor_email_id_email_seq RESTART WITH 1;");
            SQL(StrConn, "delete from clifor_banco; ALTER SEQUENCE clifor_banco_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from preco_venda_cliente; ALTER SEQUENCE preco_venda_cliente_id_preco_seq RESTART WITH 1;");
            // produto_cad is cleared only after the product detail tables and the order tables
            // above.
            SQL(StrConn, "delete from produto_cad; ALTER SEQUENCE produto_cad_id_prod_seq RESTART WITH 1;");
            // Groups with id_grupo of 0 or less are kept. Only positive ids are deleted, so
            // restarting the sequence at 1 reuses the freed range.
            SQL(StrConn, "delete from produto_grupo where id_grupo > 0; ALTER SEQUENCE grupo_produto_id_grupo_seq RESTART WITH 1;");
            // clifor is deleted after its phone, e-mail, bank and per-customer price tables.
            SQL(StrConn, "delete from clifor; ALTER SEQUENCE clifor_id_clifor_seq RESTART WITH 1;");
            SQL(StrConn, "delete from aux_ssl_mac; ALTER SEQUENCE aux_ssl_mac_id_seq RESTART WITH 1;");
         
            SQL(StrConn, "delete from email_smtp; ALTER SEQUENCE email_smtp_id_seq RESTART WITH 1;");
            SQL(StrConn, "delete from usuario_email;");
            // Users with id -1 or lower are kept. usuario_email was emptied just before, without a
            // sequence restart.
            SQL(StrConn, "delete from usuarios u where u.id > -1; ALTER SEQUENCE usuarios_id_seq RESTART WITH 1;");
            SQL(StrConn, "ALTER SEQUENCE sequenc_cod_prod RESTART WITH 1;");

            SQL(StrConn, "update nfs_atividades set preferencial = 'F';");



        }

        /// <summary>
        /// Runs one SQL string, which may hold several semicolon-separated statements, on a fresh
        /// connection. It returns false when execution throws and true otherwise. Open sits outside
        /// the try, so a connection error propagates to Apagar.
        /// </summary>
        private bool SQL(string StrConn, string Valor)
        {
            using (Npgsql.NpgsqlConnection Conex = new Npgsql.NpgsqlConnection(StrConn))
            {
                Conex.Open();
                using (Npgsql.NpgsqlCommand pgCom = new Npgsql.NpgsqlCommand(Valor, Conex))
                {
                    try
                    {
                        pgCom.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                Conex.Close();
                return true;
            }
        }
    }
}
