/*
 * Loads lookup data for the NF-e window from PostgreSQL and handles a few small input events. The
 * lookups cover the branch's series, the NF-e status table, carriers and representatives. Every
 * query goes through the shared Conexao.conn, which is opened only when closed and closed again
 * after a successful run. Npgsql runs one command at a time per connection, so these methods must
 * not overlap. Results land in form fields (nsNfeSerie, myStatusNfe, cTransportadora) rather than
 * return values. Failures show a message box, except in CarregaNFeStatus, which logs
 * NpgsqlException instead.
 */
using EvreVik.Classes;
using EvreVik.Custom_Control;
using EvreVik.ViewModel;
using FastReport;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Mail;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BarcodeLib;
using System.Text;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace EvreVik
{
    public partial class cadNFe : Window
    {

        private Task<DataTable> myLancamentosProdutos;
        public classNFeCabecalho myCabecalho = new classNFeCabecalho();

        private Task<DataTable> tbCliFor;
        private Task<DataTable> tbRepresentante;
        private Task<DataTable> myCFOP;
        private Task<DataTable> tbPedidos;
        private Task<DataTable> myFilial;
        private Task<DataTable> tbNFe;
        private Task<DataTable> myTipoTituloMovimento;

        private Task<DataTable> myOrigemPag;
        private delegate void ExecuteCliFor(Task<DataTable> cli);
        private delegate void ExecuteComand();
        private ExecuteComand tabelaClieFor;
        private ExecuteCliFor myProcList;
        private bool InativaKeyDown;



        #region Eventos Internos
        /// <summary>
        /// Reads the series for the current company and branch, using ClassFilial.myCodEmpresa and
        /// myCodFilial as bound parameters, into nsNfeSerie.
        /// </summary>
        private void BuscarFilial()
        {
            string sql = "SELECT serie_Forvenda FROM filial WHERE codigo_emp = @p1 And codigo_filial = @p2";
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, Conexao.conn))
            {
                cmd.Parameters.Add(new NpgsqlParameter("@p1", ClassFilial.myCodEmpresa));
                cmd.Parameters.Add(new NpgsqlParameter("@p2", ClassFilial.myCodFilial));
                try

                {
                    // The check matters because the connection is shared with the window's other
                    // queries, and opening an NpgsqlConnection that is already open throws.
                    if (cmd.Connection.State == System.Data.ConnectionState.Closed)
                        cmd.Connection.Open();
                    {
                        using (NpgsqlDataReader dr = cmd.ExecuteReader())
                        {

                            // With several matching rows the loop leaves the series of the last
                            // one; with none, nsNfeSerie keeps whatever value it had before.
                            while (dr.Read())
                            {
                                nsNfeSerie = dr.GetString(0);
                            }
                            dr.Close();
                        }
                    }
                    cmd.Connection.Close();
                }
                catch
                {
                    MessageBox.Show("Não foi possivel buscar filial ! ", cliente.GB, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

        }

        #endregion
        /// <summary>
        /// Emptying the CFOP code puts the text held in myMsgCFOP back into GridCfop; any non-empty
        /// text leaves GridCfop as it is.
        /// </summary>
        private void edtCFOPCod_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (edtCFOPCod.Text == "")
            {
                GridCfop.Text = myMsgCFOP;

            }

        }



        /// <summary>
        /// Same rule on focus, so tabbing into an empty CFOP box also shows the message.
        /// </summary>
        private void edtCFOPCod_GotFocus(object sender, RoutedEventArgs e)
        {
            if (edtCFOPCod.Text == "")
            {
                GridCfop.Text = myMsgCFOP;
            }
        }

        //-----------------------
        #region Métodos
        public void CarregaNFeStatus()
        {
            int contregs = 0;
            string nComando;

            var tabelaPadrao = new DataTable();

            try
            {
                nComando = "SELECT COUNT(*) FROM nfestatus ";

                using (var cmdCount = new NpgsqlCommand(nComando, Conexao.conn))
                {
                    if (cmdCount.Connection.State == System.Data.ConnectionState.Closed)
                        cmdCount.Connection.Open();
                    // The row count goes into contregs before the rows themselves are read by the
                    // second query.
                    contregs = Convert.ToInt32(cmdCount.ExecuteScalar());
                }

                nComando =
                    string.Format(
                        "SELECT * FROM nfestatus " +
                        " ORDER BY id");


                //deleta os dados da tabela para pegar o novo do listview
                tabelaPadrao.Clear();
                // The connection is still open from the count, so the adapter uses it as it is;
                // the explicit Close below returns it to closed.
                using (var adapter = new NpgsqlDataAdapter(nComando, Conexao.conn))
                {
                    adapter.Fill(tabelaPadrao);
                }
                Conexao.conn.Close();



            }
            catch (NpgsqlException ex)
            {
                Conexao.GravaLogERRO(ex);
            }
            // Assigned even after a logged NpgsqlException, so myStatusNfe may then be empty or
            // partly filled; other exception types propagate and skip this line.
            myStatusNfe = tabelaPadrao;
        }

        /// <summary>
        /// Delete or Backspace unlinks a lookup box by clearing its Tag, then clears the texts that
        /// belong to it. Matching is by the Name string that Cria gave the control, so a renamed
        /// control no longer hits its case. Any other key does nothing.
        /// </summary>
        private void METHODKEYDOWN(KeyEventArgs e, TextBox edt)
        {
            if (e.Key == Key.Delete || e.Key == Key.Back)
            {
                edt.Tag = null;
                switch (edt.Name)
                {
                    case "edtCliente":
                        edtCliente.Text = "";
                        edtCPFCNPJ.Text = "";
                        edtCidade.Text = "";
                        edtUF_dest.Text = "";
                        break;
                    case "edtRepresentante":
                        edtRepresentante.Text = "";
                        break;
                    // The CFOP box only loses its Tag; its text is left for the user to edit.
                    case "edtCFOPCod":
                        break;

                }
            }
        }

        public void CarregaVendedores()
        {
            // The company and branch codes are literals here, not the ClassFilial values that
            // BuscarFilial uses.
            string mySql =
                string.Format(
                    "Select id,nome_repres from representantes" +
                    " Where codigo_empresa= '" + "001" + "' And codigo_filial= '" + "0001" + "' Order by id");

            using (NpgsqlCommand cmd = new NpgsqlCommand(mySql, Conexao.conn))
            {
                try
                {
                    if (cmd.Connection.State == System.Data.ConnectionState.Closed)
                        cmd.Connection.Open();

                    {
                        using (NpgsqlDataReader dr = cmd.ExecuteReader())
                        {

                            while (dr.Read())
                            {
                            }
                            dr.Close();
                        }
                    }
                    cmd.Connection.Close();
                }
                catch (Exception erro)
                {
                    MessageBox.Show("Não Foi possível carregar a Tabela de Vendedores: \n" + erro.Message,
                        cliente.GC, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        public void CarregaTransportadora()
        {
            var mySql =
                string.Format(
                    "Select id, codigo_clifor,nome_clifor,cpf_cnpj,cidade,uf,inscrestadual,logradouro from cad_clifor Where tipo='T'");

            using (NpgsqlCommand cmd = new NpgsqlCommand(mySql, Conexao.conn))
            {
                try
                {
                    if (cmd.Connection.State == System.Data.ConnectionState.Closed)
                        cmd.Connection.Open();

                    {
                        using (NpgsqlDataReader dr = cmd.ExecuteReader())
                        {
                            // Each carrier row becomes one classListClifor; the id in column 0 is
                            // read by the query but not copied.
                            var cTrans = new classListClifor();
                            while (dr.Read())
                            {
                                // GetInt32 needs codigo_clifor to be an integer column.
                                // string.Format("{0}", …) turns a DBNull field into an empty
                                // string, so a missing city or IE gives "" instead of failing.
                                cTrans.codigoclifor = dr.GetInt32(1);
                                cTrans.nomeclifor = string.Format("{0}", dr[2]);
                                // Branch name and branch code come from ClassFilial, so every
                                // carrier gets the same two values.
                                cTrans.nNomeFilial = ClassFilial.myNomeEmp;
                                cTrans.cnpjclifor = string.Format("{0}", dr[3]);
                                cTrans.nidfilial = ClassFilial.myCodFilial;
                                cTrans.ncidade = string.Format("{0}", dr[4]);
                                cTrans.nuffilial = string.Format("{0}", dr[5]);
                                cTrans.nIEstadual = string.Format("{0}", dr[6]);
                                cTrans.nlogradouro = string.Format("{0}", dr[7]);
                                // Appended to cTransportadora; the list is not cleared here, so it
                                // ends up holding its earlier contents plus these rows.
                                cTransportadora.Add(cTrans);
                                // A fresh object after each Add keeps the entries distinct;
                                // reusing one object would make every entry show the last row.
                                cTrans = new classListClifor();
                            }
                            dr.Close();
                        }
                    }
                    cmd.Connection.Close();
                }
                catch
                {
                    MessageBox.Show("Não foi possivel criar a lista de transportadoras! ", cliente.GB, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion


        #region Eventos Internos

        
        /// <summary>
        /// On Enter, selects, focuses and scrolls to the item of myListTitle whose object is the
        /// DataContext of the first ListBoxItem in coll; other keys do nothing.
        /// </summary>
        private void searchListView(List<ListBoxItem> coll, TextBox search, KeyEventArgs e, ListBox myListTitle)
        {
            {

                if (e.Key == Key.Enter)
                {

                    foreach (var coll2 in coll)
                    {
                        // Count >= 0 holds for any list, so the first element of coll decides and
                        // the method returns right after it. An empty coll leaves the selection
                        // unchanged.
                        if (coll.Count >= 0)
                        {
                            // That DataContext must be one of myListTitle's items: otherwise
                            // IndexOf gives -1 and Items[-1] throws.
                            myIndexSelect = myListTitle.Items.IndexOf(coll2.DataContext);
                            myListTitle.SelectedIndex = myIndexSelect;
                            myListTitle.Focus();
                            myListTitle.ScrollIntoView(myListTitle.Items[myIndexSelect]);
                            return;
                        }

                    }
                }
            }
        }

        #endregion

    }
}
