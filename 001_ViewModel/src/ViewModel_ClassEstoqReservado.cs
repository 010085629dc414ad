/*
 * Typed and text forms of one record. classEstoqReservado holds parsed values and can be built
 * empty or from fourteen arguments. RootEstoqResevadoTela wraps a rows array of
 * RowEstoqResevadoTela, which has the same fields as strings but no Tipo. Turning a row into the
 * typed class therefore means parsing each value and supplying Tipo separately.
 */
using System;

namespace ViewModel //Define o Escopo
{
    public class classEstoqReservado
    {
        public string Tipo { get; set; }
        public int id { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public int id_user { get; set; }
        public string nome { get; set; }
        public int id_pedido { get; set; }
        public Decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public int id_nfe { get; set; }
        public int id_nfse { get; set; }
        public int id_nf_prod { get; set; }
        public int ax_padrao { get; set; }

        /// <summary>
        /// Leaves strings null and every number 0, so a caller can set properties one by one.
        /// </summary>
        public classEstoqReservado(){}

        public classEstoqReservado(string Tipo, int id, int id_prod, string codigo,string descricao, int id_user,string nome, int id_pedido,Decimal qtd,string unid_uso,int id_nfe, int id_nfse, int id_nf_prod, int ax_padrao)
        {
            this.Tipo = Tipo;
            this.id = id;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.id_user= id_user;
            this.nome = nome;
            this.id_pedido = id_pedido;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.id_nfe = id_nfe;
            this.id_nfse = id_nfse;
            this.id_nf_prod = id_nf_prod;
            this.ax_padrao = ax_padrao;
        } 
    }

    public class RootEstoqResevadoTela
    {
        /// <summary>
        /// A deserializer leaves this null when the payload has no rows key; check it before
        /// iterating.
        /// </summary>
        public RowEstoqResevadoTela[] rows { get; set; }
    }

    public class RowEstoqResevadoTela
    {
        public string id { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string id_user { get; set; }
        public string nome { get; set; }
        public string id_pedido { get; set; }
        /// <summary>
        /// Quantity as text. Parse it to decimal with an explicit culture, since comma-decimal and
        /// dot-decimal cultures read the same text differently.
        /// </summary>
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string id_nfe { get; set; }
        public string id_nfse { get; set; }
        public string id_nf_prod { get; set; }
        public string ax_padrao { get; set; }
    }
}
