/*
 * Reads and writes a third-party stock ledger kept in the PostgreSQL table
 * estoque_terceiros_controle. In this ledger, rows with tipo_movimento 'E' record goods received
 * on an incoming invoice, and rows with 'S' record quantities sent back on an outgoing one. Each
 * query method opens its own connection, fills one of the public ObservableCollection properties
 * and returns that same collection, so a view bound to the property and the caller see the same
 * rows. BuscaEstoqTerceiroCliente lists open incoming invoices and then asks BuscaSetaEntregue,
 * once per invoice, whether every entry line is returned. BuscaEstoqTerceiroProdutos lists an
 * invoice's entry lines and asks BuscaQtdDevolvida for each line's summed exits. Every catch block
 * follows one pattern: a helper first decides whether it handles the database error, and otherwise
 * the error is e-mailed and shown in a message box.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvreVik.ViewModel;
using Npgsql;
using SharedVariables;

namespace EvreVik.Selects
{
   public class SelectEstoqueTerceiros
    {

        // ****************** DECLARAÇÕES *******************************
        private App app = System.Windows.Application.Current as App;
        /// <summary>
        /// Used by every catch block to mail the exception text, tagged with the class and method
        /// name, whenever the Postgres message helper returns false.
        /// </summary>
        Email.EnviaEmailSSL e_email = new Email.EnviaEmailSSL();
        /// <summary>
        /// Its MessagemErrosPostgres receives the full exception text; a true result means the
        /// error is handled there, so the method neither mails nor shows it.
        /// </summary>
        global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();

        // obersvablecollection para alimentar o combo CFOP
        public System.Collections.ObjectModel.ObservableCollection<ClassEstoqueCFOP> ListEstoqueCFOP { get; set; }


        // Observablecollection para inserir dados dos clientes no datagrid
        public System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroCliente> ListEstoqTerceiroCliente { get; set; }

        // Observablecollection para inserir dados dos produtos que serao lançados no datagrid
        public System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdutos> ListEstoqTerceiroProdutos { get; set; }


        // Observablecollection para inserir dados de devoluçao dos produtos no datagrid
        public System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdDetalhe> ListEstoqTercProdDetalhe { get; set; }

        // *************************************************************


       // BUSCA AS OPÇÕES DE CFOP NO BANCO
       public async Task<System.Collections.ObjectModel.ObservableCollection<ClassEstoqueCFOP>> BuscaEstoqueCFOP(string StrConn)
        {
            // The property is replaced with a new collection on every call rather than cleared, so
            // a caller still holding the earlier collection keeps its old rows.
            ListEstoqueCFOP = new System.Collections.ObjectModel.ObservableCollection<ClassEstoqueCFOP>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    // Columns are read by name, so id, cfop, perguntar and tipo_cfop must exist; a
                    // null in any of them makes the Get call throw, and the catch then ends the
                    // loop with only the rows read so far.
                    using (var Cmd1 = new NpgsqlCommand("SELECT * from estoque_treceiros_cfop order by cfop", Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    ListEstoqueCFOP.Add(new ClassEstoqueCFOP(ds1.GetInt32(ds1.GetOrdinal("id")), ds1.GetInt32(ds1.GetOrdinal("cfop")),
                                        ds1.GetBoolean(ds1.GetOrdinal("perguntar")), ds1.GetString(ds1.GetOrdinal("tipo_cfop"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaEstoqueCFOP()", ex.ToString());

                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }


                // The collection is returned even after an error, so an empty or partly filled
                // list, not an exception, is what the caller sees on failure.
                return ListEstoqueCFOP;
            }
        }



       

        // MOVE PARA O ESTOQUE DE TERCEIROS O ITEM RECEBIDO PARA CONSERTO/DEVOLUÇÃO
        public async Task<bool> MoveParaEstoqueDeTerceiros(int id_cab_nfe_entrada, int id_clifor, int id_prod, decimal qtd, string unidade, string tipo_movimento, int id_prod_nfe_entrada, int id_nfe_saida = 0)
        {
            // Inserts one ledger row using the shared apps.StrConn rather than a passed connection
            // string; true means ExecuteNonQuery finished without throwing, and any exception
            // yields false after the usual error handling.
            try
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(apps.StrConn))
                {
                    Conex1.Open();

                    string INSERT = "insert into estoque_terceiros_controle (id_nfe_entrada, id_clifor, id_prod, qtd, unidade, tipo_movimento, id_nfe_saida, id_prod_nfe_entrada) values (@id_nfe_entrada, @id_clifor, @id_prod, @qtd, @unidade, @tipo_movimento, @id_nfe_saida, @id_prod_nfe_entrada)";

                    //Query para insert
                    using (var pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {

                        pgCom.Parameters.AddWithValue("id_nfe_entrada", id_cab_nfe_entrada);
                        pgCom.Parameters.AddWithValue("id_clifor", id_clifor);
                        pgCom.Parameters.AddWithValue("id_prod", id_prod);
                        pgCom.Parameters.AddWithValue("qtd", qtd);
                        pgCom.Parameters.AddWithValue("unidade", unidade);
                        pgCom.Parameters.AddWithValue("tipo_movimento", tipo_movimento);
                        // Zero, the default, means no outgoing invoice and is stored as SQL NULL;
                        // BuscaEstoqTerceiroCliente treats rows with a null id_nfe_saida as the
                        // ones still held, so a receipt must be written with 0 here.
                        if (id_nfe_saida == 0)
                            pgCom.Parameters.AddWithValue("id_nfe_saida", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("id_nfe_saida", id_nfe_saida);
                        pgCom.Parameters.AddWithValue("id_prod_nfe_entrada", id_prod_nfe_entrada);

                        // The affected-row count is ignored; success rests only on no exception
                        // being raised.
                        pgCom.ExecuteNonQuery();


                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (!Aux.MessagemErrosPostgres(ex.ToString()))
                {

                    e_email.EnviaErro("SelectEstoqueTerceiros - MoveParaEstoqueDeTerceiros()", ex.ToString());
                    System.Windows.MessageBox.Show(ex.ToString());
                }
            }
            return false;

        }


        // BUSCA OS CLIENTES E AS NF DAS XML RECEBIDAS PARA CONSERTO
        public async Task<System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroCliente>> BuscaEstoqTerceiroCliente(string StrConn, bool Devolvido, string Busca, string Coluna, string Texto)
        {
            string SQL = "";
            ListEstoqTerceiroCliente = new System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroCliente>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                // The WHERE fragment is built as text: Coluna is appended unchanged and must carry
                // its own operator, and Texto is wrapped in quotes with single quotes doubled. For
                // Coluna "nf.num_nfe = " and Texto "12" the fragment is nf.num_nfe = '12'.
                string ParamentoBusca = Coluna + "'" + (Texto ?? "").Replace("'", "''") + "'";
                // With an empty Texto the column filter is dropped in favour of a substring match
                // on the client name; Busca "ACME" gives razaosocial like '%ACME%', and a null
                // Busca matches every name.
                if (Texto.Equals(""))
                    ParamentoBusca = "razaosocial like '%" + (Busca ?? "").Replace("'", "''") + "%'";

                try
                {
                    Conex1.Open();

                    // The inner query yields one distinct row per incoming invoice and client that
                    // still has a ledger row with no outgoing invoice. The outer LEFT JOIN adds
                    // the outsourced client's name, so invoices without one keep their row with a
                    // null cliente_tercerizado.
                    SQL = "SELECT AA.*, c.razaosocial as cliente_tercerizado from (select DISTINCT  es.id_nfe_entrada, nf.num_nfe, nf.data_emissao, c.id_clifor, c.razaosocial, nf.id_cli_tercerizado from clifor c, estoque_terceiros_controle es, nfe_imp_cab_xml nf where nf.id = es.id_nfe_entrada and c.id_clifor = es.id_clifor and es.id_nfe_saida is null and " + ParamentoBusca + " order by razaosocial, data_emissao) as AA LEFT JOIN clifor c on AA.id_cli_tercerizado = c.id_clifor order by razaosocial, data_emissao";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The outsourced client defaults to the invoice's own client
                                    // and is overridden below only when the join found one, so the
                                    // grid always has an id and a name to show.
                                    int id_cli_tercerizado = ds1.GetInt32(ds1.GetOrdinal("id_clifor"));
                                    string cliente_tercerizado = ds1.GetString(ds1.GetOrdinal("razaosocial"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_cli_tercerizado")))
                                        id_cli_tercerizado = ds1.GetInt32(ds1.GetOrdinal("id_cli_tercerizado"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("cliente_tercerizado")))
                                        cliente_tercerizado = ds1.GetString(ds1.GetOrdinal("cliente_tercerizado"));

                                    // devolvido starts as false here and is set in the loop below,
                                    // after the reader and its query are finished.
                                    ListEstoqTerceiroCliente.Add(new ClassEstoqTerceiroCliente(0, ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),     
                                        ds1.GetInt32(ds1.GetOrdinal("id_nfe_entrada")), ds1.GetInt32(ds1.GetOrdinal("id_clifor")),
                                        ds1.GetString(ds1.GetOrdinal("razaosocial")), false, id_cli_tercerizado, cliente_tercerizado));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaEstoqTerceiroCliente()", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }

                // Each call opens a separate connection through apps.StrConn, so a list of N
                // invoices costs N further queries; this runs even when the query above failed, in
                // which case the list is empty.
                foreach (ClassEstoqTerceiroCliente c in ListEstoqTerceiroCliente)
                {
                    c.devolvido = BuscaSetaEntregue(c.id_nfe_entrada);
                }

                // filtra os itens entregues para aparecerem no data grid
                var copy = ListEstoqTerceiroCliente.Where(x => x.devolvido == Devolvido);
                // The property is rebuilt with fresh objects copied from the filtered sequence,
                // which must be enumerated before the old collection is lost; the copies keep
                // every field except the first constructor value, passed as 0.
                ListEstoqTerceiroCliente = new System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroCliente>();

                foreach (ClassEstoqTerceiroCliente c in copy)
                {
                    ListEstoqTerceiroCliente.Add(new ClassEstoqTerceiroCliente(0, c.num_nfe, c.data_emissao, c.id_nfe_entrada, c.id_clifor, c.razaosocial, c.devolvido, c.id_cli_tercerizado, c.cliente_tercerizado));
                }

                return ListEstoqTerceiroCliente;
            }
        }

        // verifica se todos os itens foram entregues                                
        bool BuscaSetaEntregue(int id_nfe_entrada)
        {
            string SQL = "";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();


                    // count over no matching rows is 0, so an invoice with no pending entry rows,
                    // or with no entry rows at all, reads as returned. Example: three 'E' rows,
                    // one with devolvido false, give nao_devolvido 1 and the result FALSE.
                    SQL = "SELECT case WHEN nao_devolvido is null THEN true WHEN nao_devolvido > 0 THEN FALSE ELSE true END as devolvido from" +
                            "(SELECT count(devolvido) as nao_devolvido FROM estoque_terceiros_controle ec WHERE ec.devolvido = FALSE and " +
                            "ec.id_nfe_entrada = '" + id_nfe_entrada + "' and ec.tipo_movimento = 'E') as n";
                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The aggregate yields a single row, and its value is returned
                                    // at once.
                                    return ds1.GetBoolean(ds1.GetOrdinal("devolvido"));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaSetaEntregue()", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }


                return false;
            }
        }



       
        /// <summary>
        /// Lists the entry rows of one incoming invoice with product code and description, and
        /// computes for each how much is still held: the received qtd minus the exits summed by
        /// BuscaQtdDevolvida for that entry line.
        /// </summary>
        public async Task<System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdutos>> BuscaEstoqTerceiroProdutos(string StrConn, int id_nfe_entrada)
        {
            string SQL = "";
            ListEstoqTerceiroProdutos = new System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdutos>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    SQL = "select * from (select es.*, p.codigo, p.descricao, p.unid_uso from estoque_terceiros_controle es, produto_cad p where es.id_prod = p.id_prod and es.id_nfe_entrada = '" + id_nfe_entrada + "' and es.tipo_movimento = 'E') as bb;";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // A null id_prod_nfe_entrada leaves the link at 0, and the
                                    // exits for that row are then summed for link 0.
                                    int id_prod_nfe_entrada = 0;
                                    decimal qtd_terceiros = ds1.GetDecimal(ds1.GetOrdinal("qtd"));

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_prod_nfe_entrada")))
                                        id_prod_nfe_entrada = ds1.GetInt32(ds1.GetOrdinal("id_prod_nfe_entrada"));

                                    decimal qtd_devolvida = BuscaQtdDevolvida(id_prod_nfe_entrada);
                                    // Example: 10 received with exits of 4 and 3 gives
                                    // qtd_devolvida 7 and faltante 3; nothing limits the result,
                                    // so exits above the received amount give a negative value.
                                    decimal faltante = qtd_terceiros - qtd_devolvida;

                                    // The unit shown is the one stored on the ledger row, read
                                    // from the unidade column.
                                    ListEstoqTerceiroProdutos.Add(new ClassEstoqTerceiroProdutos(ds1.GetInt32(ds1.GetOrdinal("id_nfe_entrada")), ds1.GetInt32(ds1.GetOrdinal("id_prod")),
                                        ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                        qtd_terceiros, qtd_devolvida, faltante, ds1.GetString(ds1.GetOrdinal("unidade"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaEstoqTerceiroProdutos()", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }

                return ListEstoqTerceiroProdutos;
            }
        }

        /// <summary>
        /// Sums the qtd of every exit row ('S') linked to one entry line, on its own connection
        /// through apps.StrConn. A sum over no rows is NULL and maps to 0, and a failed query also
        /// returns 0, so errors read as nothing returned.
        /// </summary>
        decimal BuscaQtdDevolvida(int id_prod_nfe_entrada)
        {
            string SQL = "";
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();


                    SQL = "select sum(et.qtd) as qtd_devolvida from estoque_terceiros_controle et where et.tipo_movimento = 'S' and et.id_prod_nfe_entrada = '" + id_prod_nfe_entrada + "';";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    decimal qtd_devolvida = 0;

                                    if (!ds1.IsDBNull(ds1.GetOrdinal("qtd_devolvida")))
                                        qtd_devolvida = ds1.GetDecimal(ds1.GetOrdinal("qtd_devolvida"));

                                    // The sum yields one row, so the first read decides the
                                    // result.
                                    return qtd_devolvida;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaSetaEntregue()", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }


                // Reached only when the query threw, since the aggregate always returns a row
                // otherwise.
                return 0;
            }
        }


        // BUSCA DADOS DA NFE E PRODUTOS PARA MONTAR O DEMONSTRATIVO
        public async Task<System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdDetalhe>> BuscaEstoqTercProdDetalhe(string StrConn, int id_nfe_entrada, int id_prod)
        {
            // Lists every exit row for one product of one incoming invoice, for the detail view.
            // The outgoing invoice's number and date come from nfe_cabecalho, while the incoming
            // invoices listed elsewhere come from nfe_imp_cab_xml.
            string SQL = "";
            ListEstoqTercProdDetalhe = new System.Collections.ObjectModel.ObservableCollection<ClassEstoqTerceiroProdDetalhe>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn))
            {
                try
                {
                    Conex1.Open();

                    // The inner join on nf.id = es.id_nfe_saida leaves out exit rows with no
                    // outgoing invoice, and rows are ordered by the outgoing invoice number.
                    SQL = "select nf.num_nfe, nf.data_emissao, es.*, p.codigo, p.descricao, p.unid_uso from estoque_terceiros_controle es, produto_cad p, nfe_cabecalho nf where es.id_prod = p.id_prod and nf.id = es.id_nfe_saida and es.tipo_movimento = 'S' and es.id_nfe_entrada = " +
                    "'" + id_nfe_entrada + "' and es.id_prod = '" + id_prod + "' order by nf.num_nfe";

                    using (var Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // The ninth constructor value is passed as 0 for every row;
                                    // only the qtd of each exit row comes from the ledger.
                                    ListEstoqTercProdDetalhe.Add(new ClassEstoqTerceiroProdDetalhe(ds1.GetInt32(ds1.GetOrdinal("id_nfe_entrada")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_nfe_saida")), ds1.GetInt32(ds1.GetOrdinal("num_nfe")), ds1.GetDateTime(ds1.GetOrdinal("data_emissao")),
                                        ds1.GetInt32(ds1.GetOrdinal("id_prod")), ds1.GetString(ds1.GetOrdinal("codigo")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                        ds1.GetDecimal(ds1.GetOrdinal("qtd")), 0, ds1.GetString(ds1.GetOrdinal("unidade"))));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (!Aux.MessagemErrosPostgres(ex.ToString()))
                    {

                        e_email.EnviaErro("SelectEstoqueTerceiros - BuscaEstoqTercProdDetalhe()", ex.ToString());
                        System.Windows.MessageBox.Show(ex.ToString());
                    }
                }

                // As in the other queries, an error still returns the collection, empty or holding
                // the rows read before the failure.
                return ListEstoqTercProdDetalhe;
            }
        }
    }
}
