/*
 * Fifteen-property record keyed by id and id_ped_serv, holding descriptive strings, three DateTime
 * values, one decimal, an int fase and two bool flags. The constructor copies every argument and
 * validates nothing.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassProdServ
    {
        public int id { get; set; }

        public int id_ped_serv { get; set; }

        public string descricao_prod { get; set; }

        public string marca { get; set; }

        public string modelo { get; set; }

        public string num_serie { get; set; }

        public DateTime data_fabricacao { get; set; }

        public bool em_garantia { get; set; }

        public string desc_servico_cli { get; set; }

        public string desc_serv_realizado { get; set; }

        public DateTime data_prev_entrega { get; set; }

        /// <summary>
        /// data_finalizado cannot be null, so whenever the caller has no such date it must still
        /// pass some DateTime value.
        /// </summary>
        public DateTime data_finalizado { get; set; }

        public decimal vlr_servico { get; set; }

        /// <summary>
        /// fase is a bare int with no range check here, and cancelado is a separate flag, so a row
        /// can have cancelado set at any fase value.
        /// </summary>
        public int fase { get; set; }

        public bool cancelado { get; set; }

        public ClassProdServ(int id, int id_ped_serv, string descricao_prod, string marca, string modelo, string num_serie, DateTime data_fabricacao, bool em_garantia,
                            string desc_servico_cli, string desc_serv_realizado, DateTime data_prev_entrega, DateTime data_finalizado, 
                            decimal vlr_servico, int fase, bool cancelado)
        {
            this.id = id;
            this.id_ped_serv = id_ped_serv;
            this.descricao_prod = descricao_prod;
            this.marca = marca;
            this.modelo = modelo;
            this.num_serie = num_serie;
            this.data_fabricacao = data_fabricacao;
            this.em_garantia = em_garantia;
            this.desc_servico_cli = desc_servico_cli;
            this.desc_serv_realizado = desc_serv_realizado;
            this.data_prev_entrega = data_prev_entrega;
            this.data_finalizado = data_finalizado;
            this.vlr_servico = vlr_servico;
            this.fase = fase;
            this.cancelado = cancelado;
        }
    }
}
