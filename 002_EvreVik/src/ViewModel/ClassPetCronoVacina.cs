/*
 * Same shape as ClassPetCronoBanhoTosa without id_grupo: seven properties, all copied by the
 * constructor. aplicada and lancado_venda are independent bool flags that nothing here keeps
 * consistent with each other or with data_aplicacao.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetCronoVacina
    {
        public int id_crono_vacina { get; set; }

        public int id_prod { get; set; }

        public int id_pet { get; set; }

        public string desc_vacina { get; set; }

        public DateTime data_aplicacao { get; set; }

        public bool aplicada { get; set; }

        public bool lancado_venda { get; set; }

        public ClassPetCronoVacina(int id_crono_vacina, int id_prod, int id_pet, string desc_vacina, DateTime data_aplicacao, bool aplicada, bool lancado_venda)
        {
            this.id_crono_vacina = id_crono_vacina;
            this.id_prod = id_prod;
            this.id_pet = id_pet;
            this.desc_vacina = desc_vacina;
            this.data_aplicacao = data_aplicacao;
            this.aplicada = aplicada;
            this.lancado_venda = lancado_venda;
        }
    }
}
