/*
 * Holds one payment entry with typed values: Valor as decimal, data_vencimento as DateTime and
 * both ids as int.
 */
using System;

namespace EvreVik.ViewModel
{
    public class Pagamentos
    {
        public int id_dup { get; set; }
        public String ndup { get; set; }
        public String metodpag_nfe { get; set; }
        public String desc_metodo { get; set; }
        public decimal Valor { get; set; }
        public DateTime data_vencimento { get; set; }
        public int id_banco_contas { get; set; }

        /// <summary>
        /// Copies each of the seven arguments into the property of the same name without checks, so
        /// null strings and any decimal or date are stored as given.
        /// </summary>
        public Pagamentos(int id_dup,
                          String ndup,
                          String metodpag_nfe,
                          String desc_metodo,
                          decimal Valor,
                          DateTime data_vencimento,
                          int id_banco_contas)
        {
            this.id_dup = id_dup;
            this.ndup = ndup;
            this.metodpag_nfe = metodpag_nfe;
            this.desc_metodo = desc_metodo;
            this.Valor = Valor;
            this.data_vencimento = data_vencimento;
            this.id_banco_contas = id_banco_contas;
        }
    }
}
