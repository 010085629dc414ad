/*
 * Holds one service order header. It carries ids for the order, client, user, transport and
 * payment term, the client and transport text stored next to those ids, an int fase_pedido, the
 * order total, flags and two dates. There is no behavior beyond the constructor copying its 22
 * arguments.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPedidoServico
    {
        public int id_pedido { get; set; }
        public int id_clifor { get; set; }
        public string cpf_cnpj { get; set; }
        public string razao_social { get; set; }
        /// <summary>
        /// fase_pedido is a bare int; the values it may take are not defined in this class.
        /// </summary>
        public int fase_pedido { get; set; }
        public decimal vlr_tot_ped { get; set; }
        public int id_user { get; set; }
        public int tipo_frete { get; set; }
        public int id_transp { get; set; }
        public string transp_nome { get; set; }
        public string fone_1 { get; set; }
        public string fone_2 { get; set; }
        public string email { get; set; }
        public int id_prazo_pag { get; set; }
        public bool cancelado { get; set; }
        public string tipo { get; set; }
        public int id_nfe_entrada { get; set; }
        public int num_nf_cliente { get; set; }
        public bool novo_servico { get; set; }
        public DateTime data_pedido { get; set; }
        public string ped_obs_geral { get; set; }
        /// <summary>
        /// Both dates are non-nullable DateTime values, so finalizacao_serv always holds some date
        /// and there is no null to mark it unset.
        /// </summary>
        public DateTime finalizacao_serv { get; set; }

        /// <summary>
        /// Positional order matters here. Runs such as id_user, tipo_frete and id_transp are all
        /// int, and fone_1, fone_2 and email are all string, so swaps still compile.
        /// </summary>
        public ClassPedidoServico(int id_pedido, int id_clifor, string cpf_cnpj, string razao_social,
            int fase_pedido, decimal vlr_tot_ped, int id_user, int tipo_frete, int id_transp, string transp_nome,
            string fone_1, string fone_2, string email, int id_prazo_pag, bool cancelado, string tipo, int id_nfe_entrada, 
            int num_nf_cliente, bool novo_servico, DateTime data_pedido, string ped_obs_geral, DateTime finalizacao_serv)
        {
            this.id_pedido = id_pedido;
            this.id_clifor = id_clifor;
            this.cpf_cnpj = cpf_cnpj;
            this.razao_social = razao_social;
            this.fase_pedido = fase_pedido;
            this.vlr_tot_ped = vlr_tot_ped;
            this.id_user = id_user;
            this.tipo_frete = tipo_frete;
            this.id_transp = id_transp;
            this.transp_nome = transp_nome;
            this.fone_1 = fone_1;
            this.fone_2 = fone_2;
            this.email = email;
            this.id_prazo_pag = id_prazo_pag;
            this.cancelado = cancelado;
            this.tipo = tipo;
            this.id_nfe_entrada = id_nfe_entrada;
            this.num_nf_cliente = num_nf_cliente;
            this.novo_servico = novo_servico;
            this.data_pedido = data_pedido;
            this.ped_obs_geral = ped_obs_geral;
            this.finalizacao_serv = finalizacao_serv;
        }
    }
}
