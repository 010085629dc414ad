/*
 * Holds six int properties filled by its only constructor. Every one has a public setter, so the
 * values can change after construction, and none of them can be null.
 */
namespace EvreVik.ViewModel
{
    public class ClassPetConfig
    {
        public int id_config { get; set; }

        public int id_grupo_racao { get; set; }

        public int id_grupo_vacina { get; set; }

        public int id_grupo_banho { get; set; }

        public int id_grupo_tosa { get; set; }

        /// <summary>
        /// dias_notificar is kept as a raw count; nothing here checks it for zero or negative
        /// values.
        /// </summary>
        public int dias_notificar { get; set; }

        public ClassPetConfig(int id_config, int id_grupo_racao, int id_grupo_vacina, int id_grupo_banho, int id_grupo_tosa, int dias_notificar)
        {
            this.id_config = id_config;
            this.id_grupo_racao = id_grupo_racao;
            this.id_grupo_vacina = id_grupo_vacina;
            this.id_grupo_banho = id_grupo_banho;
            this.id_grupo_tosa = id_grupo_tosa;
            this.dias_notificar = dias_notificar;
        }
    }
}
