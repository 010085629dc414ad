/*
 * Records one change from valor_anterior to valor_atual for the product given by id_prod and
 * codigo, with an id_clifor, the date and the user.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classHistoricoPrecoVenda
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public int id_clifor{ get; set; }
        /// <summary>
        /// No difference or percentage is derived; both values are kept as passed.
        /// </summary>
        public decimal valor_anterior { get; set; }
        public decimal valor_atual { get; set; }
        public DateTime data { get; set; }
        public int id_usuario { get; set; }
        /// <summary>
        /// Stored next to id_usuario rather than looked up, so it keeps whatever name was passed
        /// in.
        /// </summary>
        public string usuario_nome { get; set; }

        public classHistoricoPrecoVenda(int id, int id_prod, string codigo, int id_clifor, decimal valor_anterior, decimal valor_atual, DateTime data, int id_usuario, string usuario_nome)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.id_clifor = id_clifor;
            this.valor_anterior = valor_anterior;
            this.valor_atual = valor_atual;
            this.data = data;
            this.id_usuario = id_usuario;
            this.usuario_nome = usuario_nome;
        }
    }
}
