/*
 * Reads product groups from PostgreSQL and turns the rows into view-model objects. It can return
 * the full group list with photos, a group count, the highest group id, a lighter list with images
 * only, and monthly billing per group. In the billing result, small groups are merged into one
 * "OUTROS" entry and every entry gets a percentage. Only ListaGrupo has a web-mode branch; the
 * other methods always query the database through the connection string they are given. Each
 * method opens its own connection and writes into a public collection property, so those
 * properties hold the output of the latest call. Exceptions go to the shared helper, and when it
 * returns false they are emailed and shown in a message box.
 */
using EvreVik.classWebServiceRestFull;
using System;
using System.Data;
using Npgsql;
using System.Collections.ObjectModel;
using EvreVik.Email;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Linq;

namespace EvreVik.Selects
{
    public class SelectGrupoProduto
    {
        /// <summary>
        /// Shared decoder that turns stored photo bytes into a BitmapImage for both methods that
        /// load images.
        /// </summary>
        global::ViewModel.classFoto auxFoto = new global::ViewModel.classFoto();
        public ObservableCollection<ViewModel.classGrupoProd> ListGrupo { get; set; }
        public ObservableCollection<ViewModel.classGrupoPartFat> ListFaturamentoGrupo { get; set; }
        public ObservableCollection<ViewModel.ListGrupoComImagem> ListGruposProdComImagem { get; set; }
        /// <summary>
        /// Raised by the GrupoProd setter only when a different collection reference is assigned.
        /// </summary>
        public event PropertyChangedEventHandler ChangedGrupoProd;
        private App app = Application.Current as App;

        private EnviaEmailSSL email = new EnviaEmailSSL();
        private global::ViewModel.classAuxiliarTelas Aux = new global::ViewModel.classAuxiliarTelas();
        private ObservableCollection<ViewModel.classGrupoProd> myGrupoProd;
        public ObservableCollection<ViewModel.classGrupoProd> GrupoProd
        {
            get { return myGrupoProd; }
            set
            {
                // The comparison is by reference. Assigning the same instance, or changing items
                // inside the current collection, does not raise ChangedGrupoProd.
                if (value != myGrupoProd)
                {
                    myGrupoProd = value;
                    if (ChangedGrupoProd != null)
                        ChangedGrupoProd(this, new PropertyChangedEventArgs("GrupoProd"));
                }
            }
        }

        /// <summary>
        /// Busca is wrapped in % on both sides for a LIKE match on the description, so an empty
        /// string returns every group with id above 0. LIKE is case-sensitive in PostgreSQL: "ferr"
        /// matches "ferragens" but not "FERRAGENS".
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classGrupoProd>> ListaGrupo(string StrCnn, string Busca)
        {
            classWebGrupoProduto w_web = new classWebGrupoProduto();
            // In web mode the search text is not passed on; the web client returns its own group
            // list.
            if (SharedVariables.apps.VersaoWeb)
            {
                ListGrupo = new ObservableCollection<ViewModel.classGrupoProd>();
                ListGrupo = await w_web.ListaGrupo();
                return ListGrupo;
            }
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    ListGrupo = new ObservableCollection<ViewModel.classGrupoProd>();

                    // The LEFT JOIN keeps groups that have no photo row. Because mercgru_categoria
                    // must match a produto_class id, a group whose category is absent from that
                    // table is not listed. The id_grupo > 0 filter leaves out group 0.
                    string SQL = "select g.id_grupo, g.descricao, mascara, unidade_padrao, contem_estrutura," + 
                        "mercgru_categoria, mercgru_reajustarpreco, somar_calc_estoque, mercgru_contabil, permite_venda_pdv, autonum_qtd, c.tipo as classif, grupo_pai, caminho_des_prod, ext_arquivo, caminho_des_supri, ext_des_supri," +
                        "num_sequencial, ax_padrao, f.foto from  produto_class c, produto_grupo g LEFT JOIN produto_grupo_foto f ON g.id_grupo = f.id_grupo where g.id_grupo > 0 and g.mercgru_categoria = c.id and g.descricao like @busca  order by g.descricao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        Cmd1.Parameters.AddWithValue("busca", "%" + Busca + "%");
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Every row starts with the placeholder image, which is
                                    // replaced only when the foto column is not NULL.
                                    BitmapImage foto = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("foto")))
                                    {
                                        // Calling GetBytes with a null buffer returns the field
                                        // length. That length sizes the array before the second
                                        // call copies the bytes into it.
                                        long len = ds1.GetBytes(ds1.GetOrdinal("foto"), 0, null, 0, 0);
                                        var buffer = new byte[len];
                                        ds1.GetBytes(ds1.GetOrdinal("foto"), 0, buffer, 0, (int) len);
                                        foto = auxFoto.DecodificarFoto(buffer);
                                    }

                                    // The four path and extension columns map NULL to null rather
                                    // than to an empty string. All other columns are read directly
                                    // without a NULL check.
                                    ListGrupo.Add(new ViewModel.classGrupoProd(ds1.GetInt32(ds1.GetOrdinal("id_grupo")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                                ds1.GetString(ds1.GetOrdinal("mascara")), ds1.GetString(ds1.GetOrdinal("unidade_padrao")), ds1.GetBoolean(ds1.GetOrdinal("contem_estrutura")), 
                                                ds1.GetInt32(ds1.GetOrdinal("mercgru_categoria")), ds1.GetInt32(ds1.GetOrdinal("mercgru_contabil")), ds1.GetString(ds1.GetOrdinal("classif")),
                                                ds1.GetBoolean(ds1.GetOrdinal("permite_venda_pdv")), ds1.GetInt32(ds1.GetOrdinal("autonum_qtd")), ds1.GetBoolean(ds1.GetOrdinal("grupo_pai")),
                                                ds1.IsDBNull(ds1.GetOrdinal("caminho_des_prod")) ? null : ds1.GetString(ds1.GetOrdinal("caminho_des_prod")),
                                                ds1.IsDBNull(ds1.GetOrdinal("ext_arquivo")) ? null : ds1.GetString(ds1.GetOrdinal("ext_arquivo")),
                                                ds1.IsDBNull(ds1.GetOrdinal("caminho_des_supri")) ? null : ds1.GetString(ds1.GetOrdinal("caminho_des_supri")),
                                                ds1.IsDBNull(ds1.GetOrdinal("ext_des_supri")) ? null : ds1.GetString(ds1.GetOrdinal("ext_des_supri")),
                                                ds1.GetBoolean(ds1.GetOrdinal("somar_calc_estoque")), ds1.GetInt32(ds1.GetOrdinal("num_sequencial")), 
                                                ds1.GetInt32(ds1.GetOrdinal("ax_padrao")), foto ) );
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectGrupoProduto - ListaGrupo()", Ex.ToString());
                        MessageBox.Show("SelectGrupoProduto - ListaGrupo()" + "\r\n\r\n" + Ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // ListGrupo is recreated only after Open succeeds. If the connection cannot be opened,
            // the method returns whatever ListGrupo held before.
            return ListGrupo;
        }

        /// <summary>
        /// Returns the row count of produto_grupo minus one: a table with 5 rows yields 4, and a
        /// single row yields 0. It returns 0 when the query fails.
        /// </summary>
        public async Task<int> JaTemGrupo(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "select count(*) as grupos from produto_grupo; ";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                // As a side effect, this call replaces ListGrupo with an empty
                                // collection.
                                ListGrupo = new ObservableCollection<ViewModel.classGrupoProd>();
                                while (ds1.Read())
                                    return ds1.GetInt32(ds1.GetOrdinal("grupos")) - 1;
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectGrupoProduto - JaTemGrupo()", Ex.ToString());
                        MessageBox.Show("SelectGrupoProduto - JaTemGrupo()" + "\r\n\r\n" + Ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // count(*) always yields one row, so this line is reached only after a caught
            // exception or when the reader unexpectedly has no rows.
            return 0;
        }

        /// <summary>
        /// Sums the net value (valor_total - vdesc) per group. Only invoices from the given year
        /// and month with status 'T' and tem_pagamento true are counted, and items whose
        /// valor_total is not positive are skipped. Rows arrive sorted by value, highest first.
        /// </summary>
        public async Task<ObservableCollection<ViewModel.classGrupoPartFat>> BuscaFaturamentoGrupo(string StrCnn, int Anos, int Mes, int ValorAgrupar)
        {
            decimal ValorAgrupado = 0;
            classWebGrupoProduto w_web = new classWebGrupoProduto();

            ListFaturamentoGrupo = new ObservableCollection<ViewModel.classGrupoPartFat>();

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "select p.id_grupo, g.descricao, sum(np.valor_total - np.vdesc) as valor from nfe_produtos np, produto_cad p, produto_grupo g, nfe_cabecalho n " +
                        " where n.id = np.id_nfe and np.id_prod = p.id_prod and p.id_grupo = g.id_grupo and np.valor_total > 0 and n.status = 'T' and n.tem_pagamento = true " +
                        " and EXTRACT(YEAR from n.data_emissao) = " + Anos.ToString() + " and EXTRACT(MONTH from n.data_emissao) = " + Mes.ToString() +
                        " GROUP BY p.id_grupo, g.descricao order by valor desc ";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    // Groups whose total is at or below ValorAgrupar are
                                    // accumulated rather than listed. For example, with
                                    // ValorAgrupar 100 and group totals 500, 80 and 20, only the
                                    // 500 group is listed and ValorAgrupado becomes 100.
                                    if (ValorAgrupar >= ds1.GetDouble(ds1.GetOrdinal("valor")))
                                    {
                                        ValorAgrupado = (ValorAgrupado + ds1.GetDecimal(ds1.GetOrdinal("valor")));
                                    }
                                    else
                                    {
                                        ListFaturamentoGrupo.Add(new ViewModel.classGrupoPartFat(ds1.GetInt32(ds1.GetOrdinal("id_grupo")), ds1.GetString(ds1.GetOrdinal("descricao")),
                                                        ds1.GetDecimal(ds1.GetOrdinal("valor")), 0, 0));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectGrupoProduto - BuscaFaturamentoGrupo()", Ex.ToString());
                        MessageBox.Show("SelectGrupoProduto - BuscaFaturamentoGrupo()" + "\r\n\r\n" + Ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Total includes both the listed values and the accumulated ones, so the listed
            // percentages plus OUTROS add up to 100. Continuing the example: Total is 600, the
            // listed group gets 500*100/600 ≈ 83.33 and OUTROS ≈ 16.67.
            decimal Total = ListFaturamentoGrupo.Sum(x => x.valor) + ValorAgrupado;
            // Percentages are filled in only after the reader closes, because Total is not known
            // until every row has been seen.
            foreach (var y in ListFaturamentoGrupo)
            {
                y.totalFat = Total;
                y.vPorcent = (y.valor * (decimal) 100.00) / Total;
            }
            // OUTROS uses group id 0 and is appended after the sorted groups. It is added only
            // when some group fell at or under the threshold and the accumulated sum is positive.
            if (ValorAgrupado > 0)
            {
                decimal Perc = ((ValorAgrupado * (decimal)100.00) / Total);
                ListFaturamentoGrupo.Add(new ViewModel.classGrupoPartFat(0, "OUTROS", ValorAgrupado, Total, Perc));
            }
            return ListFaturamentoGrupo;
        }

        /// <summary>
        /// Returns the highest id_grupo. It returns 0 when the table is empty, because Max yields
        /// NULL there, and also when the query fails.
        /// </summary>
        public async Task<int> MaxIdGrupo(string StrCnn)
        {
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrCnn))
            {
                try
                {
                    Conex1.Open();

                    string SQL = "select Max(id_grupo) as id_grupo from produto_grupo; ";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(SQL, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    int id_grupo = 0;
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("id_grupo")))
                                        id_grupo = ds1.GetInt32(ds1.GetOrdinal("id_grupo"));
                                    return id_grupo;
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex)
                {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectGrupoProduto - MaxIdGrupo()", Ex.ToString());
                        MessageBox.Show("SelectGrupoProduto - MaxIdGrupo()" + "\r\n\r\n" + Ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// A synchronous, lighter version of ListaGrupo that reads only id, description and photo.
        /// With no category join, every group above id 0 is listed whatever its category. Photos
        /// use the same placeholder and decoding as ListaGrupo.
        /// </summary>
        public ObservableCollection<ViewModel.ListGrupoComImagem> SelectGrupoComImagem(string StrConn)
        {
            ListGruposProdComImagem = new ObservableCollection<ViewModel.ListGrupoComImagem>();
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(StrConn)) {
                try
                {
                    Conex1.Open();
                    string sql = "select g.id_grupo, g.descricao, f.foto from produto_grupo g LEFT JOIN produto_grupo_foto f ON g.id_grupo = f.id_grupo where g.id_grupo > 0 order by g.descricao";
                    using (NpgsqlCommand Cmd1 = new NpgsqlCommand(sql, Conex1))
                    {
                        using (var ds1 = Cmd1.ExecuteReader())
                        {
                            if (ds1.HasRows)
                            {
                                while (ds1.Read())
                                {
                                    BitmapImage foto = new BitmapImage(new Uri(@"/Icons;component/ImagensComum/semfoto.png", UriKind.RelativeOrAbsolute));
                                    if (!ds1.IsDBNull(ds1.GetOrdinal("foto")))
                                    {
                                        long len = ds1.GetBytes(ds1.GetOrdinal("foto"), 0, null, 0, 0);
                                        var buffer = new byte[len];
                                        ds1.GetBytes(ds1.GetOrdinal("foto"), 0, buffer, 0, (int)len);
                                        foto = auxFoto.DecodificarFoto(buffer);
                                    }
                                    ListGruposProdComImagem.Add(new ViewModel.ListGrupoComImagem(ds1.GetInt32(ds1.GetOrdinal("id_grupo")), ds1.GetString(ds1.GetOrdinal("descricao")), foto));
                                }
                            }
                        }
                    }
                }
                catch (Exception Ex) {
                    if (!Aux.MessagemErrosPostgres(Ex.ToString()))
                    {
                        email.EnviaErro("SelectGrupoProduto - SelectGrupoComImagem()", Ex.ToString());
                        MessageBox.Show("SelectGrupoProduto - SelectGrupoComImagem()" + "\r\n\r\n" + Ex.ToString(), "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // The collection is created before the connection opens, so it is never null. After an
            // error, whatever rows were already added are returned.
            return ListGruposProdComImagem;
        }
    }
}
