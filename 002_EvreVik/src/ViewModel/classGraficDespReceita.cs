/*
 * Holds one row of tot_pagar, id_conta_contabil and desc_conta, plus a percent that is passed in
 * rather than computed from tot_pagar.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvreVik.ViewModel
{
    public class classGraficDespReceita
    {
        public decimal tot_pagar { get; set; }
        public int id_conta_contabil { get; set; }
        public decimal percent { get; set; }
        public string desc_conta { get; set; }

        public classGraficDespReceita(decimal tot_pagar, int id_conta_contabil, decimal percent, string desc_conta)
        {
            this.tot_pagar = tot_pagar;
            this.id_conta_contabil = id_conta_contabil;
            this.percent = percent;
            this.desc_conta = desc_conta;
        }
    }
}
