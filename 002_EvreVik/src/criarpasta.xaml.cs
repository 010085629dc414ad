/*
 * Lets the user create a folder under a parent in the product structure, or rename an existing
 * one, and choose its unit of use. A new folder is a produto_cad row in group -1. Its code is that
 * group's mask plus the next value of its num_sequencial counter, padded with zeros to autonum_qtd
 * characters, and the group row is created on first use. After the product insert, the counter is
 * saved, the new id_prod is read back by code, and a produto_estrutura row links it to ID_PAI.
 * When SharedVariables.apps.VersaoWeb is set, webCriarPasta runs the same steps through
 * web-service calls, and outcomes are left in SharedVariables.apps and DialogResult.
 */
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Windows;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for CriarPasta.xaml
    /// </summary>
    public partial class CriarPasta : Window
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Runs the string SQL statements in this dialog against a connection string and reports
        /// success as a bool; the web path uses it too.
        /// </summary>
        private ClassUpdate Update = new ClassUpdate();
        /// <summary>
        /// Web-service client used only by webCriarPasta, to read the folder group's counter and to
        /// look up a product id by code.
        /// </summary>
        classWebServiceRestFull.classWebProduto wProduto = new classWebServiceRestFull.classWebProduto();
        /// <summary>
        /// Supplies the unit list bound to cbxUniUso.
        /// </summary>
        public selectUnidades s_unidU = new selectUnidades();
        /// <summary>
        /// Web-service client that posts the new produto_cad row in the web path.
        /// </summary>
        private classWebServiceRestFull.classWebEstruturas wEstruturas = new classWebServiceRestFull.classWebEstruturas();
        /// <summary>
        /// Set by _CriarPasta. In create mode it is the parent's id_prod for the produto_estrutura
        /// link; in rename mode it is the id_prod of the row being renamed. A desktop create passes
        /// it through Convert.ToInt32, so it must hold integer text.
        /// </summary>
        private string ID_PAI = "";

        public CriarPasta()
        {
            InitializeComponent();
            // Inicializar is async void, so the constructor returns before the unit list has
            // finished loading.
            Inicializar();
        }

        private async void Inicializar()
        {
            cbxUniUso.ItemsSource = await s_unidU.ListaUnidades(SharedVariables.apps.StrConn);
            edtNomePasta.SelectAll();
            edtNomePasta.Focus();
            // Makes Enter trigger btnSalvar_Click.
            btnSalvar.IsDefault = true;
        }

        /// <summary>
        /// Call this before the user saves. _Descricao is only displayed, while _ID_PAI drives the
        /// database writes. Clearing the selection forces the user to pick a unit, because
        /// btnSalvar_Click rejects index -1.
        /// </summary>
        public void _CriarPasta(string _ID_PAI, string _Descricao)
        {
            ID_PAI = _ID_PAI;
            edtPastaDestino.Text = _Descricao;
            cbxUniUso.SelectedIndex = -1;
        }

        /// <summary>
        /// Validates the name and unit, then either renames the row in ID_PAI or creates a folder
        /// through the web or the direct database path. Each failure sets DialogResult to false,
        /// which closes the dialog; success stores NomePasta and sets it to true.
        /// </summary>
        private async void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Only an exactly empty name is refused; a name made of spaces passes.
            if (edtNomePasta.Text.Equals(""))
            {
                MessageBox.Show("Você precisa fornecer um nome para está pasta!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (cbxUniUso.SelectedIndex == (-1))
            {
                MessageBox.Show("Você precisa fornecer uma unidade de uso para está pasta!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The selected item is wrapped in a list so the foreach casts it to classUnidade, and
            // a selected item of another type makes that cast throw. Sigla ends up as that unit's
            // sigla.
            string Sigla = ""; List<Object> Lista1 = new List<Object>(); Lista1.Add(cbxUniUso.SelectedItem);
            foreach (classUnidade c in Lista1) { Sigla = c.sigla; };

            // The label text picks the mode: when it reads "Nome Atual:" the dialog renames
            // instead of creating. Both unid_compra and unid_uso get the chosen unit.
            if (txtDestino.Text.Equals("Nome Atual:"))
            {
                // Single quotes are doubled in each value so they stay inside the SQL string
                // literals.
                string UPDATE = "update produto_cad set descricao ='" + edtNomePasta.Text.Replace("'", "''") + "', unid_compra='" + Sigla.Replace("'", "''") + "', unid_uso ='" + Sigla.Replace("'", "''") + "' where id_prod = '" + ID_PAI.Replace("'", "''") + "'";
                if (await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    SharedVariables.apps.UnidadeUso = Sigla;
                }
                else
                {
                    this.DialogResult = false;
                    return;
                }

                SharedVariables.apps.NomePasta = edtNomePasta.Text;
                this.DialogResult = true;
                return;
            }

            // The web path returns before any Npgsql connection in this method is opened.
            if (SharedVariables.apps.VersaoWeb)
            {
                bool Resultado = await webCriarPasta(Sigla);

                this.DialogResult = Resultado;
                return;
            }

            // IncSequanecia will hold the number this folder uses and autonum_qtd the target code
            // length; Mascara holds the prefix, then the full code.
            int autonum_qtd = 0; int IncSequanecia = 0; string Mascara = ""; string ID_Pasta = "";
            #region EncontrarProximoSequencial
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                try
                {
                    Conex1.Open();
                    string SQL = "";
                    // Group -1 holds the folder counter. Its num_sequencial is the last number
                    // used, so 1 is added to it.
                    SQL = "select * from produto_grupo g where g.id_grupo = -1";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (NpgsqlDataReader ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // If several rows match, the values of the last row read are
                                    // kept.
                                    IncSequanecia = ds1.GetInt32(ds1.GetOrdinal("num_sequencial")) + 1;
                                    autonum_qtd = ds1.GetInt32(ds1.GetOrdinal("autonum_qtd"));
                                    Mascara = ds1.GetString(ds1.GetOrdinal("mascara"));
                                }
                            }
                            else
                            {
                                // The reader and command are released before the group row is
                                // inserted; the row is then re-read over a separate connection,
                                // Conex3.
                                ds1.Close();
                                Cmd1.Dispose();

                                // First-use setup of group -1 with mask PASTA, code length 12 and
                                // counter 0, so the first folder gets number 1.
                                string INSERT = "insert into produto_grupo (id_grupo, descricao, mascara, unidade_padrao, contem_estrutura, mercgru_categoria, mercgru_contabil, usarnroserie, autonum_qtd,num_sequencial) values ('-1', 'ORGANIZAÇÃO POR PASTAS', 'PASTA', 'PC', 'T', '2','1','T','12','0')";
                                if (!await Update.ExcSql(SharedVariables.apps.StrConn, INSERT))
                                { this.DialogResult = false; return; }

                                #region Recente_Inserida
                                using (NpgsqlConnection Conex3 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                                {
                                    Conex3.Open();
                                    string SQL_Grupo = "select * from produto_grupo g where g.id_grupo = -1";
                                    using (NpgsqlCommand Cmd2 = new NpgsqlCommand(SQL_Grupo, Conex3))
                                    {
                                        NpgsqlDataReader ds2 = Cmd2.ExecuteReader();
                                        if (ds2.HasRows)
                                        {
                                            while (ds2.Read())
                                            {
                                                IncSequanecia = ds2.GetInt32(ds2.GetOrdinal("num_sequencial")) + 1;
                                                autonum_qtd = ds2.GetInt32(ds2.GetOrdinal("autonum_qtd"));
                                                Mascara = ds2.GetString(ds2.GetOrdinal("mascara"));
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        // Zeros go between the prefix and the number until the total reaches
                        // autonum_qtd. For example, PASTA with length 12 and number 1 starts at
                        // 5+1=6 characters, so six zeros are added, giving PASTA0000001. If prefix
                        // plus number already reach the length, nothing is added.
                        for (int i = 0; Mascara.Length + IncSequanecia.ToString().Length < autonum_qtd; i++)
                        {
                            Mascara += "0";
                        }
                        Mascara += IncSequanecia.ToString();
                        // The generated code is left in SharedVariables.apps.Mascara.
                        SharedVariables.apps.Mascara = Mascara;
                    }
                }
                catch (Exception)
                {
                    this.DialogResult = false;
                    return;
                }
                #endregion

                #region INSERIR NA PRODUTO_CAD
                using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex4.Open();
                    string INSERT = "insert into produto_cad (id_grupo, tipo_produto, codigo, descricao, desc_reduzida, situacao, id_marca, unid_compra, unid_uso, gerar_etiqueta, controlar_estoque, soma_estoque,forn_padrao, contem_estrutura) values (@id_grupo, @tipo_produto, @codigo, @descricao, @desc_reduzida, @situacao, @id_marca, @unid_compra, @unid_uso, @gerar_etiqueta, @controlar_estoque, @soma_estoque, @forn_padrao, @contem_estrutura )";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                    {
                        // The folder goes into group -1 with the generated code as codigo and the
                        // entered name as both descriptions; id_marca and forn_padrao stay NULL.
                        pgCom.Parameters.AddWithValue("id_grupo", -1);
                        pgCom.Parameters.AddWithValue("tipo_produto", 2);
                        pgCom.Parameters.AddWithValue("codigo", Mascara);
                        pgCom.Parameters.AddWithValue("descricao", edtNomePasta.Text);
                        pgCom.Parameters.AddWithValue("desc_reduzida", edtNomePasta.Text);
                        pgCom.Parameters.AddWithValue("situacao", "O");
                        pgCom.Parameters.AddWithValue("id_marca", DBNull.Value);
                        pgCom.Parameters.AddWithValue("unid_compra", Sigla);
                        pgCom.Parameters.AddWithValue("unid_uso", Sigla);
                        pgCom.Parameters.AddWithValue("gerar_etiqueta", false);
                        pgCom.Parameters.AddWithValue("controlar_estoque", false);
                        pgCom.Parameters.AddWithValue("soma_estoque", false);
                        pgCom.Parameters.AddWithValue("forn_padrao", DBNull.Value);
                        pgCom.Parameters.AddWithValue("contem_estrutura", true);
                        // On failure the full exception text is shown and the counter is left as
                        // it was, so the next attempt reuses the same number.
                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            this.DialogResult = false;
                            return;
                        }
                    }
                }
                #endregion

                #region Voltar O SEQUENCIAL
                // The counter is saved only after the product row exists. It stores the number
                // just used, so the next read adds 1 again.
                string UPDATE = "update produto_grupo set num_sequencial ='" + IncSequanecia.ToString() + "' where id_grupo = '-1'";
                if (!await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
                {
                    this.DialogResult = false;
                    return;
                }
                #endregion

                #region Retonar o ID INSERIDO
                using (NpgsqlConnection Conex6 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex6.Open();
                    // The new id is found by the generated code. If several rows share that code,
                    // the last one read is used; if none match, ID_Pasta stays empty.
                    string SQL_ID = "select id_prod from produto_cad p where p.codigo = '" + Mascara + "'";
                    using (NpgsqlCommand Cmd2 = new NpgsqlCommand(SQL_ID, Conex6))
                    {
                        using (NpgsqlDataReader ds2 = Cmd2.ExecuteReader())
                        {
                            if (ds2.HasRows)
                            {
                                while (ds2.Read())
                                {
                                    ID_Pasta = ds2.GetInt32(ds2.GetOrdinal("id_prod")).ToString();
                                    SharedVariables.apps.ID_Pasta = ID_Pasta;
                                }
                            }
                        }
                    }
                }
                #endregion

                #region CRIAR NA PRODUTO_ESTRUTURA
                using (NpgsqlConnection Conex4 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex4.Open();
                    // Links the new folder under ID_PAI with quantity 1 and the pasta flag set.
                    string INSERT = "insert into produto_estrutura (id_pai, id_prod, qtd, fim_validade, pasta) values (@id_pai, @id_prod, @qtd, '01.01.2117', 'T')";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex4))
                    {
                        // Both ids are text converted with Convert.ToInt32, which throws on
                        // non-numeric input.
                        pgCom.Parameters.AddWithValue("id_pai", Convert.ToInt32(ID_PAI));
                        pgCom.Parameters.AddWithValue("id_prod", Convert.ToInt32(ID_Pasta));
                        pgCom.Parameters.AddWithValue("qtd", 1);

                        try
                        {
                            pgCom.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                            this.DialogResult = false;
                            return;
                        }
                    }
                }
                #endregion
            }
            // Reached only when the create path completes every step.
            SharedVariables.apps.NomePasta = edtNomePasta.Text;
            this.DialogResult = true;
        }

        /// <summary>
        /// Web version of the create path. It reads the counter and posts the product through the
        /// web clients, but it creates the group, saves the counter and inserts the structure row
        /// with Update.ExcSql. It returns false at the first failing step and leaves the earlier
        /// steps in place.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> webCriarPasta(string Sigla)
        {
            string INSERT = "";
            int autonum_qtd = 0; int IncSequanecia = 0; string Mascara = ""; string ID_Pasta = "";

            #region EncontrarProximoSequencial
            List<classSequencialPasta> ListSequencialPasta;
            try
            {
                // An empty list means group -1 does not exist yet.
                ListSequencialPasta = await wProduto.SelectSequencialPasta();
                if (ListSequencialPasta.Count > 0)
                {
                    foreach (classSequencialPasta c in ListSequencialPasta)
                    {
                        IncSequanecia = c.num_sequencial + 1;
                        autonum_qtd = c.autonum_qtd;
                        Mascara = c.mascara;
                    }
                }
                else
                {
                    INSERT = "insert into produto_grupo (id_grupo, descricao, mascara, unidade_padrao, contem_estrutura, mercgru_categoria, mercgru_contabil, usarnroserie, autonum_qtd,num_sequencial) values ('-1', 'ORGANIZAÇÃO POR PASTAS', 'PASTA', 'PC', 'T', '2','1','T','12','0')";
                    if (!await Update.ExcSql(SharedVariables.apps.StrConn, INSERT))
                        return false;

                    #region Recente_Inserida

                    ListSequencialPasta = await wProduto.SelectSequencialPasta();
                    foreach (classSequencialPasta c in ListSequencialPasta)
                    {
                        IncSequanecia = c.num_sequencial + 1;
                        autonum_qtd = c.autonum_qtd;
                        Mascara = c.mascara;
                    }
                    #endregion
                }
                for (int i = 0; Mascara.Length + IncSequanecia.ToString().Length < autonum_qtd; i++)
                {
                    Mascara += "0";
                }
                Mascara += IncSequanecia.ToString();
                SharedVariables.apps.Mascara = Mascara;
            }
            catch (Exception)
            {
                return false;
            }
            #endregion

            #region INSERIR NA PRODUTO_CAD
            // Sends the row as a one-element JSON array. Every value is a string, booleans are T
            // or F, and the two NULL columns are the text null.
            string StrJson = "[{\"id_grupo\":\"-1\",\"tipo_produto\":\"2\",\"codigo\":\"" + Mascara +
                            "\",\"descricao\":\"" + edtNomePasta.Text + "\",\"desc_reduzida\":\"" + edtNomePasta.Text +
                            "\",\"situacao\":\"O\",\"id_marca\":\"null\",\"unid_compra\":\"" + Sigla +
                            "\",\"unid_uso\":\"" + Sigla + "\",\"gerar_etiqueta\":\"F\",\"controlar_estoque\":\"F\",\"soma_estoque\":\"F\",\"forn_padrao\":\"null\",\"contem_estrutura\":\"T\"}]";
            if (!await wEstruturas.CriarPasta(StrJson))
                return false;
            #endregion

            #region Voltar O SEQUENCIAL
            string UPDATE = "update produto_grupo set num_sequencial ='" + IncSequanecia.ToString() + "' where id_grupo = '-1'";
            if (!await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE))
            {
                return false;
            }
            #endregion

            #region Retonar o ID INSERIDO

            // The id comes back as a string and is stored as returned in
            // SharedVariables.apps.ID_Pasta.
            ID_Pasta = await wProduto.SelectIdProdByCodigo(Mascara);
            SharedVariables.apps.ID_Pasta = ID_Pasta;
            #endregion

            #region CRIAR NA PRODUTO_ESTRUTURA
            // Both ids are written as quoted text, and a null id becomes an empty string.
            INSERT = "insert into produto_estrutura (id_pai, id_prod, qtd, fim_validade, pasta) values ('" + (ID_PAI ?? "").Replace("'", "''") + "','" + (ID_Pasta ?? "").Replace("'", "''") + "','1', '01.01.2117', 'T')";
            if (!await Update.ExcSql(SharedVariables.apps.StrConn, INSERT))
                return false;
            #endregion
            // The name is stored here, so the caller only has to set DialogResult.
            SharedVariables.apps.NomePasta = edtNomePasta.Text;

            return true;
        }

        /// <summary>
        /// Setting DialogResult closes the dialog with false.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Gives the destination field focus once the window has loaded.
        /// </summary>
        private void TituloJanelaPasta_Loaded(object sender, RoutedEventArgs e)
        {
            edtPastaDestino.Focusable = true;
            edtPastaDestino.Focus();
        }

        private void TituloJanelaPasta_Closed(object sender, EventArgs e)
        {

        }
    }
}
