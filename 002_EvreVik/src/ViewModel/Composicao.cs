/*
 * Flattens a product's component tree into one list by reading each level's children from the
 * database and descending up to ten levels. Nivel_1 is the entry point. It stores the summarise
 * flag, loads the direct children of ID_PAI, and for each child that has its own structure awaits
 * Nivel_2. Nivel_2 does the same and awaits Nivel_3, and so on down to Nivel_10, which loads its
 * children but descends no further. Each level builds its own list and then folds in the list
 * returned by the level below, so results come back in depth-first order, with a child followed by
 * its descendants. The two instance fields are shared by every level of one call chain.
 */
using System.Collections.Generic;
using EvreVik.Selects;
using ViewModel;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// Keeps no per-call data besides the two flags below, so one instance carries a whole
    /// traversal. Nivel_2 to Nivel_10 read Sumerizar as Nivel_1 last set it, or its initial true if
    /// Nivel_1 never ran, so calling a deeper level directly inherits that value.
    /// </summary>
    public class Composicao
    {
        /// <summary>
        /// Scratch flag for the current candidate row. It is set to true before each candidate,
        /// cleared when a row with the same id_prod is already in the list, and then read at once
        /// to decide whether a new row is added. No await lies between setting and reading it, so
        /// its value never carries from one item to the next within a call chain.
        /// </summary>
        private bool adiconar = false;

        /// <summary>
        /// When true, rows sharing an id_prod are merged into one by adding their quantities. When
        /// false, every occurrence becomes its own row. Only Nivel_1 writes it.
        /// </summary>
        private bool Sumerizar = true;
        /// <summary>
        /// Returns the flattened composition of product ID_PAI. Direct children are tagged level 1,
        /// and deeper rows keep the level given by the method that first created them. Example with
        /// sumerizar true: P has A (qtd 2) and B (qtd 1, with structure), and B has A (qtd 3) and C
        /// (qtd 4). A and B are added, Nivel_2(B) returns A 3 and C 4, A merges to 5 and C is
        /// appended, giving A 5, B 1, C 4. With sumerizar false the result is A 2, B 1, A 3, C 4.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_1(string StrConn, int ID_PAI, bool sumerizar)
        {
            // A fresh query object per level keeps this level's ListComposicao apart from the
            // lists loaded by the nested calls made inside the loop below.
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            // Stored in the field so that Nivel_2 to Nivel_10, which take no such parameter,
            // follow the same choice.
            Sumerizar = sumerizar;
            // ID_PAI is passed as text. ListComposicao is read only after this await completes, so
            // the loop sees the children of ID_PAI. An empty result makes the method return an
            // empty list.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (var c in s_Estrutura.ListComposicao)
            {
                // Rows flagged item_fantasma are never listed themselves. The structure check
                // further down sits outside this block, so their children are still expanded and
                // pulled up into this level's list.
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        // The scan does not stop at the first match. With Sumerizar on, each
                        // id_prod is only ever added once, so at most one row matches and receives
                        // the quantity.
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // Quantities are summed as stored, so a repeated child with qtd 2
                                // and then 3 ends as one row with qtd 5. A merge happens even for
                                // a row that the stock check below would have skipped, because
                                // that check runs only when nothing matched.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // Reached with adiconar true either because summarising is off or because no
                    // row with this id_prod exists yet.
                    if (adiconar)
                    {
                        // A new row with ax_padrao 3 and qtd_estq_pa 0 is dropped, which is why
                        // this branch is empty. With ax_padrao 3 and a nonzero qtd_estq_pa, or
                        // qtd_estq_pa 0 and any other ax_padrao, the row is kept.
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // The new row copies the source fields, puts an empty string in one
                            // slot, and sets the level to 1 because these rows are direct children
                            // of ID_PAI.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 1, c.ax_padrao,c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                // Expansion is decided apart from the phantom check above. Any row with its own
                // structure is expanded unless ax_padrao is 3, so an ax_padrao 3 row may be listed
                // while its children are never loaded.
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // The child's id_prod becomes the parent id for the next level. This await
                    // finishes the whole subtree under c before the loop moves to the next
                    // sibling, which gives the result its depth-first order.
                    var myNivel = await Nivel_2(StrConn, c.id_prod);
                    // Rows from the level below go through the same id_prod merge as direct
                    // children, so a component found both here and deeper ends as one row. The
                    // stock check is not applied again at this point.
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The matching row may be a direct child or a row taken
                                        // from an earlier sibling's subtree, so quantities of one
                                        // component from different branches add up in a single
                                        // row.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                // A new row keeps item.nivel from the level that created it, so a
                                // grandchild stays tagged 2 rather than 1.
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // Holds the rows of this level and of every level below it, with each id_prod
            // appearing once when summarising.
            return addItens;
        }

        /// <summary>
        /// Same steps as Nivel_1, one level down. It loads the children of ID_PAI, tags new direct
        /// children with level 2, and merges what Nivel_3 returns. It takes no summarise flag and
        /// relies on the field.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_2(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Each expanded row triggers one ListaComposicao call at the next level, so a tree
            // with many subassemblies issues many queries in sequence.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    // Read from the field. On an instance where Nivel_1 never ran, it holds its
                    // initial value true.
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Every new direct child found at this depth is tagged 2.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 2, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                // A row with ax_padrao 3 stops the descent here even when contem_estrutura is
                // true.
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    var myNivel = await Nivel_3(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Merging inside this level's list before returning means
                                        // the caller receives already-summed rows and only has to
                                        // merge across its own siblings.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Returned to Nivel_1, or to whichever caller invoked this level directly.
            return addItens;
        }

        /// <summary>
        /// Third level of the same pattern. New direct children are tagged 3, and subtrees come
        /// from Nivel_4.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_3(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            // While this query runs, each caller up the chain is suspended at its own await on the
            // next level.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        // Both conditions must hold for the skip. This check is made only for
                        // direct children at this depth, and rows coming up from Nivel_4 were
                        // already checked there.
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 3, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // Called once for each expandable child. Its list is merged into this level's
                    // list before the next sibling is read.
                    var myNivel = await Nivel_4(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                // item.nivel is 4 or deeper here, depending on where Nivel_4 or
                                // the levels below it created the row.
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // May be empty when ID_PAI has no children, or when every child is a phantom with no
            // listed descendants.
            return addItens;
        }

        /// <summary>
        /// Fourth level of the pattern. New direct children are tagged 4, and subtrees come from
        /// Nivel_5.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_4(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            
            // The query object is local, so ListComposicao here is untouched by the nested Nivel_5
            // calls made while this loop runs.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // With Sumerizar true, the first occurrence of an id_prod keeps
                                // its fields and only its qtd grows. Later duplicates contribute
                                // just their quantity.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 4, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // Only rows that passed the structure check reach here. Phantom rows are
                    // included, so their components surface at this level.
                    var myNivel = await Nivel_5(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                // The level stored is the one from the row's origin, never 4,
                                // because this block handles rows from deeper levels.
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Rows come back in depth-first order: each direct child is followed by the rows its
            // subtree added.
            return addItens;
        }
        /// <summary>
        /// Fifth level of the pattern. New direct children are tagged 5, and subtrees come from
        /// Nivel_6.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_5(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    // Without summarising, the inner scan is skipped and every non-phantom row
                    // that passes the stock check is appended.
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 5 is written for new direct children of this call.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 5, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // The awaited list belongs to this call alone, and its rows are copied into
                    // this level's list as new objects rather than reused.
                    var myNivel = await Nivel_6(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                // Copies the row created below into a new object for this level's
                                // list. Later merges at this level change only the copy.
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // Returned to Nivel_4, which merges it into its own list.
            return addItens;
        }

        /// <summary>
        /// Sixth level of the pattern. New direct children are tagged 6, and subtrees come from
        /// Nivel_7.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_6(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            // The await must complete before the loop, since the loop reads the list the call
            // fills.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // A quantity added here is added again to the matching row in each
                                // level above when the list is merged upward, so the root sees one
                                // total per id_prod.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 6 is written for new direct children of this call.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 6, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // Descends to level 7 for each row with a structure, unless ax_padrao is 3.
                    var myNivel = await Nivel_7(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Returned to Nivel_5.
            return addItens;
        }

        /// <summary>
        /// Seventh level of the pattern. New direct children are tagged 7, and subtrees come from
        /// Nivel_8.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_7(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");

            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // Same merge rule as the other levels. The scan covers the whole
                                // list, so cost grows with the square of the row count.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 7 is written for new direct children of this call.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 7, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // The subtree under c, down to level 10 at most, is fully built before this
                    // loop continues.
                    var myNivel = await Nivel_8(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // Returned to Nivel_6.
            return addItens;
        }

        /// <summary>
        /// Eighth level of the pattern. New direct children are tagged 8, and subtrees come from
        /// Nivel_9.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_8(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        // A new row is dropped only when ax_padrao is 3 and qtd_estq_pa is 0. Such
                        // a row is also never expanded, by the check below.
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 8 is written for new direct children of this call.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 8, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // Descends to level 9. Only two more levels of children can be loaded below
                    // this point.
                    var myNivel = await Nivel_9(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // Returned to Nivel_7.
            return addItens;
        }

        /// <summary>
        /// Ninth level of the pattern. New direct children are tagged 9, and subtrees come from
        /// Nivel_10, the last level.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_9(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // Merges into a row of this level's list only; the same product in
                                // a sibling branch meets it again when the caller merges.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 9 is written for new direct children of this call.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 9, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                    // Nivel_10 returns only its own direct children, since it descends no further.
                    var myNivel = await Nivel_10(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        if (!item.item_fantasma)
                        {
                            adiconar = true;
                            if (Sumerizar)
                            {
                                foreach (var x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar)
                            {
                                addItens.Add(new classEstrutura(item.id, item.id_pai, item.cod_pai, item.id_prod, item.id_grupo, item.cod_prod, item.descricao, item.qtd, item.unidade, item.peso, item.flg_custo, item.check_list, item.packing_list, item.tercerizado, item.pasta, item.ini_validade, item.fim_validade, item.item_fantasma, item.contem_estrutura, item.item_valido, "", item.custo_com_imp, item.custo_sem_imp, item.localizador, item.nivel, item.ax_padrao, item.controlar_estoque, item.qtd_estq_pa));
                            }
                        }

                    }
                }
            }
            // Returned to Nivel_8.
            return addItens;
        }

        /// <summary>
        /// Last level. It loads, filters and merges its children like the others and tags them 10,
        /// but calls no deeper level.
        /// </summary>
        public async System.Threading.Tasks.Task<List<classEstrutura>> Nivel_10(string StrConn, int ID_PAI)
        {
            Selects.SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();
            
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (var c in s_Estrutura.ListComposicao)
            {
                if (!c.item_fantasma)
                {
                    adiconar = true;
                    if (Sumerizar)
                    {
                        foreach (var x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar)
                    {
                        if (c.qtd_estq_pa == 0 && c.ax_padrao == 3)
                        {

                        }
                        else
                        {
                            // Level 10 is the highest value any row can carry.
                            addItens.Add(new classEstrutura(c.id, c.id_pai, c.cod_pai, c.id_prod, c.id_grupo, c.cod_prod, c.descricao, c.qtd, c.unidade, c.peso, c.flg_custo, c.check_list, c.packing_list, c.tercerizado, c.pasta, c.ini_validade, c.fim_validade, c.item_fantasma, c.contem_estrutura, c.item_valido, "", c.custo_com_imp, c.custo_sem_imp, c.localizador, 10, c.ax_padrao, c.controlar_estoque, c.qtd_estq_pa));
                        }
                    }
                }
                // The block is empty, so rows at level 10 that have their own structure are listed
                // but not expanded. Components below level 10 never appear, and this also bounds
                // the descent when a structure refers back to one of its ancestors.
                if (c.contem_estrutura && c.ax_padrao != 3)
                {
                }
            }
            // Contains only direct children of ID_PAI, merged by id_prod when summarising.
            return addItens;
        }
    }
}
