/*
 * Holds an id, a parent index, a parent id, a product id, a seta string and an expand flag, all
 * assigned by the single constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Npgsql;


namespace EvreVik
{
    public class classAuxExpand 
    {
      public int id { get; set; }
      public int idx_pai { get; set; }
      public int id_pai { get; set; }
      public int id_prod { get; set; }
      public string seta { get; set; }
      /// <summary>
      /// The false default never survives, because the constructor always assigns expand.
      /// </summary>
      public bool expand { get; set; } = false;
      public classAuxExpand(int id , int idx_pai, int id_pai,  int id_prod, string seta, bool expand )
      {
        this.id = id;
        this.idx_pai = idx_pai;
        this.id_pai = id_pai;
        this.id_prod = id_prod;
        this.seta = seta;
        this.expand = expand;
    }

    }

}
