/*
 * Data holders with public properties. classEstoque and classAlmoxarifado are built only through
 * their constructors. class_hist_mov_estoque is the typed form of a history row, while
 * RootHistMovEstoque and RowHistMovEstoque hold the same history as a rows array of strings. The
 * two history forms differ: the typed detail field is spelled destalhe but the text one detalhe,
 * qtd is a double rather than text, and data_ajuste is a DateTime. Mapping between them has to be
 * written field by field.
 */
using Newtonsoft.Json;
using System;

namespace ViewModel //Define o Escopo
{
    /// <summary>
    /// Has only a parameterized constructor, so Json.NET, if used on it, builds it through that
    /// constructor, matching JSON keys to parameter names.
    /// </summary>
    public class classEstoque
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public Decimal qtd { get; set; }
        public string unidade { get; set; }
        public int id_ax { get; set; }
        public string tip_estoque { get; set; }
        public string tipo_adj { get; set; }

        public Decimal VlrInfo { get; set; }
        public Decimal VlrDoAdj { get; set; }
        /// <summary>
        /// A plain settable flag; nothing in this class changes it when another property is set.
        /// </summary>
        public Boolean alterado { get; set; }

        public classEstoque(int id, int id_prod, string codigo, string descricao, Decimal qtd, string unidade, int id_ax, string tip_estoque, string tipo_adj,
                            Decimal VlrInfo, Decimal VlrDoAdj, Boolean alterado)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unidade = unidade;
            this.id_ax = id_ax;
            this.tip_estoque = tip_estoque;
            this.tipo_adj = tipo_adj;

            this.VlrInfo = VlrInfo;
            this.VlrDoAdj = VlrDoAdj;
            this.alterado = alterado;
        }
    }

    /// <summary>
    /// A three-field holder; permi_alterar is a plain flag with no logic behind it here.
    /// </summary>
    public class classAlmoxarifado
    {
        public int id_ax { get; set; }
        public string descricao { get; set; }
        public Boolean permi_alterar { get; set; }

        public classAlmoxarifado(int id_ax, string descricao, Boolean permi_alterar)
        {
            this.id_ax = id_ax;
            this.descricao = descricao;
            this.permi_alterar = permi_alterar;
        }
    }
   
    public class class_hist_mov_estoque
    {
        public int id_movimento { get; set; }
        public string tipo_mov { get; set; }
        public string almoxarifado { get; set; }
        public string tipo_ajuste { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// This is a double, unlike the decimal qtd of classEstoque, so converting between them can
        /// change the last digits of fractional quantities.
        /// </summary>
        public double qtd { get; set; }
        public string unid_uso { get; set; }
        public int id_ax { get; set; }
        /// <summary>
        /// RowHistMovEstoque has detalhe and no destalhe, so a mapper that matches by name leaves
        /// this property null.
        /// </summary>
        public string destalhe { get; set; }
        public DateTime data_ajuste { get; set; }
        public string nome { get; set; }

        public class_hist_mov_estoque(int id_movimento, string tipo_mov, string almoxarifado, string tipo_ajuste, int id_prod, string codigo, string descricao,
                                      double qtd, string unid_uso, int id_ax, string destalhe,DateTime data_ajuste,string nome)
        {
            this.id_movimento = id_movimento;
            this.tipo_mov = tipo_mov;
            this.almoxarifado = almoxarifado;
            this.tipo_ajuste = tipo_ajuste;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.id_ax = id_ax;
            this.destalhe = destalhe;
            this.data_ajuste = data_ajuste;
            this.nome = nome;
        }
    }

    public class RootHistMovEstoque
    {
        /// <summary>
        /// Null when the payload lacks a rows key; check before iterating.
        /// </summary>
        public RowHistMovEstoque[] rows { get; set; }
    }

    public class RowHistMovEstoque
    {
        public string id_movimento { get; set; }
        public string tipo_mov { get; set; }
        public string almoxarifado { get; set; }
        public string tipo_ajuste { get; set; }
        public string id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string qtd { get; set; }
        public string unid_uso { get; set; }
        public string id_ax { get; set; }
        public string detalhe { get; set; }
        public string data_ajuste { get; set; }
        public string nome { get; set; }
    }
}
