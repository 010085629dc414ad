/*
 * Walks the same product structure as the tree listing but keeps only rows that have no structure
 * of their own. Each kept row is scaled by the quantities of the assemblies above it, and rows for
 * the same product are then merged by adding their quantities. The running factor is Multip_1:
 * each top-level assembly sets it, AddItemNivel2 multiplies it on the way down and restores it on
 * the way back, so siblings never inherit a cousin's factor. Neither assembly rows nor the product
 * itself are listed, and the result has one row per id_prod.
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

    public class ClassEstruturaSomaMateriaPrima
    {
        public ObservableCollection<classViewEstrutura> ListEstrutura { get; set; }
        App app = Application.Current as App;
        SelectProduto sProd = new SelectProduto();
        SelectEstruturas sEstru = new SelectEstruturas();
        int Nivel = 1;
        List<int> listAdd = new List<int>();
        List<int> listAux = new List<int>();

        /// <summary>
        /// Product of the qtd values of the assemblies between the top level and the current one;
        /// each top-level assembly resets it to its own qtd.
        /// </summary>
        decimal Multip_1 = 1;
        decimal Multip_2 = 1;

        public async Task<ObservableCollection<classViewEstrutura>> AddItemNivel1(int id_prod, bool Auxilixar = false, int Id_Aux = 0)
        {

            listAdd = new List<int>();

            ListEstrutura = new ObservableCollection<classViewEstrutura>();
            classViewEstrutura v;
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

            if (ListEstrutura.Count == 0)
            {
                Random randNum = new Random();
                foreach (var p in sProd.ListProduto)
                {
                    var I = randNum.Next();
                }
            }
            // Top-level leaves are added visible with their own quantity unscaled. A top-level
            // assembly contributes only its qtd as the factor, and the walk continues one level
            // down.
            foreach (var c in sEstru.ListViewEstrutura.ToList())
            {
                Nivel = 2;
                if (c.contem_estrutura)
                {
                    // Example: assembly A with qtd 2 sets the factor to 2, and B under A with qtd
                    // 3 raises it to 6. Leaf C under B with qtd 4 is then listed as 24. Once B
                    // returns the factor is 2 again, so leaf D under A with qtd 5 becomes 10.
                    Multip_1 = c.qtd;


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
            var i = 0;
            foreach (var c in ListEstrutura)
            {
                c.index = i++;
            }

            // Merging keeps the first row for each id_prod and adds the qtd of later ones into it,
            // so C at 24 and C at 10 leave one C row at 34. The kept row is the same object as
            // before, so its qtd changes in the old list too. index was set before merging, so the
            // numbers can skip.
            ObservableCollection<classViewEstrutura> list = new ObservableCollection<classViewEstrutura>();

            foreach (var c in ListEstrutura)
            {
                if (list.Count > 0)
                {


                    if (list.Where(x => x.id_prod == c.id_prod).Count() > 0)
                    {
                        foreach (var p in list.Where(x => x.id_prod == c.id_prod))
                            p.qtd = p.qtd + c.qtd;
                    }
                    else
                        list.Add(c);
                }
                else
                    list.Add(c);
            }

            ListEstrutura = list;
            return ListEstrutura;
        }
        private async Task<bool> AddItemNivel2(int id_pai_N2, int idx_pai)
        {
            // Each call uses its own SelectEstruturas, so a nested load cannot disturb the list
            // being iterated by the caller.
            SelectEstruturas sEstruN2 = new SelectEstruturas();
            await sEstruN2.ListaViewEstrutura(SharedVariables.apps.StrConn, id_pai_N2.ToString(), "IDs", 0);
            foreach (var c in sEstruN2.ListViewEstrutura.Where(x => x.id_pai == id_pai_N2))
            {
                if (c.contem_estrutura)
                {
                    // The factor is saved and restored around the recursion so that the next
                    // sibling is scaled by this level's factor.
                    var Multip_ant = Multip_1;
                    Multip_1 = c.qtd * Multip_1;

                    Nivel++;
                    await AddItemNivel2(c.id_prod, c.id);
                    Nivel -= 1;
                    Multip_1 = Multip_ant;
                }
                else
                {
                    // The scaled quantity is written back into c itself before MontaLista copies
                    // it.
                    c.qtd = c.qtd * Multip_1;
                    MontaLista(c, idx_pai, false, Espacamento(Nivel, c.contem_estrutura), "", "");

                }
                listAdd.Add(c.id);
            }
            return true;
        }

        /// <summary>
        /// Returns the same margins as in the tree listing: 20 plus 20 per level above 2, minus 10
        /// for rows without structure.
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
        /// Appends a copy of c at the current Nivel with zeroed totals, carrying the quantity
        /// already scaled by the caller.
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
