/*
 * Data record joining an id_pet to a product id, a group id and one dated service entry, with two
 * bool flags. The constructor copies all eight arguments and nothing else runs.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetCronoBanhoTosa
    {
        public int id_banho_tosa { get; set; }

        public int id_prod { get; set; }

        public int id_grupo { get; set; }

        public int id_pet { get; set; }

        public string desc_servico { get; set; }

        /// <summary>
        /// data_servico is a non-nullable DateTime, so it always carries some date and time; no
        /// time-of-day trimming happens here.
        /// </summary>
        public DateTime data_servico { get; set; }

        public bool servi_realizado { get; set; }

        public bool lancado_venda { get; set; }

        public ClassPetCronoBanhoTosa(int id_banho_tosa, int id_prod, int id_grupo, int id_pet, string desc_servico, DateTime data_servico, bool servi_realizado, bool lancado_venda)
        {
            this.id_banho_tosa = id_banho_tosa;
            this.id_prod = id_prod;
            this.id_grupo = id_grupo;
            this.id_pet = id_pet;
            this.desc_servico = desc_servico;
            this.data_servico = data_servico;
            this.servi_realizado = servi_realizado;
            this.lancado_venda = lancado_venda;
        }
    }
}
