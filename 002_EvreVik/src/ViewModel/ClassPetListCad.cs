/*
 * Flat row of nineteen properties for one pet that mixes its ids with text carried alongside them
 * (razaosocial, especie, raca and three product descriptions), so each id and its matching text
 * travel together without any lookup. The constructor copies every argument in declared order and
 * performs no checks.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetListCad
    {
        public int id_pet { get; set; }

        public int id_clifor { get; set; }

        public string razaosocial { get; set; }

        public string nome_pet { get; set; }

        public DateTime data_nascto { get; set; }

        public int id_especie { get; set; }

        public string especie { get; set; }

        public int id_raca { get; set; }

        public string raca { get; set; }

        /// <summary>
        /// The three product slots are separate id/description pairs rather than a collection, so
        /// reading code has to handle each slot by name. An unused slot still holds some int id,
        /// because int cannot be null.
        /// </summary>
        public int id_prod_opcao1 { get; set; }

        public string desc_prod_opcao1 { get; set; }

        public int id_prod_opcao2 { get; set; }

        public string desc_prod_opcao2 { get; set; }

        public int id_prod_opcao3 { get; set; }

        public string desc_prod_opcao3 { get; set; }

        public int duracao_racao { get; set; }

        /// <summary>
        /// foto_pet stays a string and is not turned into an image here, unlike
        /// ClassPetNotificFinal.foto, which holds a BitmapImage.
        /// </summary>
        public string foto_pet { get; set; }

        public int tosa_dias { get; set; }

        public int banho_dias { get; set; }

        public ClassPetListCad(int id_pet, int id_clifor, string razaosocial, string nome_pet, DateTime data_nascto, int id_especie, string especie, 
            int id_raca, string raca, int id_prod_opcao1, string desc_prod_opcao1, int id_prod_opcao2, 
            string desc_prod_opcao2, int id_prod_opcao3, string desc_prod_opcao3, int duracao_racao, string foto_pet, int tosa_dias, int banho_dias)
        {
            this.id_pet = id_pet;
            this.id_clifor = id_clifor;
            this.razaosocial = razaosocial;
            this.nome_pet = nome_pet;
            this.data_nascto = data_nascto;
            this.id_especie = id_especie;
            this.especie = especie;
            this.id_raca = id_raca;
            this.raca = raca;
            this.id_prod_opcao1 = id_prod_opcao1;
            this.desc_prod_opcao1 = desc_prod_opcao1;
            this.id_prod_opcao2 = id_prod_opcao2;
            this.desc_prod_opcao2 = desc_prod_opcao2;
            this.id_prod_opcao3 = id_prod_opcao3;
            this.desc_prod_opcao3 = desc_prod_opcao3;
            this.duracao_racao = duracao_racao;
            this.foto_pet = foto_pet;
            this.tosa_dias = tosa_dias;
            this.banho_dias = banho_dias;
        }
    }
}
