/*
 * classOrcamentoPedido holds one pedido header in typed form: client ids and contact, data_pedido,
 * payment term, phase fields, total, freight, user and transport ids, notes and several bool
 * flags, all filled by a 27-argument constructor. RootOrcamentoPedido wraps an array of
 * RowOrcamentoPedido rows whose fields are all strings and arranged in a different order. Building
 * the typed object from a row therefore needs each value parsed and passed in the constructor's
 * order. The row also carries data_prev_entrega, which this class has no property for.
 */
using System;

namespace EvreVik.ViewModel
{
 public   class classOrcamentoPedido
    {

        public int id_pedido { get; set; }
        public int id_clifor { get; set; }

        public string cnpj_cpf { get; set; }

        public string razaosocial { get; set; }
        public string fone { get; set; }
        /// <summary>
        /// data_pedido is a DateTime here but text in the row, so it must be parsed first.
        /// </summary>
        public DateTime data_pedido { get; set; }
        public int id_prazo_pag { get; set; }

        public string desc_prazo { get; set; }
        public string fase_pedido { get; set; }
        /// <summary>
        /// vlr_tot_ped is stored as given; nothing here sums item values into it.
        /// </summary>
        public decimal vlr_tot_ped { get; set; }
        public int tipo_frete { get; set; }
        public int id_user { get; set; }
        public string ped_obs { get; set; }

        /// <summary>
        /// finalizacao_op is a string, so any format the caller passes is kept without parsing.
        /// </summary>
        public string finalizacao_op { get; set; }

        public int id_transp { get; set; }

        /// <summary>
        /// orcamento_conf, cancelado and libera_producao are set independently, and the class
        /// enforces no combination among them.
        /// </summary>
        public bool orcamento_conf { get; set; }

        public int fracionamento { get; set; }

        /// <summary>
        /// dias_atrazo is stored as passed and is not worked out from data_pedido or any other date
        /// here, so it stays at its constructed value unless a caller resets it.
        /// </summary>
        public int dias_atrazo { get; set; }

        public bool cancelado { get; set; }

        public bool libera_producao { get; set; }

        public int id_email { get; set;}

        public string email { get; set; }

        public string tipo { get; set; }

        public string fase_pcp { get; set; }

        public string num_oc_cliente { get; set; }

        public string uf { get; set; }

        public int id_representante { get; set; }

        /// <summary>
        /// Parameters map one to one, in declaration order, with no validation, so swapping two
        /// same-typed arguments such as id_clifor and id_user still compiles and is stored
        /// silently.
        /// </summary>
        public classOrcamentoPedido(int id_pedido,
            int id_clifor,
            string cnpj_cpf,
            string razaosocial,
            string fone,
            DateTime data_pedido,
            int id_prazo_pag,
            string desc_prazo,
            string fase_pedido,
            decimal vlr_tot_ped,
            int tipo_frete,
            int id_user,
            string ped_obs,
            string finalizacao_op,
            int id_transp,
            bool orcamento_conf,
            int fracionamento,
            int dias_atrazo,
            bool cancelado,
            bool libera_producao,
            int id_email,
            string email,
            string tipo,
            string fase_pcp,
            string num_oc_cliente,
            string uf,
            int id_representante)
        {
            this.id_pedido = id_pedido;
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.data_pedido = data_pedido;
            this.id_prazo_pag = id_prazo_pag;
            this.desc_prazo = desc_prazo;
            this.fase_pedido = fase_pedido;
            this.vlr_tot_ped = vlr_tot_ped;
            this.tipo_frete = tipo_frete;
            this.id_user = id_user;
            this.ped_obs = ped_obs;
            this.finalizacao_op = finalizacao_op;
            this.id_transp = id_transp;
            this.orcamento_conf = orcamento_conf;
            this.fracionamento = fracionamento;
            this.dias_atrazo = dias_atrazo;
            this.cancelado = cancelado;
            this.libera_producao = libera_producao;
            this.id_email = id_email;
            this.email = email;
            this.tipo = tipo;
            this.fase_pcp = fase_pcp;
            this.num_oc_cliente = num_oc_cliente;
            this.uf = uf;
            this.id_representante = id_representante;

        }
    }

    public class RootOrcamentoPedido
    {
        public RowOrcamentoPedido[] rows { get; set; }

    }


    /// <summary>
    /// The row orders its fields differently from the typed class, beginning with fase_pedido, and
    /// holds every value as a string.
    /// </summary>
    public class RowOrcamentoPedido
    {
        public string fase_pedido { get; set; }
        public string id_pedido { get; set; }
        public string num_oc_cliente { get; set; }
        public string id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }
        public string uf { get; set; }
        public string fone { get; set; }
        public string data_pedido { get; set; }

        /// <summary>
        /// data_prev_entrega has no property on classOrcamentoPedido, so it is lost when a row is
        /// converted into it.
        /// </summary>
        public string data_prev_entrega { get; set; }
        public string finalizacao_op { get; set; }
        public string dias_atrazo { get; set; }

        public string id_prazo_pag { get; set; }

        public string desc_prazo { get; set; }
        public string vlr_tot_ped { get; set; }
        public string tipo_frete { get; set; }
        public string id_user { get; set; }

        public string ped_obs { get; set; }

        public string id_transp { get; set; }

        public string orcamento_conf { get; set; }

        public string fracionamento { get; set; }

        public string cancelado { get; set; }

        public string libera_producao { get; set; }

        public string id_email { get; set; }
        public string email { get; set; }
        public string tipo { get; set; }
        public string fase_pcp { get; set; }
        public string id_representante { get; set; }

    }

}
