/*
 * Rolls product costs up through a product structure, one nesting level per method. SomaCusto1
 * reads the cost rows for a parent through SelectCusto.CalcCusto; for each row flagged
 * contem_estrutura it calls the next level with that row's id_prod, and SomaCusto2 through
 * SomaCusto9 repeat the same pattern. Every level sums with-tax and without-tax cost into a
 * one-element ListSoma list, writes that total to produto_cad for its own ID_PAI through
 * SalvaCusto, and returns the list so the level above can add it to its own sum. SomaCusto10 does
 * not descend any further and only adds the rows it reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ViewModel;

namespace EvreVik.ViewModel
{
    public class SomaCusto
    {
        private App app = Application.Current as App;
        /// <summary>
        /// Each SomaCusto instance has its own ClassUpdate. Because every level creates a new
        /// SomaCusto, each level saves through a separate ClassUpdate.
        /// </summary>
        private ClassUpdate Update = new ClassUpdate();

        /// <summary>
        /// Entry point for product ID_PAI. It is async void, so the caller cannot await it and gets
        /// no signal when the totals are computed or saved. A failure is shown in a message and
        /// no total is saved for ID_PAI.
        /// </summary>
        public async void SomaCusto1(string StrConn, int ID_PAI)
        {
            // CalcCusto passes a failed read on, so no partial total is saved; the error is shown
            // here, since nothing can await this method.
            try
            {
                var Custo = new SelectCusto();
                var NewCusto = new List<ListSoma>();
                // The list always holds exactly one ListSoma starting at zero, so every foreach
                // over it below updates that single accumulator.
                NewCusto.Add(new ListSoma(0, 0));
                // This one fresh instance serves both for the level-2 calls and for the final save
                // of ID_PAI's total.
                var csto = new SomaCusto();
                await Custo.CalcCusto(StrConn, ID_PAI);


                // For each row, a child structure's total is added first and then the row's own
                // cost. Example: row A costs 5 with no structure and row B costs 3 with children
                // summing to 10; A gives 0+5=5, and B gives 5+10=15, then 15+3=18.
                foreach (var c in Custo.ListCusto)
                {
                    if (c.contem_estrutura)
                    {
                        // Before returning, the child level has already started saving its own
                        // total to c.id_prod's row. Here its returned list is only folded into
                        // this level's sum.
                        var NewCusto2 = await csto.SomaCusto2(StrConn, c.id_prod);
                        foreach (var item in NewCusto2)
                            foreach (var xitem in NewCusto)
                            {
                                xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                                xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                            }
                    }
                    foreach (var item in NewCusto)
                    {
                        // This runs for every row, whether or not it has a structure, so a
                        // subassembly's listed cost is counted on top of its children's total.
                        item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                        item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                    }
                }
                // SalvaCusto returns void, so this call starts the update of ID_PAI's row without
                // waiting for it to finish.
                csto.SalvaCusto(NewCusto, ID_PAI, StrConn);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }


        /// <summary>
        /// Level 2: sums the cost rows of the child product ID_PAI in the same way, saves that sum
        /// to ID_PAI's row and returns the one-element list to SomaCusto1. A failure in CalcCusto
        /// or in a deeper level surfaces in the awaiting caller.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto2(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto = new List<ListSoma>();
            NewCusto.Add(new ListSoma(0, 0));
            // ListCusto is read only after this await, so the rows used below are the ones
            // CalcCusto loaded for this ID_PAI.
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    // A new SomaCusto per structured row starts the next level, with its own
                    // reader, accumulator and save.
                    var NewCusto3 = await csto.SomaCusto3(StrConn, c.id_prod);
                    // Both loops run over one-element lists, so this performs exactly one addition
                    // of the child's two totals.
                    foreach (var item in NewCusto3)
                        foreach (var xitem in NewCusto)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                // The row's own cost is added after any child total, matching the order used in
                // SomaCusto1.
                foreach (var item in NewCusto)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            // The save starts before the list is returned and is not awaited, so the caller may
            // carry on before the update finishes.
            SalvaCusto(NewCusto, ID_PAI, StrConn);
            return NewCusto;
        }

        /// <summary>
        /// Level 3: same accumulation and save for ID_PAI; for structured rows it descends into
        /// SomaCusto4.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto3(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto = new List<ListSoma>();
            NewCusto.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto4 = await csto.SomaCusto4(StrConn, c.id_prod);
                    foreach (var item in NewCusto4)
                        foreach (var xitem in NewCusto)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto, ID_PAI, StrConn);
            return NewCusto;
        }

        /// <summary>
        /// Level 4: same pattern, descending into SomaCusto5 for rows flagged contem_estrutura.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto4(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto = new List<ListSoma>();
            NewCusto.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto5 = await csto.SomaCusto5(StrConn, c.id_prod);
                    foreach (var item in NewCusto5)
                        foreach (var xitem in NewCusto)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto, ID_PAI, StrConn);
            return NewCusto;
        }

        /// <summary>
        /// Level 5: same pattern, descending into SomaCusto6.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto5(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto = new List<ListSoma>();
            NewCusto.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto6 = await csto.SomaCusto6(StrConn, c.id_prod);
                    foreach (var item in NewCusto6)
                        foreach (var xitem in NewCusto)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto, ID_PAI, StrConn);
            return NewCusto;
        }

        /// <summary>
        /// Level 6: same pattern, but the accumulator is named NewCusto7, and NewCusto holds the
        /// child result from SomaCusto7.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto6(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto7 = new List<ListSoma>();
            NewCusto7.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto = await csto.SomaCusto7(StrConn, c.id_prod);
                    foreach (var item in NewCusto)
                        foreach (var xitem in NewCusto7)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto7)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto7, ID_PAI, StrConn);
            return NewCusto7;
        }


        /// <summary>
        /// Level 7: NewCusto8 is this level's accumulator; structured rows descend into SomaCusto8.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto7(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto8 = new List<ListSoma>();
            NewCusto8.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto = await csto.SomaCusto8(StrConn, c.id_prod);
                    foreach (var item in NewCusto)
                        foreach (var xitem in NewCusto8)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto8)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto8, ID_PAI, StrConn);
            return NewCusto8;
        }


        /// <summary>
        /// Level 8: NewCusto9 is this level's accumulator; structured rows descend into SomaCusto9.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto8(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto9 = new List<ListSoma>();
            NewCusto9.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto = await csto.SomaCusto9(StrConn, c.id_prod);
                    foreach (var item in NewCusto)
                        foreach (var xitem in NewCusto9)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto9)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto9, ID_PAI, StrConn);
            return NewCusto9;
        }

        /// <summary>
        /// Level 9: NewCusto10 is this level's accumulator; structured rows descend into
        /// SomaCusto10, the last level.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto9(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto10 = new List<ListSoma>();
            NewCusto10.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                if (c.contem_estrutura)
                {
                    var csto = new SomaCusto();
                    var NewCusto = await csto.SomaCusto10(StrConn, c.id_prod);
                    foreach (var item in NewCusto)
                        foreach (var xitem in NewCusto10)
                        {
                            xitem.custo_com_imp = xitem.custo_com_imp + item.custo_com_imp;
                            xitem.custo_sem_imp = xitem.custo_sem_imp + item.custo_sem_imp;
                        }
                }
                foreach (var item in NewCusto10)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto10, ID_PAI, StrConn);
            return NewCusto10;
        }

        /// <summary>
        /// Last level: it ignores contem_estrutura and just adds the listed costs of every row, so
        /// any structure below this depth contributes only those listed costs.
        /// </summary>
        public async Task<List<ListSoma>> SomaCusto10(string StrConn, int ID_PAI)
        {
            var Custo = new SelectCusto();
            var NewCusto11 = new List<ListSoma>();
            NewCusto11.Add(new ListSoma(0, 0));
            await Custo.CalcCusto(StrConn, ID_PAI);

            foreach (var c in Custo.ListCusto)
            {
                foreach (var item in NewCusto11)
                {
                    item.custo_com_imp = item.custo_com_imp + c.custo_com_imp;
                    item.custo_sem_imp = item.custo_sem_imp + c.custo_sem_imp;
                }
            }
            SalvaCusto(NewCusto11, ID_PAI, StrConn);
            return NewCusto11;
        }

        /// <summary>
        /// Writes one with-tax and one without-tax cost into the produto_cad row whose id_prod
        /// equals Id_PaiPrincipal. Every caller in this class passes a one-element list.
        /// </summary>
        public async void SalvaCusto(List<ListSoma> NewCusto, int Id_PaiPrincipal, string StrConn)
        {
            string UPDATE = "";
            // Each pass overwrites UPDATE, so only the last item's statement would be run. With
            // the one-element lists used here, that is the single total.
            foreach (var c in NewCusto)
                UPDATE = "update produto_cad set custo_com_imp ='" + c.custo_com_imp.ToString().Replace(",", ".") + "', custo_sem_imp ='" + c.custo_sem_imp.ToString().Replace(",", ".") + "' where id_prod = '" + Id_PaiPrincipal + "'";
            await Update.ExcSql(SharedVariables.apps.StrConn, UPDATE);
        }
    }
}
