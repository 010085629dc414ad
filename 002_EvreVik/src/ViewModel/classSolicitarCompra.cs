/*
 * Adds a product to a purchase order for a supplier, creating the order when needed.
 * SolicitarCompra resolves the supplier, or clifor -1 when none is given, reuses an open order or
 * inserts one with InsertOrdem, and raises the product's purchase quantity to at least the
 * requested amount. It then either increases the quantity of a line already on the order or adds a
 * new line with InsertProduto. Both insert methods follow SharedVariables.apps.VersaoWeb: the web
 * build posts a string from the matching CriaStringJSon method, the local build runs a
 * parameterised Npgsql insert that returns the new id. Failures come back as 0 or false.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.classWebServiceRestFull;
using Npgsql;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class classSolicitarCompra
    {
        private App app = Application.Current as App;

        private ClassUpdate Update = new ClassUpdate();

        private EnviaEmailSSL e_email = new EnviaEmailSSL();
        SelectOrdemCompra sOrdem = new SelectOrdemCompra();
        classWebOrdemCompra wOrdem = new classWebOrdemCompra();
        classAuxiliarTelas Aux = new classAuxiliarTelas();

        /// <summary>
        /// Returns true when the product line was updated or inserted, and false when no order
        /// could be created or the line insert returned 0. A forn_padrao of 0 or less means there
        /// is no default supplier.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SolicitarCompra(int forn_padrao, int id_produto, decimal QtdCompra)
        {
            System.Collections.Generic.List<InsertUpdateOrdem> ListInsertUpdateOrdem = new System.Collections.Generic.List<InsertUpdateOrdem>();
            if (forn_padrao > 0)
            {
                // ListaAuxDadosFornecedor fills sOrdem.ListAuxDadosFornecedor, which is read right
                // after; each of its rows becomes one order entry with fase "1".
                await sOrdem.ListaAuxDadosFornecedor(SharedVariables.apps.StrConn, forn_padrao);

                foreach (classDadosAuxFornecedor c in sOrdem.ListAuxDadosFornecedor)
                {
                    ListInsertUpdateOrdem.Add(new InsertUpdateOrdem(c.id_clifor, c.id_prazopagamento, "1", c.default_pagtofrete, SharedVariables.apps.id_user, "",
                                                                    c.transportadorpadrao, c.id_email));
                }
            }
            else
            {
                // Without a default supplier the request is filed under clifor -1, which is first
                // flagged cad_fornecedor = 'T'; the zeros in its entry become NULL columns in
                // InsertOrdem.
                await Update.ExcSql(SharedVariables.apps.StrConn, "update clifor set cad_fornecedor = 'T' where id_clifor ='-1'");
                ListInsertUpdateOrdem.Add(new InsertUpdateOrdem(-1, 0, "1", 0, SharedVariables.apps.id_user, "", 0, 0));
                forn_padrao = -1;
            }


            // An order returned by VerificaSeTemOrdemEmDigitacao is reused so repeated requests
            // collect on one order; 0 means there is none and a new one is inserted.
            int IdOrdem = await sOrdem.VerificaSeTemOrdemEmDigitacao(SharedVariables.apps.StrConn, forn_padrao);
            if (IdOrdem == 0)
            {
                IdOrdem = await InsertOrdem(ListInsertUpdateOrdem);
                if (IdOrdem == 0) return false;
            }
            // ListaProdFornecedor fills sOrdem.ListProdFornecedor; its rows are changed in place
            // below and later passed to InsertProduto, so the raised quantity is the one that gets
            // inserted.
            await sOrdem.ListaProdFornecedor(SharedVariables.apps.StrConn, forn_padrao, id_produto);
            // Uses the same choice InsertProduto makes: with exactly one default-supplier row that
            // row is adjusted, otherwise only the first row. For example, qtd_min_compra 10 with
            // QtdCompra 4 keeps 10, while QtdCompra 25 makes it 25.
            if (sOrdem.ListProdFornecedor.Where(x => x.forne_padrao).Count() == 1)
            {
                foreach (classAuxProdForn c in sOrdem.ListProdFornecedor.Where(x => x.forne_padrao))
                {
                    if (c.qtd_min_compra < QtdCompra)
                        c.qtd_min_compra = QtdCompra;
                }
            }
            else
            {
                foreach (classAuxProdForn c in sOrdem.ListProdFornecedor)
                {
                    if (c.qtd_min_compra < QtdCompra)
                        c.qtd_min_compra = QtdCompra;
                    break;
                }
            }
            // If the product is already on the order, its quantity grows by QtdCompra itself, not
            // by the raised minimum; the decimal comma is swapped for a dot and the values are
            // spliced into the SQL text.
            decimal QTD = await sOrdem.VerificaSeJaTemProduto(SharedVariables.apps.StrConn, IdOrdem, id_produto);
            if (QTD > 0)
            {
                return await Update.ExcSql(SharedVariables.apps.StrConn, "update pedido_prod_fornec set qtd = qtd + '" + Aux.ReplaceVirgula(QtdCompra.ToString()) + "', id_user ='" + SharedVariables.apps.id_user.ToString() + "' where id_ordem ='" + IdOrdem.ToString() + "' and id_prod = '" + id_produto.ToString() + "';");
            }
            else
            {
                // A returned id above 0 means the line was stored.
                if (await InsertProduto(sOrdem.ListProdFornecedor, IdOrdem) > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates an order header and returns its id_ordem, or 0 on failure. The web build sends
        /// the JSON from CriaStringJSonOrdem, and the local build binds the list's values onto one
        /// INSERT ... RETURNING command.
        /// </summary>
        public async Task<int> InsertOrdem(System.Collections.Generic.List<InsertUpdateOrdem> LISTA)
        {
            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrdem.InsertOrdem(CriaStringJSonOrdem(LISTA));
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                string INSERT = "insert into pedido_fornecedor (id_clifor, id_prazo_pag, fase, tipo_frete, id_user, ped_obs, id_transp, id_email) values (@id_clifor, @id_prazo_pag, @fase, @tipo_frete, @id_user, @ped_obs, @id_transp, @id_email) returning id_ordem";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    // Parameters are added for each entry on the same command, which runs once
                    // after the loop; zero ids and an empty ped_obs are stored as NULL.
                    foreach (InsertUpdateOrdem c in LISTA)
                    {
                        pgCom.Parameters.AddWithValue("id_clifor", c.id_clifor);
                        if (c.id_prazo_pag == 0) pgCom.Parameters.AddWithValue("id_prazo_pag", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("id_prazo_pag", c.id_prazo_pag);

                        // fase is always bound as 1 here, whatever value the entry holds.
                        pgCom.Parameters.AddWithValue("fase", 1);

                        if (c.tipo_frete == 0) pgCom.Parameters.AddWithValue("tipo_frete", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("tipo_frete", c.tipo_frete);

                        pgCom.Parameters.AddWithValue("id_user", c.id_user);

                        if (c.ped_obs.Equals("")) pgCom.Parameters.AddWithValue("ped_obs", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("ped_obs", c.ped_obs.Trim());

                        if (c.id_transp == 0) pgCom.Parameters.AddWithValue("id_transp", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("id_transp", c.id_transp);

                        if (c.id_email == 0) pgCom.Parameters.AddWithValue("id_email", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("id_email", c.id_email);
                    }

                    try
                    {
                        return Convert.ToInt32(pgCom.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        // When Aux.MessagemErrosPostgres returns false the error is also e-mailed
                        // and its message shown; in every case 0 is returned, which makes
                        // SolicitarCompra return false.
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            e_email.EnviaErro("classSolicitarCompra -InsertOrdem(List<InsertUpdateOrdem> LISTA)", ex.ToString());
                                                            MessageBox.Show(ex.Message);
                        }
                        return 0;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the order payload as a one-element JSON array by concatenation. Numbers are
        /// quoted as strings and a zero id becomes the quoted text "null"; fase and ped_obs are
        /// escaped through JsonConvert.ToString, with empty values also sent as "null". Each pass
        /// overwrites NOVO, so the array describes the last list entry, and an exception gives "".
        /// </summary>
        public string CriaStringJSonOrdem(System.Collections.Generic.List<InsertUpdateOrdem> ListaOrdem)
        {
            string NOVO = "";

            try
            {
                foreach (InsertUpdateOrdem c in ListaOrdem)

                    NOVO = "[{\"id_clifor\":\"" + c.id_clifor.ToString() + "\",\"id_prazo_pag\":\"" + (c.id_prazo_pag == 0 ? "null" : c.id_prazo_pag.ToString()) +
                                             "\",\"fase\":" + Newtonsoft.Json.JsonConvert.ToString(String.IsNullOrEmpty(c.fase) ? "null" : c.fase) +
                                             ",\"tipo_frete\":\"" + (c.tipo_frete == 0 ? "null" : c.tipo_frete.ToString()) +
                                             "\",\"id_user\":\"" + c.id_user.ToString() +
                                             "\",\"ped_obs\":" + Newtonsoft.Json.JsonConvert.ToString(String.IsNullOrEmpty(c.ped_obs) ? "null" : c.ped_obs) +
                                             ",\"id_transp\":\"" + (c.id_transp == 0 ? "null" : c.id_transp.ToString()) +
                                             "\",\"id_email\":\"" + (c.id_email == 0 ? "null" : c.id_email.ToString()) + "\"}]";

                return NOVO;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Returns the JSON for the first product only, because the loop returns on its first pass;
        /// an empty list gives "". Decimal commas become dots and vlr_total is vlr_padrao_compra
        /// times qtd_min_compra, so 12,50 times 4 is sent as "50.00". data_entrega comes from the
        /// row, with slashes turned into dots.
        /// </summary>
        public string CriaStringJSonProduto(System.Collections.Generic.List<classAuxProdForn> ListaProduto, int id_ordem)
        {
            string NOVO = "";

            try
            {
                foreach (classAuxProdForn c in ListaProduto)
                {
                    NOVO = "[{\"id_ordem\":\"" + id_ordem.ToString() + "\",\"id_prod\":\"" + c.id_prod.ToString() + "\",\"cod_fornecedor\":" + Newtonsoft.Json.JsonConvert.ToString(String.IsNullOrEmpty(c.cod_fornecedor) ? "null" : c.cod_fornecedor) +
                                            ",\"qtd\":\"" + c.qtd_min_compra.ToString().Replace(",",".") + "\",\"vlr_unit\":\"" + c.vlr_padrao_compra.ToString().Replace(",", ".") + "\",\"vlr_desc\":\"" + c.vlr_desc.ToString().Replace(",", ".") +
                                            "\",\"vlr_total\":\"" + (c.vlr_padrao_compra*c.qtd_min_compra).ToString().Replace(",", ".") + "\",\"id_user\":\"" + SharedVariables.apps.id_user.ToString() + 
                                            "\",\"data_entrega\":\"" + c.data_entrega.ToShortDateString().Replace("/", ".") + "\"}]";

                    return NOVO;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            return "";
        }

        /// <summary>
        /// Inserts one order line and returns its new id, or 0 on failure. When exactly one row is
        /// flagged forne_padrao only that row is kept, otherwise the whole list is kept; both paths
        /// then use only the first kept row. An empty obs is stored as NULL.
        /// </summary>
        public async Task<int> InsertProduto(ObservableCollection<classAuxProdForn> ListaProduto, int id_ordem, string obs="")
        {
            System.Collections.Generic.List<classAuxProdForn> nListaProduto = new System.Collections.Generic.List<classAuxProdForn>();
            if (ListaProduto.Where(x => x.forne_padrao).Count() == 1)
                nListaProduto = ListaProduto.Where(x => x.forne_padrao).ToList();
            else
            {
                nListaProduto = ListaProduto.ToList();
            }

            if (SharedVariables.apps.VersaoWeb)
            {
                return await wOrdem.InsertProduto(CriaStringJSonProduto(nListaProduto, id_ordem));
            }

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                // In this path vlr_desc is fixed at '0', while the JSON path sends the row's
                // vlr_desc; vlr_total is computed the same way in both paths.
                string INSERT = "insert into pedido_prod_fornec (id_ordem, id_prod, cod_fornecedor, qtd, vlr_unit, vlr_desc, vlr_total, data_entrega, id_user, obs ) values (@id_ordem, @id_prod, @cod_fornecedor, @qtd, @vlr_unit, '0', @vlr_total, @data_entrega, @id_user, @obs ) returning id";
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    foreach (classAuxProdForn c in nListaProduto)
                    {
                        pgCom.Parameters.AddWithValue("id_ordem", id_ordem);
                        pgCom.Parameters.AddWithValue("id_prod", c.id_prod);

                        if (string.IsNullOrEmpty(c.cod_fornecedor)) pgCom.Parameters.AddWithValue("cod_fornecedor", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("cod_fornecedor", c.cod_fornecedor);

                        if (string.IsNullOrEmpty(obs)) pgCom.Parameters.AddWithValue("obs", DBNull.Value);
                        else pgCom.Parameters.AddWithValue("obs", obs);

                        pgCom.Parameters.AddWithValue("qtd", c.qtd_min_compra);
                        pgCom.Parameters.AddWithValue("vlr_unit", c.vlr_padrao_compra);
                        pgCom.Parameters.AddWithValue("vlr_total", (c.qtd_min_compra * c.vlr_padrao_compra));

                        // The delivery date counts from now: D adds prazo_entrega days, S adds
                        // weeks of 7 days and M adds months of 30 days, so prazo_entrega 2 with S
                        // gives now plus 14 days; an empty tipo_prazo stores NULL.
                        if (!String.IsNullOrEmpty(c.tipo_prazo))
                            switch (c.tipo_prazo)
                            {
                                case "D":
                                    pgCom.Parameters.AddWithValue("data_entrega", DateTime.Now.AddDays(c.prazo_entrega));
                                    break;
                                case "S":
                                    pgCom.Parameters.AddWithValue("data_entrega", DateTime.Now.AddDays(c.prazo_entrega * 7));
                                    break;
                                case "M":
                                    pgCom.Parameters.AddWithValue("data_entrega", DateTime.Now.AddDays(c.prazo_entrega * 30));
                                    break;
                            }

                        else
                        {
                            pgCom.Parameters.AddWithValue("data_entrega", DBNull.Value);
                        }

                        pgCom.Parameters.AddWithValue("id_user", SharedVariables.apps.id_user);
                        // The loop stops after binding the first row, so each call inserts one
                        // line.
                        break;
                    }

                    try
                    {
                        return Convert.ToInt32(pgCom.ExecuteScalar());
                    }
                    catch (Exception ex)
                    {
                        // Errors are handled as in InsertOrdem; the returned 0 tells
                        // SolicitarCompra that nothing was stored.
                        if (Aux.MessagemErrosPostgres(ex.ToString()) == false)
                        {
                            e_email.EnviaErro("classSolicitarCompra - InsertProduto()", ex.ToString());
                                                            MessageBox.Show(ex.Message);
                        }
                        return 0;
                    }
                }
            }
        }
    }
}
