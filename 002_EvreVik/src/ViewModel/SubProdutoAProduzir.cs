/*
 * Builds the list of sub-products that must be produced under a parent product, and separately
 * writes auxiliary production lines to an order. Nivel_1 through Nivel_10 form a fixed chain of
 * ten levels. Each level reads the components of one parent and keeps the non-phantom rows that
 * have their own structure and ax_padrao 3, stamping them with its level number. It then calls the
 * next level for each component with a structure and merges the returned items into its own list.
 * The fields adiconar and Sumerizar are shared by every level: only Nivel_1 sets Sumerizar, and
 * with it on, entries with the same id_prod collapse into one whose qtd is the sum. FazInsertPA is
 * not called by the walk and writes one row to pedido_prod_cliente per call.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// Apart from the flag fields, the instance keeps no walk state: every Nivel_ call creates its
    /// own loader and its own result list and hands that list back to its caller.
    /// </summary>
    public class SubProdutoAProduzir
    {
        /// <summary>
        /// Add-or-merge decision for the row being examined. Every level sets it to true, clears it
        /// when an existing entry with the same id_prod absorbs the row's quantity, and reads it
        /// before adding. There is no await between the write and the read, so deeper levels that
        /// overwrite this shared field during a recursive await never change a decision already
        /// made.
        /// </summary>
        bool adiconar = false;
        /// <summary>
        /// Summarize switch read by every level. Only Nivel_1 assigns it, from its sumerizar
        /// argument. It starts as true, so a deeper level called on its own before any Nivel_1 call
        /// summarizes; after that it uses the value from the most recent Nivel_1 call on this
        /// instance.
        /// </summary>
        bool Sumerizar = true;
        private App app = Application.Current as App;

        /// <summary>
        /// Inserts one auxiliary production line for an order. id_ordem is written to the id_pedido
        /// column, producao_auxiliar is fixed to true in the SQL text, and cod_cliente is always
        /// NULL. Unlike the Nivel_ methods, it takes no connection string and opens its own
        /// connection from SharedVariables.apps.StrConn. Errors raised by the insert itself are
        /// shown to the user and not rethrown, so the caller gets no sign of whether the row was
        /// written.
        /// </summary>
        public void FazInsertPA(int id_ordem, int ax_padrao, int id_prod_pai, int id_produto,
            decimal qtd, decimal qtd_produzida, string obs_produto, DateTime data_entrega)
        {
           
            // Values go in through named parameters. The column list and the VALUES list must stay
            // in the same order, with the literal true sitting between @ax_padrao and @obs_produto
            // to fill producao_auxiliar.
            String strSQL = "insert into pedido_prod_cliente (id_pedido, id_prod_pai, id_prod, cod_cliente, qtd," +
                " qtd_produzida, ax_padrao, producao_auxiliar, obs_produto, data_entrega) " +
                " values" +
                " (@id_pedido, @id_prod_pai, @id_prod, @cod_cliente, @qtd," +
                " @qtd_produzida, @ax_padrao, true, @obs_produto, @data_entrega)";

            // The using blocks dispose the command and close the connection on every exit,
            // including the path through the catch below.
            using (NpgsqlConnection conn = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                // Open is outside the try, so a failure to connect throws to the caller instead of
                // showing a message box.
                conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(strSQL, conn))
                {
                    // The names are given without the @ prefix; Npgsql matches them to the
                    // @id_pedido and other placeholders in the SQL text.
                    cmd.Parameters.AddWithValue("id_pedido", id_ordem);
                    cmd.Parameters.AddWithValue("id_prod_pai", id_prod_pai);
                    cmd.Parameters.AddWithValue("id_prod", id_produto);
                    // DBNull.Value writes SQL NULL into cod_cliente, so these lines are never tied
                    // to a customer code.
                    cmd.Parameters.AddWithValue("cod_cliente", DBNull.Value);
                    cmd.Parameters.AddWithValue("qtd", qtd);
                    cmd.Parameters.AddWithValue("qtd_produzida", qtd_produzida);
                    cmd.Parameters.AddWithValue("ax_padrao", ax_padrao);
                    cmd.Parameters.AddWithValue("obs_produto", obs_produto);
                    cmd.Parameters.AddWithValue("data_entrega", data_entrega);
                    try
                    {
                        // The affected-row count is not read; a single VALUES tuple inserts at
                        // most one row.
                        cmd.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        // ex.ToString() shows the exception message together with its stack trace,
                        // and the method then returns normally.
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Entry point of the walk: it sets Sumerizar for the whole chain, lists the direct
        /// components of ID_PAI, adds the qualifying ones stamped 1, and folds in what Nivel_2
        /// returns for each component with a structure. Example: P has A (qtd 2, structure,
        /// ax_padrao 3) and B (qtd 1, no structure), and A has C (qtd 4, qualifying). The result is
        /// A at level 1 with qtd 2 followed by C at level 2 with qtd 4. B is neither listed nor
        /// walked.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_1(String StrConn, int ID_PAI, bool sumerizar, int id_ordem)
        {
            // Each call gets a new SelectEstruturas, so this level's ListComposicao is not
            // replaced while the deeper levels it awaits load their own lists.
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            // Starts empty, so a parent with no components returns an empty list and runs no
            // further queries.
            List<classEstrutura> addItens = new List<classEstrutura>();
            // Assigned before the first await, so every level reached from this call reads the
            // caller's choice.
            Sumerizar = sumerizar;

            // Loads the components of the parent into s_Estrutura.ListComposicao, passing the id
            // as text; the list is read only after this await completes.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            // Rows are handled in the order ListaComposicao supplies them, and each row's subtree
            // is merged before the next row is read. That order decides which entry comes first
            // and so absorbs later duplicates.
            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // A phantom row does not become an entry here, and it also adds no quantity to an
                // existing entry with the same id_prod.
                if (classEstrutura.item_fantasma != true)
                {
                    // A new entry is assumed until the scan below finds one with the same id_prod.
                    adiconar = true;
                    // With summarizing off the scan is skipped, and each qualifying row gets its
                    // own entry even when id_prod repeats.
                    if (Sumerizar == true)
                    {
                        // The scan does not stop at the first match. With summarizing on, entries
                        // are created only when no match exists, so the list holds at most one
                        // entry per id_prod and at most one is updated. Each row scans the whole
                        // list.
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Example: an entry for product 50 with qtd 2 meets another row of
                                // product 50 with qtd 3. The entry becomes 5 and no second entry
                                // is made. The sum happens before the structure and ax_padrao
                                // test, and quantities are added as read, with no multiplication
                                // by the parent's qtd.
                                item.qtd = classEstrutura.qtd + item.qtd;

                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura, são itens A produzir 
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Only rows that have their own structure and ax_padrao 3 become
                            // entries. The entry is a new object, so later merges change it and
                            // not the row held by the loader. The argument after localizador
                            // receives 1, the level stamp that the merge code below reads back as
                            // nivel.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 1, classEstrutura.ax_padrao, 
                                classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // The descent test matches the add test but ignores item_fantasma, and it also
                // runs for rows that were merged above. If A is listed twice with qtd 1 and 2 and
                // has a child C with qtd 4, A's subtree is walked twice: A ends at 3 and C at 8.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    // Awaited one component at a time, so the walk is sequential and runs one
                    // composition query for each node with a structure that it reaches.
                    var myNivel = await Nivel_2(StrConn, classEstrutura.id_prod);
                    // Returned items already carry their own level stamps, from 2 to 10, and keep
                    // them when copied here.
                    foreach (classEstrutura item in myNivel)
                    {
                        // Items coming back from the deeper level are kept even when the row here
                        // is phantom. The test reads the returned item, which already passed its
                        // own phantom test one level down. A phantom row that has a structure is
                        // still walked by the check above, and what it returns is kept here.
                        if (item.item_fantasma != true)
                        {
                            // Returned items go through the same add-or-merge decision as direct
                            // rows. A deeper item can therefore absorb, or be absorbed by, a
                            // direct component with the same id_prod.
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                // Summarizing is done again here even though Nivel_2 already
                                // summarized its own list, because items from different subtrees
                                // can share an id_prod.
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Merging keeps the stamp of whichever entry came first. A
                                        // level-2 item absorbed into a level-1 entry shows only as
                                        // extra quantity on the level-1 entry.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Unlike the direct-row copy, this one passes item.nivel and
                                    // so keeps the level at which the item was found.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Entries are copies made at this level, so the caller may change them without
            // touching the objects the deeper levels built.
            return addItens;
        }

        /// <summary>
        /// Same pass as Nivel_1, one level down: it lists the components of ID_PAI, stamps
        /// qualifying rows with 2 and merges what Nivel_3 returns. It takes no summarize argument
        /// and reads the shared field. The list it returns is merged again by Nivel_1.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_2(String StrConn, int ID_PAI)
        {
            // This level's own loader, so its component list stays in place while Nivel_3 loads
            // others.
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Called once for each component at level 1 that has a structure, and again each time
            // such a product appears as another row.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Phantom components at this depth add nothing themselves and merge no quantity.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    // Summarizing here applies only to this level's list; Nivel_1 repeats the
                    // merge when it folds this list into its own.
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Both quantities are read from the component rows of this one
                                // parent, so a duplicate here means the same product listed twice
                                // under it.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }

                    //Entrar em todos os itens que nao sao umitario, tem estrutura, são itens A produzir 
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Stamp 2 goes in the argument position that the merge code reads back
                            // as nivel.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, 
                                classEstrutura.localizador, 2, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // A component with a structure is walked into Nivel_3 even when it is phantom or
                // was merged above.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    var myNivel = await Nivel_3(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Example: an entry for product 70 with qtd 1 and a
                                        // returned product 70 with qtd 4 give one entry of qtd 5,
                                        // which keeps the stamp of the entry made first.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // The copy carries item.nivel, so items found at level 3 or
                                    // deeper keep their own stamp.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_1 with entries stamped 2 or deeper.
            return addItens;
        }

        /// <summary>
        /// Third level: it stamps 3 on qualifying components of ID_PAI, descends into Nivel_4, and
        /// merges the result by the same rules as the levels above.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_3(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // One query per call, for the components of ID_PAI only.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // The phantom test applies only to whether this row is added or merged, not to
                // whether its subtree is walked.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    // The flag was fixed by Nivel_1 before any level ran, so every level of one
                    // walk makes the same choice.
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Adds the raw row quantity; the qtd of the level-2 parent has no
                                // effect on it.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }

                    //Entrar em todos os itens que nao sao umitario, tem estrutura, são itens A produzir 
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Stamp 3 marks entries created from this level's own rows.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 3, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // The descent test repeats the add test without the phantom check.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    // This call and all levels below it finish before the next component at this
                    // level is read.
                    var myNivel = await Nivel_4(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // A returned item merges into the entry made first for
                                        // that id_prod, whether that entry came from a row here or
                                        // from an earlier subtree.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Keeps item.nivel, so items from levels 4 to 10 keep their
                                    // stamps on the way up.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_2, which merges it again by id_prod.
            return addItens;
        }


        /// <summary>
        /// Fourth level: it stamps 4, descends into Nivel_5, and merges what comes back by the same
        /// add-or-merge rules.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_4(String StrConn, int ID_PAI)
        {
            // This level's own loader; the shared fields are the only state it has in common with
            // the other levels.
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product passed down by Nivel_3.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Non-phantom rows alone are added or merged here.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    // With summarizing off, each qualifying row and each returned item gets its
                    // own entry, so the same product may appear several times.
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // With summarizing on, only one entry can match, so the quantity
                                // is added once.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 4.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 4, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // Walks into Nivel_5 for every component with a structure and ax_padrao 3.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    var myNivel = await Nivel_5(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Returned quantity is added to the entry made first; the
                                        // returned copy is then dropped.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Copies keep the deeper stamp from item.nivel.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, 
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_3 with entries stamped 4 or deeper.
            return addItens;
        }

        /// <summary>
        /// Fifth level: it stamps 5, descends into Nivel_6, and merges by the same rules.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_5(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product handed down by Nivel_4.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Phantom rows here are skipped for the list but not for descent.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    // Reads the shared flag; nothing below Nivel_1 changes it.
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Example: rows of product 90 with qtd 1 and qtd 1 under this
                                // parent give one entry of qtd 2.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 5.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 5, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // The descent test uses only contem_estrutura and ax_padrao.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    // Nivel_6 returns items stamped 6 or deeper.
                    var myNivel = await Nivel_6(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The merge uses the same id_prod match as for direct
                                        // rows.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Copies keep item.nivel from the deeper levels.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_4.
            return addItens;
        }


        /// <summary>
        /// Level 6: stamps 6 on the rows it reads and merges what Nivel_7 returns. A phantom row
        /// here is still walked, and its results are kept.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_6(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product handed down by Nivel_5.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Only non-phantom rows are added or merged.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Adds the row's qtd to the entry already in the list for that
                                // product.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Stamp 6 goes in the argument position read back as nivel.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 6, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    // Each qualifying component is walked through Nivel_7 and down to Nivel_10
                    // before the next one is read.
                    var myNivel = await Nivel_7(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // A returned quantity merges into the entry made first for
                                        // that id_prod.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Copies keep item.nivel.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_5 with entries stamped 6 or deeper.
            return addItens;
        }

        /// <summary>
        /// Seventh level: it stamps 7, descends into Nivel_8, and merges the result by the same
        /// add-or-merge rules.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_7(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product handed down by Nivel_6.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Phantom rows neither add nor merge here.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // The merge adds raw row quantities.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 7.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 7, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // Descent ignores the phantom flag and whether the row was merged above.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    // Nivel_8 returns items stamped 8 to 10.
                    var myNivel = await Nivel_8(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Returned quantity goes into the entry made first.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Keeps item.nivel.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_6.
            return addItens;
        }

        /// <summary>
        /// Eighth level: it stamps 8, descends into Nivel_9, and merges by the same rules.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_8(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product handed down by Nivel_7.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Only non-phantom rows take part in add or merge.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Sums into the entry for the same id_prod.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 8.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 8, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // Every component with a structure is walked one more level.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    var myNivel = await Nivel_9(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // A returned quantity merges into the entry made first.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Keeps item.nivel.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_7.
            return addItens;
        }

        /// <summary>
        /// Ninth level: it stamps 9 and descends into Nivel_10, the last level that reads
        /// components.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_9(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Loads the components of the product handed down by Nivel_8.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // Phantom rows are not added or merged here.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // Sums into the entry for the same id_prod.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 9.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 9, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // Descends into Nivel_10, which lists components but goes no further.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    var myNivel = await Nivel_10(StrConn, classEstrutura.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (item.item_fantasma != true)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura item2 in addItens)
                                {
                                    if (item2.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // A returned quantity merges into the entry made first.
                                        item2.qtd = item.qtd + item2.qtd;
                                    }
                                }
                            }

                            //Entrar em todos os itens que nao sao umitario, tem estrutura, não são auxiliares 
                            if (adiconar == true)
                                if (item.contem_estrutura && item.ax_padrao == 3)
                                {
                                    // Keeps item.nivel, which can only be 10 for items returned
                                    // from Nivel_10.
                                    addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod,
                                        item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo,
                                        item.check_list, item.packing_list, item.tercerizado, item.pasta,
                                        item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura,
                                        item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                                }
                        }
                    }
                }
            }
            // Returned to Nivel_8.
            return addItens;
        }

        /// <summary>
        /// Bottom of the chain: it lists and stamps the components of ID_PAI with 10 like the
        /// levels above, but never descends. Components below level 10 are absent from every
        /// result, and no further query runs.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_10(String StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new Selects.SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // The last composition query of any branch of the walk.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (classEstrutura classEstrutura in s_Estrutura.ListComposicao)
            {
                // The same phantom rule as the other levels.
                if (classEstrutura.item_fantasma != true)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura item in addItens)
                        {
                            if (item.id_prod == classEstrutura.id_prod)
                            {
                                adiconar = false;
                                // With summarizing on, duplicates among these rows are summed
                                // here.
                                item.qtd = classEstrutura.qtd + item.qtd;
                            }
                        }
                    }
                    //Entrar em todos os itens que nao sao umitario, tem estrutura
                    if (adiconar == true)
                        if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                        {
                            // Level stamp 10; every entry in this list carries it.
                            addItens.Add(new classEstrutura(classEstrutura.id, classEstrutura.id_pai, classEstrutura.cod_pai, classEstrutura.id_prod,
                                classEstrutura.id_grupo, classEstrutura.cod_prod, classEstrutura.descricao, classEstrutura.qtd, classEstrutura.unidade, classEstrutura.peso, classEstrutura.flg_custo,
                                classEstrutura.check_list, classEstrutura.packing_list, classEstrutura.tercerizado, classEstrutura.pasta,
                                classEstrutura.ini_validade, classEstrutura.fim_validade, classEstrutura.item_fantasma, classEstrutura.contem_estrutura,
                                classEstrutura.item_valido, "", classEstrutura.custo_com_imp, classEstrutura.custo_sem_imp, classEstrutura.localizador, 10, classEstrutura.ax_padrao, classEstrutura.controlar_estoque, classEstrutura.qtd_estq_pa));
                        }
                }

                // The branch is empty, so a qualifying component at this depth is listed if it
                // passes the tests above, but its own components are never read.
                if (classEstrutura.contem_estrutura && classEstrutura.ax_padrao == 3)
                {
                    //Nao entrar
                }
            }
            // Returned to Nivel_9 and holds only rows stamped 10.
            return addItens;
        }
    }
}
