/*
 * Flattens the structure under one item into a list of its sub-assemblies, reading one level at a
 * time through SelectEstruturas.ListaComposicao. Nivel_1 takes the root id and the summarize flag.
 * Each Nivel_N lists the children of the id it gets. For every child with contem_estrutura set it
 * awaits Nivel_N+1 with that child's id_prod and merges the list it returns, down to Nivel_10,
 * which reads without going deeper. All levels share the instance fields Sumerizar, written only
 * by Nivel_1, and the scratch flag adiconar, and rows come out depth first, each tagged with the
 * level that built it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ViewModel;
using EvreVik.Selects;

namespace EvreVik.ViewModel
{
    /// <summary>
    /// One instance carries the two fields below from call to call. Nivel_1 is the only method that
    /// sets Sumerizar, which makes it the entry point, and two overlapping awaited calls on the
    /// same instance would read and write the same pair of fields.
    /// </summary>
    public class ComposicaoRelatRoteiro
    {

        /// <summary>
        /// Scratch flag for the row being checked: set to true before each duplicate search and
        /// cleared when a row with the same id_prod is found. Every Nivel_N writes it, including
        /// the deeper calls awaited in the middle of a loop, so each block sets it again rather
        /// than trusting the value left behind.
        /// </summary>
        bool adiconar = false;
        /// <summary>
        /// Chooses between folding rows with the same id_prod into one row with summed qtd (true)
        /// and keeping them all side by side (false). It starts true, is overwritten only by
        /// Nivel_1 and is read by every level, so calling Nivel_2 to Nivel_10 directly uses the
        /// value from the last Nivel_1 call on this instance, or true if none ran.
        /// </summary>
        bool Sumerizar = true;

        /// <summary>
        /// Returns the rows of the whole tree under ID_PAI, down to ten levels. For example, a root
        /// with children A (with a structure) and P (without) yields A's row tagged 1, then the
        /// rows of A's subtree, and nothing for P. With sumerizar true each id_prod appears once
        /// with its qtd summed, and with false a product used in two places gives two rows.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_1(string StrConn, int ID_PAI, bool sumerizar)
        {
            // Each call builds its own SelectEstruturas, and the loop below walks that object's
            // ListComposicao while the nested calls it awaits build theirs.
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            // Result list for this level. Its rows are new objects built below, so adding to their
            // qtd changes neither the rows in ListComposicao nor the rows in lists returned from
            // deeper calls.
            List<classEstrutura> addItens = new List<classEstrutura>();

            // Kept in the field rather than passed down, because Nivel_2 to Nivel_10 have no
            // parameter for it and read Sumerizar instead.
            Sumerizar = sumerizar;

            // Fills s_Estrutura.ListComposicao with the children of ID_PAI, sent as text together
            // with "ID". The loop reads that list only after the await, and when it comes back
            // empty the method returns an empty list.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            // Walks the children in the order ListComposicao gives them. Each child's own row is
            // added before the rows of its subtree, so the result reads A, A's descendants, then
            // the next child B and its descendants.
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                // Only non-phantom children go through the duplicate search and may get a row of
                // their own here; the expansion step further down has its own test.
                if (c.item_fantasma == false)
                {
                    // Reset for each child because an earlier child, or a nested level awaited for
                    // it, may have left it false.
                    adiconar = true;
                    // With Sumerizar false the search is skipped and adiconar stays true, so every
                    // qualifying child gets its own row even when its id_prod is already listed.
                    if (Sumerizar == true)
                    {
                        // Scans every row collected so far at this level, including rows merged in
                        // from the subtrees of earlier children. A sub-assembly used under two
                        // different parents therefore ends as one row when summarizing.
                        foreach (classEstrutura x in addItens)
                        {
                            // Rows match on id_prod only. The row already listed keeps its id,
                            // id_pai, cod_pai and nivel, so a product first met at level 1 and
                            // again at level 3 stays one row tagged 1.
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // Adds the child's quantity to the listed row, so a row with qtd 2
                                // met again with qtd 3 becomes 5. The loop has no break, but with
                                // Sumerizar true a second row with the same id_prod is never
                                // added, so at most one row matches. The sum happens before the
                                // contem_estrutura test below, so it is applied whenever the ids
                                // match.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // Children without a structure never get a row, so the result holds
                    // sub-assemblies only. A child already listed adds no row either, because its
                    // quantity went into the existing one.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Copies the child into a new row and puts the constant 1 in the slot that
                        // the merge step further down fills from item.nivel, marking every row
                        // built here as level 1.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 1,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                // Every child with a structure is expanded, phantom or not. The check on each
                // returned item inside decides whether it is kept.
                if (c.contem_estrutura == true)
                {
                    // Descends by the child's id_prod, which becomes ID_PAI one level down.
                    // Awaiting here before moving to the next child keeps the depth-first order.
                    // Because Nivel_10 goes no further, a product that lists itself among its
                    // children stops after ten levels instead of recursing without end.
                    List<classEstrutura> myNivel = await Nivel_2(StrConn, c.id_prod);
                    // Merges the whole subtree list into this level's list under the same rules as
                    // direct children, so duplicates across different subtrees are folded too.
                    // Example: Nivel_2 returns id_prod 7 with qtd 5, already folded from 2 and 3
                    // below it, and this level already holds id_prod 7 at qtd 1, so that row
                    // becomes 6.
                    foreach (classEstrutura item in myNivel)
                    {
                        // This tests the returned item, not the parent c, so what lies under a
                        // phantom sub-assembly reaches the result too.
                        if (item.item_fantasma == false)
                        {
                            // Set again because the awaited Nivel_2 call wrote adiconar while it
                            // built its own list.
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Quantities are added as read. A child with qtd 3 under a
                                        // parent with qtd 4 still adds 3, because no level
                                        // multiplies by the parent's qtd on the way up.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            // Here c is the parent being expanded, and its contem_estrutura is
                            // already true inside this block, so only adiconar decides. The
                            // returned rows had their own contem_estrutura checked at the level
                            // that built them.
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                // Passes item.nivel through instead of writing 1, so a row built
                                // in Nivel_3 still reads 3 after passing up through Nivel_2 and
                                // this method.
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Rows come out parent first, then that parent's subtree, then the next child. With
            // summarizing on, a product met again later is absorbed into its first row and keeps
            // that row's place.
            return addItens;
        }

        /// <summary>
        /// Second level: applies the Nivel_1 rules to the children of ID_PAI and tags its own rows
        /// 2. It takes the summarize choice from the field set by Nivel_1 and expands each
        /// sub-assembly through Nivel_3.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_2(string StrConn, int ID_PAI)
        {
            // One new reader per call, and Nivel_1 calls this once per child with a structure, so
            // every expanded child costs one ListaComposicao call. A root whose tree holds 20
            // children with a structure in Nivel_1 to Nivel_9 leads to 21 calls in all.
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            // Each level builds and returns its own list for the caller to merge. Duplicates are
            // therefore folded first inside this subtree and then again against the caller's rows.
            List<classEstrutura> addItens = new List<classEstrutura>();

            // ID_PAI here is the id_prod of the child being expanded one level up, not that
            // child's row id.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                // A phantom child adds no row here. It can still be expanded below, and its
                // descendants are kept.
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    // Reads the field set by Nivel_1, since this method has no parameter for it.
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                // Same fold as in Nivel_1: two children of one parent with id_prod
                                // 12 and qtd 1 and 4 leave a single row with qtd 5.
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // A non-phantom child without a structure still gets no row here. Only its
                    // quantity can reach the list, through the fold above, when a listed row
                    // shares its id_prod.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Marks this level's own rows with 2. The merge below passes item.nivel
                        // through, so deeper rows keep their own number.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 2,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                // A child with a structure is expanded even when it is phantom, and the result
                // is kept in that case too.
                if (c.contem_estrutura == true)
                {
                    // Awaited inside the loop, so the subtrees of sibling children are read one
                    // after another and the shared adiconar field is never written by two levels
                    // at the same time.
                    List<classEstrutura> myNivel = await Nivel_3(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // Tests the returned item; a phantom parent keeps every row returned for it.
                        if (item.item_fantasma == false)
                        {
                            // Set again because the call to Nivel_3 changed adiconar while
                            // building its list.
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The row already here keeps its place and nivel 2 while
                                        // its qtd grows. A row at 3 met again with 2 from Nivel_3
                                        // becomes 5.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                // Copies a row built at level 3 or deeper, keeping its nivel and
                                // its id_pai, so id_pai shows the direct parent read at that level
                                // rather than the child being expanded here.
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Handed back to Nivel_1, which folds these rows once more against its own, so a
            // product found both here and among Nivel_1's rows ends as one row there.
            return addItens;
        }

        /// <summary>
        /// Third level, identical in rules to the levels above: direct children tagged 3, leaf
        /// parts left out, phantom branches kept, and duplicates folded by id_prod when
        /// Sumerizar is true.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_3(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // The id read here is the id_prod of a child expanded in Nivel_2, so these children
            // sit three reads below the root.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // When summarizing, two children here with the same id_prod and qtd 1 each
                    // leave one row with qtd 2; the second one fails this test because adiconar
                    // was cleared.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 3, and that number passes unchanged through the item.nivel
                        // copies in Nivel_2 and Nivel_1.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 3,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // Each expanded child costs one more awaited ListaComposicao call inside
                    // Nivel_4, made before the next child here is looked at.
                    List<classEstrutura> myNivel = await Nivel_4(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // A phantom parent at this level keeps its whole returned branch.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The row listed first here keeps its nivel and only its
                                        // qtd grows: a row tagged 3 with qtd 2, met again with qtd
                                        // 1 from Nivel_4, stays tagged 3 with qtd 3.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                // Rows coming up from Nivel_4 keep the nivel they were built with,
                                // which is 4 or higher.
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Returned to Nivel_2 to be folded again, one level closer to the root.
            return addItens;
        }

        /// <summary>
        /// Fourth level, same filters and fold: tags its own rows 4 and expands each sub-assembly
        /// through Nivel_5 with that child's id_prod.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_4(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // One call per sub-assembly expanded at level 3. An empty answer makes this level
            // return an empty list and add nothing to the caller.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // The filter keeps only children with a structure, so the rows tagged 4 are
                    // sub-assemblies; parts with no structure at this depth never reach the
                    // report.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 4,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // Descends one more level with the child's id_prod. The recursion gets deeper
                    // only while children keep having a structure.
                    List<classEstrutura> myNivel = await Nivel_5(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // Rows returned under a phantom parent are kept here as at every level.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The fold works on this level's list alone. A match
                                        // against a row held by a caller is made later, when that
                                        // caller merges this list.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                // Copies a deeper row into this level's list as a new object,
                                // leaving the row in the list from Nivel_5 as it was.
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Everything here is tagged 4 or higher, in depth-first order.
            return addItens;
        }

        /// <summary>
        /// Fifth level: same rules, own rows tagged 5, each sub-assembly expanded through Nivel_6.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_5(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // With Sumerizar false a product used in two branches at this depth gives two
                    // rows tagged 5, one per branch, each with the qtd read for it.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 5,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // Reads the children of this child's id_prod through Nivel_6 before the next
                    // child here is handled.
                    List<classEstrutura> myNivel = await Nivel_6(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // Tests the returned item, so a phantom sub-assembly still contributes
                        // what lies below.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Summing here can join rows from different subtrees below
                                        // this level, for example the same id_prod with qtd 1
                                        // under one child and qtd 2 under another gives 3.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Returned to Nivel_4, which folds it into its own list.
            return addItens;
        }

        /// <summary>
        /// Sixth level: same rules, own rows tagged 6, each sub-assembly expanded through Nivel_7.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_6(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 6, which it keeps all the way up because the levels above
                        // copy item.nivel.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 6,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // At this depth a product listed among its own children is still expanded, and
                    // the chain goes on until Nivel_10 stops it.
                    List<classEstrutura> myNivel = await Nivel_7(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // A phantom parent keeps everything returned for it.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // The loop keeps scanning after a match, but with
                                        // Sumerizar true the list never holds two rows with the
                                        // same id_prod, so the sum is added at most once.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            // Returned to Nivel_5.
            return addItens;
        }

        /// <summary>
        /// Seventh level: same rules, own rows tagged 7, each sub-assembly expanded through
        /// Nivel_8.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_7(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 7, and only children with a structure that are not already
                        // listed get here.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 7,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // Three more levels remain below this call before the recursion stops.
                    List<classEstrutura> myNivel = await Nivel_8(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // A phantom parent keeps everything returned for it.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Adds a quantity coming up from Nivel_8 to the row
                                        // already listed here, leaving that row's nivel as it was.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            return addItens;
        }

        /// <summary>
        /// Eighth level: same rules, own rows tagged 8, each sub-assembly expanded through Nivel_9.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_8(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 8, which the levels above pass through unchanged.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 8,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // Two levels remain below this call; Nivel_9 expands once more and Nivel_10
                    // only reads.
                    List<classEstrutura> myNivel = await Nivel_9(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // A phantom parent keeps everything returned for it.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        // Same fold as at every level: a row with qtd 4 met again
                                        // with qtd 1 from Nivel_9 becomes 5.
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            return addItens;
        }

        /// <summary>
        /// Ninth level: same rules, own rows tagged 9, and the last level that expands, through
        /// Nivel_10.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_9(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 9.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 9,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
                if (c.contem_estrutura == true)
                {
                    // The last expansion. Nivel_10 reads the children of this child but calls
                    // nothing below them.
                    List<classEstrutura> myNivel = await Nivel_10(StrConn, c.id_prod);
                    foreach (classEstrutura item in myNivel)
                    {
                        // A phantom parent keeps everything returned for it.
                        if (item.item_fantasma == false)
                        {
                            adiconar = true;
                            if (Sumerizar == true)
                            {
                                foreach (classEstrutura x in addItens)
                                {
                                    if (x.id_prod == item.id_prod)
                                    {
                                        adiconar = false;
                                        x.qtd = item.qtd + x.qtd;
                                    }
                                }
                            }
                            if (adiconar == true && c.contem_estrutura == true)
                            {
                                // Rows from Nivel_10 keep nivel 10 when copied here.
                                addItens.Add(new classEstrutura(item.id,
                                                               item.id_pai,
                                                               item.cod_pai,
                                                               item.id_prod,
                                                               item.id_grupo,
                                                               item.cod_prod,
                                                               item.descricao,
                                                               item.qtd,
                                                               item.unidade,
                                                               item.peso,
                                                               item.flg_custo,
                                                               item.check_list,
                                                               item.packing_list,
                                                               item.tercerizado,
                                                               item.pasta,
                                                               item.ini_validade,
                                                               item.fim_validade,
                                                               item.item_fantasma,
                                                               item.contem_estrutura,
                                                               item.item_valido,
                                                               "",
                                                               item.custo_com_imp,
                                                               item.custo_sem_imp,
                                                               item.localizador,
                                                               item.nivel,
                                                               item.ax_padrao,
                                                               item.controlar_estoque,
                                                               item.qtd_estq_pa));
                            }
                        }
                    }
                }
            }
            return addItens;
        }

        /// <summary>
        /// Deepest level: lists the children of ID_PAI with the same filters and fold but calls
        /// nothing below, so sub-assemblies at level 10 appear as rows while their own contents are
        /// never read.
        /// </summary>
        public async Task<List<classEstrutura>> Nivel_10(string StrConn, int ID_PAI)
        {
            SelectEstruturas s_Estrutura = new SelectEstruturas();
            List<classEstrutura> addItens = new List<classEstrutura>();

            // The last ListaComposicao call on any branch; a tree deeper than ten levels is cut
            // off here.
            await s_Estrutura.ListaComposicao(StrConn, ID_PAI.ToString(), "ID");
            foreach (classEstrutura c in s_Estrutura.ListComposicao)
            {
                if (c.item_fantasma == false)
                {
                    adiconar = true;
                    if (Sumerizar == true)
                    {
                        foreach (classEstrutura x in addItens)
                        {
                            if (x.id_prod == c.id_prod)
                            {
                                adiconar = false;
                                x.qtd = c.qtd + x.qtd;
                            }
                        }
                    }
                    // Rows here still need contem_estrutura even though nothing is expanded, so a
                    // child without a structure at level 10 is left out as at every other level.
                    if (adiconar == true && c.contem_estrutura == true)
                    {
                        // Tags the row 10, the highest nivel any row can carry, since each level
                        // writes a constant from 1 to 10 and the rest copy item.nivel.
                        addItens.Add(new classEstrutura(c.id,
                                                       c.id_pai,
                                                       c.cod_pai,
                                                       c.id_prod,
                                                       c.id_grupo,
                                                       c.cod_prod,
                                                       c.descricao,
                                                       c.qtd,
                                                       c.unidade,
                                                       c.peso,
                                                       c.flg_custo,
                                                       c.check_list,
                                                       c.packing_list,
                                                       c.tercerizado,
                                                       c.pasta,
                                                       c.ini_validade,
                                                       c.fim_validade,
                                                       c.item_fantasma,
                                                       c.contem_estrutura,
                                                       c.item_valido,
                                                       "",
                                                       c.custo_com_imp,
                                                       c.custo_sem_imp,
                                                       c.localizador, 10,
                                                       c.ax_padrao,
                                                       c.controlar_estoque,
                                                       c.qtd_estq_pa));
                    }
                }
            }
            // Example of the fold through all levels: a product that lists itself once with qtd 1,
            // summarized, gives one row of qtd 1 here, 2 at Nivel_9 and so on up to one row of qtd
            // 10 tagged 1 at Nivel_1. Without summarizing it gives ten rows tagged 1 to 10.
            return addItens;
        }
    }
}
