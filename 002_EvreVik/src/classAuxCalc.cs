/*
 * Pairs a parent id with a cost and a flag marking whether that cost is already calculated.
 */
using System.Windows;
using System.Windows.Controls;
using Npgsql;


namespace EvreVik
{
    public class classAuxCalc 
    {
      public int id_pai { get; set; }
      public decimal custo { get; set; }
      /// <summary>
      /// The only constructor always overwrites this default.
      /// </summary>
      public bool ja_calculado { get; set; } = true;
      public classAuxCalc(int id_pai, decimal custo, bool ja_calculado)
      {
        this.id_pai = id_pai;
        this.custo = custo;
        this.ja_calculado = ja_calculado;
      }

    }

}
