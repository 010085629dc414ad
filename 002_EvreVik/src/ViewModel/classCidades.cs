/*
 * Holds one row of four values, two ints and two strings, which the constructor assigns unchanged.
 * Nothing here checks that cod_estado and est_ibge agree.
 */
namespace EvreVik.ViewModel
{
   public class classCidades
    {
        public int cod_ibge { get; set; }
        public string nom_municipio { get; set; }
        public int cod_estado { get; set; }
        public string est_ibge { get; set; }

        public classCidades(int cod_ibge, string nom_municipio, int cod_estado, string est_ibge)
        {
            this.cod_ibge = cod_ibge;
            this.nom_municipio = nom_municipio;
            this.cod_estado = cod_estado;
            this.est_ibge = est_ibge;
        }

    }
}
