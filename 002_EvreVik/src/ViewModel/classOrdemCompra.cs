/*
 * classOrdemCompra holds one order header in typed form: client ids and contact, data_pedido,
 * payment term, fase, total, freight, user, notes, data_entrega, transport, fracionamento,
 * dias_atrazo, the cancelada flag, email data and data_prev_entrega, set by a 21-argument
 * constructor. RootOrdemCompra wraps an array of RowOrdemCompra, which repeats these fields as
 * strings in another order, so a conversion must parse each value and pass it by constructor
 * position. Its shape follows classOrcamentoPedido, but it has fewer fields and names its flag
 * cancelada.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classOrdemCompra
    {

        public int id_ordem { get; set; }
        public int id_clifor { get; set; }

        public string cnpj_cpf { get; set; }

        public string razaosocial { get; set; }
        public string fone { get; set; }
        public DateTime data_pedido { get; set; }
        public int id_prazo_pag { get; set; }

        public string desc_prazo { get; set; }
        public string fase { get; set; }
        /// <summary>
        /// vlr_tot_ped is stored as given and is not derived from any item lines here.
        /// </summary>
        public decimal vlr_tot_ped { get; set; }
        public int tipo_frete { get; set; }
        public int id_user { get; set; }
        public string ped_obs { get; set; }

        /// <summary>
        /// data_entrega is a string, so it can be copied from the row as is, while
        /// data_prev_entrega is a DateTime and must be parsed.
        /// </summary>
        public string data_entrega { get; set; }

        public int id_transp { get; set; }



        public int fracionamento { get; set; }

        /// <summary>
        /// dias_atrazo is stored as passed and is not worked out from data_prev_entrega here, so it
        /// only changes when a caller sets it.
        /// </summary>
        public int dias_atrazo { get; set; }

        public bool cancelada { get; set; }

        public int id_email { get; set; }

        public string email { get; set; }

        /// <summary>
        /// data_prev_entrega comes last in the constructor, after email, and not next to
        /// data_pedido as in the row.
        /// </summary>
        public DateTime data_prev_entrega { get; set; }

        /// <summary>
        /// Each argument is assigned to the property of the same name, and nothing is checked, so
        /// nulls, negative ids or a swapped pair of int arguments are kept as given.
        /// </summary>
        public classOrdemCompra(int id_ordem,
            int id_clifor,
            string cnpj_cpf,
            string razaosocial,
            string fone,
            DateTime data_pedido,
            int id_prazo_pag,
            string desc_prazo,
            string fase,
            decimal vlr_tot_ped,
            int tipo_frete,
            int id_user,
            string ped_obs,
            string data_entrega,
            int id_transp,
            int fracionamento,
            int dias_atrazo,
            bool cancelada,
            int id_email,
            string email,
            DateTime data_prev_entrega
            )
        {
            this.id_ordem = id_ordem;
            this.id_clifor = id_clifor;
            this.cnpj_cpf = cnpj_cpf;
            this.razaosocial = razaosocial;
            this.fone = fone;
            this.data_pedido = data_pedido;
            this.id_prazo_pag = id_prazo_pag;
            this.desc_prazo = desc_prazo;
            this.fase = fase;
            this.vlr_tot_ped = vlr_tot_ped;
            this.tipo_frete = tipo_frete;
            this.id_user = id_user;
            this.ped_obs = ped_obs;
            this.data_entrega = data_entrega;
            this.id_transp = id_transp;
            this.fracionamento = fracionamento;
            this.dias_atrazo = dias_atrazo;
            this.cancelada = cancelada;
            this.id_email = id_email;
            this.email = email;
            this.data_prev_entrega = data_prev_entrega;


        }


    }

    public class RootOrdemCompra
    {
        public RowOrdemCompra[] rows { get; set; }

    }


    /// <summary>
    /// Every value in this row is text, so fields such as vlr_tot_ped, cancelada or
    /// data_prev_entrega still need conversion to their typed forms.
    /// </summary>
    public class RowOrdemCompra
    {
        public string fase { get; set; }
        public string id_ordem { get; set; }
      
        public string id_clifor { get; set; }
        public string cnpj_cpf { get; set; }
        public string razaosocial { get; set; }
        public string fone { get; set; }
        public string data_pedido { get; set; }
        public string data_prev_entrega { get; set; }
        public string data_entrega { get; set; }
        public string dias_atrazo { get; set; }

        public string id_prazo_pag { get; set; }

        public string desc_prazo { get; set; }
        public string vlr_tot_ped { get; set; }
        public string tipo_frete { get; set; }
        public string id_user { get; set; }

        public string ped_obs { get; set; }

        public string id_transp { get; set; }

        public string fracionamento { get; set; }

        public string cancelada { get; set; }

        public string id_email { get; set; }
        public string email { get; set; }
 

    }


}
