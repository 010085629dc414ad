/*
 * Holds four strings: codigo, grupo_cst, descricao and desc_reduziada. Because codigo stays a
 * string, leading zeros are kept exactly, and the constructor performs no checks.
 */
namespace EvreVik.ViewModel
{
 public class classEnqIPI
    {
        public string codigo { get; set; }
        public string grupo_cst { get; set; }
        public string descricao { get; set; }
        public string desc_reduziada { get; set; }


        public classEnqIPI(string codigo, string grupo_cst, string descricao, string desc_reduziada)
        {
            this.codigo = codigo;
            this.grupo_cst = grupo_cst;
            this.descricao = descricao;
            this.desc_reduziada = desc_reduziada;

        }
    }
}
