/*
 * Abre_Fecha_cx holds one entry's four amounts, its type, launch date, user and caixa ids, and a
 * separate day, month and year as typed properties. RowAbreFechaCx is a string-only copy of the
 * same twelve fields, and RootAbreFechaCx groups those rows in an array. Nothing here parses the
 * strings or links the two shapes, so any conversion has to handle number and date text itself.
 */
using System;

namespace EvreVik.ViewModel
{
    public class Abre_Fecha_cx
    {
        public int id { set; get; }

        public decimal vlr_abertura_caixa { set; get; }
        public decimal vlr_venda { set; get; }
        public decimal vlr_informado { set; get; }
        /// <summary>
        /// dif_valor is stored exactly as passed. Nothing computes it from vlr_informado or
        /// vlr_venda, so keeping it consistent with them is up to the caller.
        /// </summary>
        public decimal dif_valor { set; get; }

        public string tipo { set; get; }

        public DateTime data_lancamento { set; get; }

        public int id_user { set; get; }
        public int id_caixa { set; get; }

        /// <summary>
        /// dia, mes and ano are not derived from data_lancamento, so they disagree whenever the
        /// constructor is given inconsistent values.
        /// </summary>
        public int dia { set; get; }
        public int mes { set; get; }
        public int ano { set; get; }

        public Abre_Fecha_cx(int id,
                            decimal vlr_abertura_caixa,
                            decimal vlr_venda,
                            decimal vlr_informado,
                            decimal dif_valor,
                            string tipo,
                            DateTime data_lancamento,
                            int id_user,
                            int id_caixa,
                            int dia,
                            int mes,
                            int ano)
        {
            this.id = id;
            this.vlr_abertura_caixa = vlr_abertura_caixa;
            this.vlr_venda = vlr_venda;
            this.vlr_informado = vlr_informado;
            this.dif_valor = dif_valor;
            this.tipo = tipo;
            this.data_lancamento = data_lancamento;
            this.id_user = id_user;
            this.id_caixa = id_caixa;
            this.dia = dia;
            this.mes = mes;
            this.ano = ano;
        }
    }
    public class RootAbreFechaCx
    {
        public RowAbreFechaCx[] rows { set; get; }
    }

    public class RowAbreFechaCx
    {
        public string id { set; get; }
        public string vlr_abertura_caixa { set; get; }
        public string vlr_venda { set; get; }
        public string vlr_informado { set; get; }
        public string dif_valor { set; get; }
        public string tipo { set; get; }
        public string data_lancamento { set; get; }
        public string id_user { set; get; }
        public string id_caixa { set; get; }
        public string dia { set; get; }
        public string mes { set; get; }
        public string ano { set; get; }

    }

}
