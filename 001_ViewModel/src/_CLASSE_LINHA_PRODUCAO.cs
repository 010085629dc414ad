/*
 * Plain data classes for production lines, their processes, the routing steps that tie a product
 * to processes, and reserved stock. Each typed class, which holds int, bool or decimal values set
 * through a constructor, is paired with a Root class that wraps an array named rows of a matching
 * Row class. The Row classes hold every field as a string, so any code that turns a row into its
 * typed class must parse each value, for example "12" to 12 or "true" to true. Row classes have no
 * constructor, so their fields start null until they are assigned.
 */
using Npgsql;
using NpgsqlTypes;

using System.Net.Http;
using System.Security;

namespace ViewModel
{
    public class classLinhaProducao
    {
        public int id { get; set; }
        public string nome_linha { get; set; }
        public bool ativo { get; set; }


        /// <summary>
        /// Takes every field at once, so a typed instance is always built complete; there is no
        /// parameterless constructor.
        /// </summary>
        public classLinhaProducao(int id, string nome_linha, bool ativo)
        {
            this.id = id;
            this.nome_linha = nome_linha;
            this.ativo = ativo;
        }


    }



    public class RootLinhaProducao
    {
        public RowLinhaProducao[] rows { get; set; }
    }

    /// <summary>
    /// Same three fields as classLinhaProducao, but as strings, so ativo holds text that must be
    /// parsed to a bool.
    /// </summary>
    public class RowLinhaProducao
    {
        public string id { get; set; }
        public string nome_linha { get; set; }
        public string ativo { get; set; }
    }







    public class classProcessos
    {
        public int id { get; set; }
        public int id_linha { get; set; }
        public string nome_processo { get; set; }
        public string desc_processo { get; set; }
        public bool ativo { get; set; }

        /// <summary>
        /// Parameter order is id, id_linha, nome_processo, desc_processo, ativo; the two strings
        /// are adjacent, so swapping them at a call site still compiles.
        /// </summary>
        public classProcessos(int id, int id_linha, string nome_processo, string desc_processo, bool ativo)
        {
            this.id = id;
            this.id_linha = id_linha;
            this.nome_processo = nome_processo;
            this.desc_processo = desc_processo;
            this.ativo = ativo;
        }
    } 

    public class RootProcessos
    {
        public RowProcessos[] rows { get; set; }
    }

    /// <summary>
    /// Field order differs from the constructor of classProcessos, so values must be matched by
    /// name, not by position.
    /// </summary>
    public class RowProcessos
    {
        public string id { get; set; }
        public string nome_processo { get; set; }
        public string ativo { get; set; }
        public string id_linha { get; set; }
        public string desc_processo { get; set; }
    }








    /// <summary>
    /// Carries a process together with the name of its line, so a list can show both names without
    /// a second lookup.
    /// </summary>
    public class classTodosProcessos
    {
        public int id { get; set; }
        public int id_linha { get; set; }
        public string nome_linha { get; set; }
        public string nome_processo { get; set; }

        public classTodosProcessos(int id, int id_linha, string nome_linha, string nome_processo)
        {
            this.id = id;
            this.id_linha = id_linha;
            this.nome_linha = nome_linha;
            this.nome_processo = nome_processo;
        } 
    }

    public class RootTodosProcessos
    {
        public RowTodosProcessos[] rows { get; set; }
    }

    public class RowTodosProcessos
    {
        public string id { get; set; }
        public string id_linha { get; set; }
        public string nome_linha { get; set; }
        public string nome_processo { get; set; } 
    }






    public class classProcessosRoteiro
    {
        public int id { get; set; }
        public int id_estrutura { get; set; }
        public int id_prod { get; set; }
        public int id_processo { get; set; }
        public int id_linha { get; set; }
        public string nome_linha { get; set; }
        public string nome_processo { get; set; }
        public string  descricao_operacao { get; set; }
        public decimal tempo_de_processo { get; set; }
        public int id_seq { get; set; }
          


        /// <summary>
        /// The three adjacent strings are nome_linha, nome_processo, descricao_operacao in that
        /// order; passing them out of order compiles but stores them in the wrong fields.
        /// </summary>
        public classProcessosRoteiro(int id, int id_estrutura, int id_prod, int id_processo, int id_linha, string nome_linha,  string nome_processo, string descricao_operacao, decimal tempo_de_processo, int id_seq)
        {
            this.id = id;
            this.id_estrutura = id_estrutura;
            this.id_prod = id_prod;
            this.id_processo = id_processo;
            this.id_linha = id_linha;
            this.nome_linha = nome_linha;
            this.descricao_operacao = descricao_operacao;
            this.nome_processo = nome_processo;
            this.tempo_de_processo = tempo_de_processo;
            this.id_seq = id_seq; 
        }
    }

    public class RootProcessosRoteiro
    {
        public RowProcessosRoteiro[] rows { get; set; }
    }

    public class RowProcessosRoteiro
    {
        public string id { get; set; }
        public string id_estrutura { get; set; }
        public string id_prod { get; set; }
        public string id_processo { get; set; }
        public string id_linha { get; set; }
        public string nome_linha { get; set; }
        public string nome_processo { get; set; }
        public string descricao_operacao { get; set; }
        /// <summary>
        /// A decimal value kept as text, so parsing it depends on the decimal separator the string
        /// uses.
        /// </summary>
        public string tempo_de_processo { get; set; }
        public string id_seq { get; set; }
    }



    
    /// <summary>
    /// A reserved stock quantity for a product, user and order, with two flags that are stored as
    /// they are given.
    /// </summary>
    public class classEstoqueReservado
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public int id_user { get; set; }
        public int id_pedido { get; set; } 
        public decimal qtd { get; set; }
        public int ax_padrao { get; set; }
        public bool controlar_estoque { get; set; }
        public bool producao_auxiliar { get; set; }

        public classEstoqueReservado(int id, int id_prod, int id_user, int id_pedido, decimal qtd, int ax_padrao, bool controlar_estoque, bool producao_auxiliar)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.id_user = id_user;
            this.id_pedido = id_pedido;
            this.qtd = qtd;
            this.ax_padrao = ax_padrao;
            this.controlar_estoque = controlar_estoque;
            this.producao_auxiliar = producao_auxiliar;
        }
    }


    public class RootEstoqueReservado
    {
        public RowRootEstoqueReservado[] rows { get; set; }
    }

    /// <summary>
    /// String form of classEstoqueReservado; qtd must be parsed to a decimal and the two flag
    /// fields to bools.
    /// </summary>
    public class RowRootEstoqueReservado
    { 
        public string id { get; set; }
        public string id_prod { get; set; }
        public string id_user { get; set; }
        public string id_pedido { get; set; }
        public string qtd { get; set; }
        public string ax_padrao { get; set; }
        public string controlar_estoque { get; set; }
        public string producao_auxiliar { get; set; }
    }

}
