/*
 * Holds an id_grupo and desc_grupo with three decimals: valor, totalFat and vPorcent. The
 * constructor stores vPorcent as passed rather than deriving it from valor and totalFat, so
 * nothing here keeps the three consistent.
 */
namespace EvreVik.ViewModel
{
   public class classGrupoPartFat
    {
        public int id_grupo { get; set; }
        public string desc_grupo { get; set; }
        public decimal valor { get; set; }
        public decimal totalFat { get; set; }
        public decimal vPorcent { get; set; }

       
        public classGrupoPartFat(int id_grupo, string desc_grupo, decimal valor, decimal totalFat, decimal vPorcent)
        {
            this.id_grupo = id_grupo;
            this.desc_grupo = desc_grupo;
            this.valor = valor;
            this.totalFat = totalFat;
            this.vPorcent = vPorcent;      
        }
    }
}
