/*
 * Carries one commission detail row, with invoice, title and commission values plus dates, all set
 * by a single constructor call. It performs no calculation, so vct_comissao, vdup and prc_comissao
 * arrive already worked out by whoever builds the object.
 */
using System;

namespace EvreVik.ViewModel {
    public class ClassComissaoDetalhe {
        public int id_dup { get; set; }
        public string dest_razao_social { get; set; }
        public string num_comissao { get; set; }
        public int id_nfe { get; set; }
        public int num_nfe { get; set; }
        public string nome_rep { get; set; }
        /// <summary>
        /// DateTime fields are value types, so a row with no date still needs some value from the
        /// caller; default(DateTime) gives DateTime.MinValue.
        /// </summary>
        public DateTime data_emissao { get; set; }
        /// <summary>
        /// Money amounts use decimal, which keeps cents exact when totals are summed.
        /// </summary>
        public decimal tot_vnf { get; set; }
        public decimal vlr_titulo { get; set; }
        public string ndup_titulo { get; set; }
        public decimal prc_comissao { get; set; }
        public decimal vdup { get; set; }
        public DateTime vct_titulo { get; set; }
        public DateTime vct_comissao { get; set; }
        public bool pago { get; set; }
        /// <summary>
        /// These two day numbers come in closing-then-due order here, while
        /// classRepresentanteDoCliente takes them due-then-closing in its constructor; both are
        /// int, so swapping them compiles silently.
        /// </summary>
        public int repre_dia_fechamento { get; set; }
        public int repre_dia_vcto { get; set; }

        /// <summary>
        /// Seventeen positional parameters in property order; neighbouring ones of the same type,
        /// such as the strings or decimals, can be swapped without a compiler error.
        /// </summary>
        public ClassComissaoDetalhe(int id_dup,
                                    string dest_razao_social,
                                    string num_comissao,
                                    int id_nfe,
                                    int num_nfe,
                                    string nome_rep,
                                    DateTime data_emissao,
                                    decimal tot_vnf,
                                    decimal vlr_titulo,
                                    string ndup_titulo,
                                    decimal prc_comissao,
                                    decimal vdup,
                                    DateTime vct_titulo,
                                    DateTime vct_comissao,
                                    bool pago,
                                    int repre_dia_fechamento,
                                    int repre_dia_vcto) {
            this.id_dup = id_dup;
            this.dest_razao_social = dest_razao_social;
            this.num_comissao = num_comissao;
            this.id_nfe = id_nfe;
            this.num_nfe = num_nfe;
            this.nome_rep = nome_rep;
            this.data_emissao = data_emissao;
            this.tot_vnf = tot_vnf;
            this.vlr_titulo = vlr_titulo;
            this.ndup_titulo = ndup_titulo;
            this.prc_comissao = prc_comissao;
            this.vdup = vdup;
            this.vct_titulo = vct_titulo;
            this.vct_comissao = vct_comissao;
            this.pago = pago;
            this.repre_dia_fechamento = repre_dia_fechamento;
            this.repre_dia_vcto = repre_dia_vcto;
        }
    }
}
