/*
 * Display-ready record for one pet and its owner. It repeats all ten properties of
 * ClassPetNotificacao and adds a loaded BitmapImage, a servicos text and three more string
 * properties. Because foto is a WPF BitmapImage, any code that builds the record needs
 * System.Windows.Media.Imaging. The constructor copies all fifteen arguments unchanged.
 */
using System;
using System.Windows.Media.Imaging;

namespace EvreVik.ViewModel
{
    public class ClassPetNotificFinal
    {
        public int id_clifor { get; set; }

        public int id_pet { get; set; }

        public DateTime data_emissao { get; set; }

        public string razaosocial { get; set; }

        public string nome_pet { get; set; }

        public string numerofone { get; set; }

        public BitmapImage foto { get; set; }

        public string prod1 { get; set; }

        public string servicos { get; set; }

        /// <summary>
        /// RacaoVisivel, ServicoVisivel and btnExluirVacina are plain strings, not bool or
        /// Visibility values, so whatever consumes them has to interpret the text itself.
        /// </summary>
        public string RacaoVisivel { get; set; }

        public string ServicoVisivel { get; set; }

        public int duracao_racao { get; set; }

        public int banho_dias { get; set; }

        public int tosa_dias { get; set; }

        public string btnExluirVacina { get; set; }

        public ClassPetNotificFinal(int id_clifor, int id_pet, DateTime data_emissao, string razaosocial,
            string nome_pet, string numerofone, BitmapImage foto, string prod1, string servicos,
            string RacaoVisivel, string ServicoVisivel, int duracao_racao, int banho_dias, int tosa_dias,
            string btnExluirVacina )
        {
            this.id_clifor = id_clifor;
            this.id_pet = id_pet;
            this.data_emissao = data_emissao;
            this.razaosocial = razaosocial;
            this.nome_pet = nome_pet;
            this.numerofone = numerofone;
            this.foto = foto;
            this.prod1 = prod1;
            this.servicos = servicos;
            this.RacaoVisivel = RacaoVisivel;
            this.ServicoVisivel = ServicoVisivel;
            this.duracao_racao = duracao_racao;
            this.banho_dias = banho_dias;
            this.tosa_dias = tosa_dias;
            this.btnExluirVacina = btnExluirVacina;
        }
    }
}
