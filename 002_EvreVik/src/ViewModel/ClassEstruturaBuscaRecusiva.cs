/*
 * Builds a flat, display-ready list from a product's structure tree, with one row per node
 * carrying its level, indentation, visibility and marker. AddItemNivel1 loads the product and its
 * direct structure rows and adds a root row. It then walks the tree depth first through the
 * recursive AddItemNivel2, so each child row lands right after its parent. MontaLista copies every
 * node using the shared Nivel field, which the walk raises before each recursive call and lowers
 * after it. Espacamento turns the level into a left margin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace EvreVik.ViewModel

{
    using EvreVik.Selects;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using global::ViewModel;

    public class ClassEstruturaBuscaRecusiva
    {
        /// <summary>
        /// Replaced on every AddItemNivel1 call; MontaLista appends to whichever instance is held
        /// here, so it must exist before the walk starts.
        /// </summary>
        public ObservableCollection<classViewEstrutura> ListEstrutura { get; set; }
        App app = Application.Current as App;
        SelectProduto sProd = new SelectProduto();
        SelectEstruturas sEstru = new SelectEstruturas();
        /// <summary>
        /// Current depth as read by MontaLista: 1 for the root, 2 for direct children, and one more
        /// for each nested call.
        /// </summary>
        int Nivel = 1;
        List<int> listAdd = new List<int>();
        List<int> listAux = new List<int>();

        public async Task<ObservableCollection<classViewEstrutura>> AddItemNivel1(int id_prod, bool Auxilixar = false, int Id_Aux = 0)
        {

            listAdd = new List<int>();

            ListEstrutura = new ObservableCollection<classViewEstrutura>();
            classViewEstrutura v = null;
            // v keeps the last row returned for ID_FILHO and Id_Aux, and the root row copies its
            // link fields, quantity and flags from it.
            if (Auxilixar)
            {
                await sEstru.ListaViewEstrutura(SharedVariables.apps.StrConn, id_prod.ToString(), "ID_FILHO", Id_Aux);
                foreach (var c in sEstru.ListViewEstrutura)
                {
                    v = c;
                }
            }

            await sProd.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "TODOS_ID", 0, false);

            await sEstru.ListaViewEstrutura(SharedVariables.apps.StrConn, id_prod.ToString(), "IDs", 0);


            Nivel = 1;

            // Without Auxilixar the root gets defaults: quantity 1, the cost flag on, zero totals
            // and no margin. With it, the totals are unit cost times v.qtd and the margin is 20,
            // or 10 when the product has no structure.
            if (ListEstrutura.Count == 0)
            {
                Random randNum = new Random();
                foreach (var p in sProd.ListProduto)
                {
                    var I = randNum.Next();

                    ListEstrutura.Add(new classViewEstrutura(
                        0,
                        (Auxilixar) ? v.id : 0,
                        0,
                        (Auxilixar) ? v.id_pai : 0,
                        (Auxilixar) ? v.cod_pai : "",
                        (Auxilixar) ? v.id_prod : id_prod,
                        p.id_grupo,
                        p.codigo,
                        p.descricao,
                        (Auxilixar) ? v.qtd : 1,
                        p.unid_uso,
                        p.peso,
                        (Auxilixar) ? v.flg_custo : true,
                        (Auxilixar) ? v.check_list : false,
                        (Auxilixar) ? v.packing_list : false,
                        (Auxilixar) ? v.tercerizado : false,
                        (Auxilixar) ? v.pasta : false,
                        (Auxilixar) ? v.ini_validade : DateTime.Now,
                        (Auxilixar) ? v.fim_validade : new DateTime(2117, 1, 1),
                        (Auxilixar) ? v.item_fantasma : false,
                        p.contem_estrutura,
                        (Auxilixar) ? v.item_valido : true,
                        "",
                        p.custo_com_imp,
                        p.custo_sem_imp,
                        (Auxilixar) ? p.custo_com_imp * v.qtd : 0,
                        (Auxilixar) ? p.custo_sem_imp * v.qtd : 0,
                        p.localizador,
                        Nivel,
                        p.ax_padrao,
                        p.controlar_estoque,
                        p.qtd_estq_pa,
                        true,
                        (Auxilixar) ? Espacamento(Nivel, p.contem_estrutura) : new Thickness(0, 0, 0, 0),
                        "◢",
                        DateTime.Now));
                }
            }

            // Direct children are added visible at level 2. A child that has its own structure
            // gets the ▷ marker and is added before the recursion, so its descendants follow it.
            // Nivel is 3 during that call and 2 again afterwards.
            foreach (var c in sEstru.ListViewEstrutura.ToList())
            {
                Nivel = 2;
                if (c.contem_estrutura)
                {
                    MontaLista(c, (Auxilixar) ? Id_Aux : 0, (Nivel <= 2), Espacamento(Nivel, c.contem_estrutura), "▷", "");
                    Nivel++;
                    await AddItemNivel2(c.id_prod, c.id);
                    Nivel -= 1;
                }
                else
                {
                    MontaLista(c, (Auxilixar) ? Id_Aux : 0, (Nivel == 2), Espacamento(Nivel, c.contem_estrutura), "", "");
                }
                listAdd.Add(c.id);
            }
            // index is renumbered in final order so that it matches each row's position in the
            // list.
            var i = 0;
            foreach (var c in ListEstrutura)
            {
                c.index = i++;
            }
            return ListEstrutura;
        }
        /// <summary>
        /// Appends the children of id_pai_N2 beneath their parent and recurses into any child with
        /// its own structure. This method is only reached with Nivel at 3 or more, so Nivel &lt;= 2
        /// is false and every row below level 2 starts hidden. idx_pai is the parent row's id,
        /// which ties each child back to its parent.
        /// </summary>
        private async Task<bool> AddItemNivel2(int id_pai_N2, int idx_pai)
        {
            // A fresh SelectEstruturas per call gives each level its own result list, separate
            // from the one the caller is still iterating.
            SelectEstruturas sEstruN2 = new SelectEstruturas();
            await sEstruN2.ListaViewEstrutura(SharedVariables.apps.StrConn, id_pai_N2.ToString(), "IDs", 0);
            // Only rows whose id_pai equals the requested parent are taken, and the recursion goes
            // no deeper once a level has no row with contem_estrutura set.
            foreach (var c in sEstruN2.ListViewEstrutura.Where(x => x.id_pai == id_pai_N2))
            {
                if (c.contem_estrutura)
                {
                    MontaLista(c, idx_pai, (Nivel <= 2), Espacamento(Nivel, c.contem_estrutura), "▷", "");
                    Nivel++;
                    await AddItemNivel2(c.id_prod, c.id);
                    Nivel -= 1;
                }
                else
                {
                    MontaLista(c, idx_pai, false, Espacamento(Nivel, c.contem_estrutura), "", "");
                }
                listAdd.Add(c.id);
            }
            return true;
        }

        /// <summary>
        /// The margin is 20 up to level 2, plus 20 for each level above that, minus 10 for rows
        /// without structure. For example, a level 2 leaf gets 10, a level 4 node with structure
        /// gets 60 and a level 4 leaf gets 50.
        /// </summary>
        public Thickness Espacamento(int Nivel, bool contem_estrutura)
        {
            var Espac = 20;
            for (int i = 2; i < Nivel; i++)
            {
                Espac += 20;
            }
            Espac = (!contem_estrutura) ? Espac - 10 : Espac;
            return new Thickness(Espac, 0, 0, 0);
        }

        /// <summary>
        /// Appends a copy of c at the current Nivel with the given parent link, visibility, margin
        /// and marker; both computed totals are set to 0.
        /// </summary>
        private void MontaLista(classViewEstrutura c, int idx_pai, bool visivel, Thickness endentamento, string seta, string pasta)
        {
            ListEstrutura.Add(new classViewEstrutura(
                                        0,
                                        c.id,
                                        idx_pai,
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
                                        pasta,
                                        c.custo_com_imp,
                                        c.custo_sem_imp,
                                        0,
                                        0,
                                        c.localizador,
                                        Nivel,
                                        c.ax_padrao,
                                        c.controlar_estoque,
                                        c.qtd_estq_pa,
                                        visivel,
                                        endentamento,
                                        seta,
                                        c.data_criacao
                                        ));
        }
    }
}
