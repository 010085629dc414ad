/*
 * Data holders for payment methods, bank wallets and banks. Each typed class takes every value
 * through its constructor. The Root/Row pairs hold the same data as strings inside a rows array,
 * and those strings must be converted before the typed objects are built. The Row shapes are not
 * complete copies: RowAuxBanco has no nome_banco, imgCheck or alterado, so those values must come
 * from somewhere else when a classAuxBanco is built.
 */
namespace EvreVik.ViewModel
{
    /// <summary>
    /// id_metodo and descricao match the columns that AtualizaMetodoPaga writes to aux_metodpag;
    /// codigo_banco adds a bank code.
    /// </summary>
    public class classAuxMetodo
    {
        public int id_metodo { get; set; } 
        public string descricao { get; set; }
        public string codigo_banco { get; set; }
        
        public classAuxMetodo(int id_metodo, string descricao, string codigo_banco)
        {
            this.id_metodo = id_metodo;
            this.descricao = descricao;
            this.codigo_banco = codigo_banco;
        }
    }
    
    /// <summary>
    /// Extends the method fields with a shortcut key, flags and colours. cor_primaria/canal_alfa
    /// and user_cor_prim/user_canal_alfa are two separate colour pairs, and selecionado holds
    /// per-instance selection state.
    /// </summary>
    public class classPdvMetodo
    {
        public int id_metodo { get; set; }
        public string descricao { get; set; }
        public string codigo_banco { get; set; }
        public string tecla_atalho { get; set; }
        public bool preferencial { get; set; }
        public bool ativo { get; set; }
        public string cor_primaria { get; set; }
        public string canal_alfa { get; set; }

        public bool selecionado { get; set; }
        public string user_cor_prim { get; set; }
        public string user_canal_alfa { get; set; }

        /// <summary>
        /// Copies eleven arguments in order. The two colour pairs are easy to swap, since all four
        /// are strings.
        /// </summary>
        public classPdvMetodo(int id_metodo, string descricao, string codigo_banco, string tecla_atalho, bool preferencial, bool ativo, string cor_primaria, string canal_alfa, bool selecionado, string user_cor_prim, string user_canal_alfa)
        {
            this.id_metodo = id_metodo;
            this.descricao = descricao;
            this.codigo_banco = codigo_banco;
            this.tecla_atalho = tecla_atalho;
            this.preferencial = preferencial;
            this.ativo = ativo;
            this.cor_primaria = cor_primaria;
            this.canal_alfa = canal_alfa;
            this.selecionado = selecionado;
            this.user_cor_prim = user_cor_prim;
            this.user_canal_alfa= user_canal_alfa;

        }
    }
        /// <summary>
        /// A wallet tied to a bank by codigo_banco, the same string key used in classAuxMetodo,
        /// classPdvMetodo and classAuxBanco.
        /// </summary>
        public class classAuxCarteira
    {
        public int id_carteira { get; set; }
        public string codigo_banco { get; set; }
        public string cod_carteira { get; set; }
        public string num_carteira { get; set; }
        public string nome_carteira { get; set; }


        public classAuxCarteira(int id_carteira, string codigo_banco, string cod_carteira, string num_carteira, string nome_carteira)
        {
            this.id_carteira = id_carteira;
            this.codigo_banco = codigo_banco;
            this.cod_carteira = cod_carteira;
            this.num_carteira = num_carteira;
            this.nome_carteira = nome_carteira;
        }
    }
    public class RootAuxCarteira
    {
        public RowAuxCarteira[] rows { get; set; }
    }

    /// <summary>
    /// Every field is text, so id_carteira must be converted to int before constructing
    /// classAuxCarteira.
    /// </summary>
    public class RowAuxCarteira
    {
        public string id_carteira { get; set; }
        public string codigo_banco { get; set; }
        public string cod_carteira { get; set; }
        public string num_carteira { get; set; }
        public string nome_carteira { get; set; }
       
    }

    /// <summary>
    /// preferencial, imgCheck and alterado sit next to the bank data; classApagaBancoDeDados resets
    /// preferencial to false for every aux_banco row.
    /// </summary>
    public class classAuxBanco
    {
        public int id_banco { get; set; }
        public string codigo_banco { get; set; }
        public string nome_banco { get; set; }
        public string descricao { get; set; }
        public string banco_site { get; set; }
        public bool preferencial { get; set; }
        public string imgCheck { get; set; }
        public bool alterado { get; set; }
        public bool boleto_homologado { get; set; }
        public string pix_url_token { get; set; }
        public string pix_url_consulta_receb { get; set; }
        public string pix_url_consulta_periodo { get; set; }




        public classAuxBanco(int id_banco, string codigo_banco, string nome_banco, string descricao, string banco_site, bool preferencial, string imgCheck, bool alterado, bool boleto_homologado, string pix_url_token, string pix_url_consulta_receb, string pix_url_consulta_periodo)
        {
            this.id_banco = id_banco;
            this.codigo_banco = codigo_banco;
            this.nome_banco = nome_banco;
            this.descricao = descricao;
            this.banco_site = banco_site;
            this.preferencial = preferencial;
            this.imgCheck = imgCheck;
            this.alterado=alterado;
            this.boleto_homologado = boleto_homologado;
            this.pix_url_token = pix_url_token;
            this.pix_url_consulta_receb = pix_url_consulta_receb;
            this.pix_url_consulta_periodo = pix_url_consulta_periodo;


        }
    }
    public class RootAuxBanco
    {
        public RowAuxBanco[] rows { get; set; }
    }

    /// <summary>
    /// preferencial and boleto_homologado arrive as strings and must become bools for
    /// classAuxBanco; the three pix_url fields carry across unchanged.
    /// </summary>
    public class RowAuxBanco
    {
        public string id_banco { get; set; }
        public string codigo_banco { get; set; }
        public string descricao { get; set; }
        public string banco_site { get; set; }
        public string preferencial { get; set; }
        public string boleto_homologado { get; set; }
        public string pix_url_token { get; set; }
        public string pix_url_consulta_receb { get; set; }
        public string pix_url_consulta_periodo { get; set; }
    }
}
