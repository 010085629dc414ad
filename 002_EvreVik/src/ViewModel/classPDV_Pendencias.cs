/*
 * Typed form of one pending entry, with numbers, a date and a flag where RowPendencias holds
 * strings, filled through its constructor.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classPDV_Pendencias
    {
        public int id { get; set; }
        public String status { get; set; }
        /// <summary>
        /// Unsigned, so it holds 0 to 4294967295 and never a negative number.
        /// </summary>
        public UInt32 num_nfce { get; set; }
        public String chave { get; set; }
        public DateTime data_emissao { get; set; }
        public int id_destinatario { get; set; }
        public String dest_cnpj_cpf { get; set; }
        public String dest_razao_social { get; set; }
        public String pdv_nome_cliente { get; set; }
        public String operador { get; set; }
        /// <summary>
        /// A decimal here, against the string tot_vnf in RowPendencias.
        /// </summary>
        public decimal tot_vnf { get; set; }
        /// <summary>
        /// Has no counterpart in RowPendencias, so its value comes from whatever code builds this
        /// object; status is kept beside it as text.
        /// </summary>
        public bool cancelado { get; set; }
        public String nprot { get; set; }
        public String xjust { get; set; }
        /// <summary>
        /// A plain int here, while RowPendencias holds uf_ibge as a string.
        /// </summary>
        public int uf_ibge { get; set; }


        /// <summary>
        /// Assigns all fifteen arguments to the properties of the same name, without checks or
        /// conversion.
        /// </summary>
        public classPDV_Pendencias(int id,
                                   String status,
                                   UInt32 num_nfce,
                                   String chave,
                                   DateTime data_emissao,
                                   int id_destinatario,
                                   String dest_cnpj_cpf,
                                   String dest_razao_social,
                                   String pdv_nome_cliente,
                                   String operador,
                                   decimal tot_vnf,
                                   bool cancelado,
                                   String nprot,
                                   String xjust,
                                   int uf_ibge
                                   )
        {
            this.id = id;
            this.status = status;
            this.num_nfce = num_nfce;
            this.chave = chave;
            this.data_emissao = data_emissao;
            this.id_destinatario = id_destinatario;
            this.dest_cnpj_cpf = dest_cnpj_cpf;
            this.dest_razao_social = dest_razao_social;
            this.pdv_nome_cliente = pdv_nome_cliente;
            this.operador = operador;
            this.tot_vnf = tot_vnf;
            this.cancelado = cancelado;
            this.nprot = nprot;
            this.xjust = xjust;
            this.uf_ibge = uf_ibge;
        }
    }
}
