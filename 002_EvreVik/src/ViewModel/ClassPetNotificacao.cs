/*
 * Ten-property record for one pet and its owner, with no image. ClassPetNotificFinal has these
 * same ten properties plus five more, so moving values across needs a property-by-property copy,
 * with foto and the extra strings supplied separately.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetNotificacao
    {
        public int id_clifor { get; set; }

        public int id_pet { get; set; }

        public DateTime data_emissao { get; set; }

        public string razaosocial { get; set; }

        public string nome_pet { get; set; }

        public string numerofone { get; set; }

        public string prod1 { get; set; }

        /// <summary>
        /// duracao_racao, banho_dias and tosa_dias are int counts stored as given; nothing here
        /// adds them to data_emissao.
        /// </summary>
        public int duracao_racao { get; set; }

        public int banho_dias { get; set; }

        public int tosa_dias { get; set; }

        public ClassPetNotificacao(int id_clifor, int id_pet, DateTime data_emissao, string razaosocial, string nome_pet,
            string numerofone, string prod1, int duracao_racao, int banho_dias, int tosa_dias)
        {
            this.id_clifor = id_clifor;
            this.id_pet = id_pet;
            this.data_emissao = data_emissao;
            this.razaosocial = razaosocial;
            this.nome_pet = nome_pet;
            this.numerofone = numerofone;
            this.prod1 = prod1;
            this.duracao_racao = duracao_racao;
            this.banho_dias = banho_dias;
            this.tosa_dias = tosa_dias;
        }
    }
}
