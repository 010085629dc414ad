/*
 * Declares data holders for users, permission entries and a version record. Each typed class
 * copies its constructor arguments into same-named properties without checks. Each Root/Row pair
 * holds an array of rows whose properties share names with a typed class but are all strings, so
 * each value must be converted before the typed form is built. Permissions come in two forms:
 * classUsuariosPermissao with eight fields, and PermissaoTelas with four of those same fields.
 */
using System;

namespace ViewModel
{
    /// <summary>
    /// Carries both senha and senha_cripto side by side, plus three decimal limits, max_desc_venda,
    /// max_desc_dia and max_desc_mes, which keep fractional values exactly.
    /// </summary>
    public class classUsuarioSenha
    {
        public int id { get; set; }
        public string nome { get; set; }
        public int id_setor { get; set; }
        public string setor { get; set; }
        public string senha { get; set; }
        public string senha_cripto { get; set; }
        public string email { get; set; }
        public string status { get; set; }
        public decimal max_desc_venda { get; set; }
        public decimal max_desc_dia { get; set; }
        public decimal max_desc_mes { get; set; }

        public classUsuarioSenha(int id, string nome, int id_setor, string setor, string senha, string senha_cripto, string email, string status, decimal max_desc_venda, decimal max_desc_dia, decimal max_desc_mes)
        {
            this.id = id;
            this.nome = nome;
            this.id_setor = id_setor;
            this.setor = setor;
            this.senha = senha;
            this.senha_cripto = senha_cripto;
            this.email = email;
            this.status = status;
            this.max_desc_venda = max_desc_venda;
            this.max_desc_dia = max_desc_dia;
            this.max_desc_mes = max_desc_mes;
        }
    }

    /// <summary>
    /// chat_id is a long rather than an int, so values beyond the int range fit; id_user_falcon
    /// sits alongside the row's own id.
    /// </summary>
    public class ClassUsuariosGram
    {
        public int id { get; set; }
        public int id_user_falcon { get; set; }
        public long chat_id { get; set; }
        public string nome_usuario { get; set; }

        public ClassUsuariosGram(int id, int id_user_falcon, long chat_id, string nome_usuario)
        {
            this.id = id;
            this.id_user_falcon = id_user_falcon;
            this.chat_id = chat_id;
            this.nome_usuario = nome_usuario;
        }
    }

    /// <summary>
    /// rows stays null until something assigns it, so readers should check it before looping.
    /// </summary>
    public class RootUsuariosPermissao
    {
        public RowUsuariosPermissao[] rows { get; set; }
    }

    /// <summary>
    /// The column notes show id_permissao and permissao without NOT NULL, so they may arrive empty,
    /// while classUsuariosPermissao needs an int and a bool, leaving the converter to choose a
    /// value for that case.
    /// </summary>
    public class RowUsuariosPermissao
    {
        public string id_telas { get; set; } //numeric(5, 0) NOT NULL,
        public string id_pai { get; set; } //numeric(5, 0) NOT NULL,
        public string grupo_pai { get; set; } //boolean NOT NULL,
        public string tem_filhos { get; set; } //boolean NOT NULL,
        public string descricao { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public string id_permissao { get; set; } //numeric(5, 0),
        public string permissao { get; set; } //boolean,
        public string cod_tela { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
    }

    /// <summary>
    /// numeric(5, 0) columns are held as int, which fits them since five digits top out at 99999,
    /// and boolean columns are held as bool.
    /// </summary>
    public class classUsuariosPermissao
    {
        public int id_telas { get; set; } //numeric(5, 0) NOT NULL,
        public int id_pai { get; set; } //numeric(5, 0) NOT NULL,
        public bool grupo_pai { get; set; } //boolean NOT NULL,
        public bool tem_filhos { get; set; } //boolean NOT NULL,
        public string descricao { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public int id_permissao { get; set; } //numeric(5, 0),
        public bool permissao { get; set; } //boolean,
        public string cod_tela { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,

        public classUsuariosPermissao(int id_telas, int id_pai, bool grupo_pai, bool tem_filhos, string descricao, int id_permissao, bool permissao, string cod_tela)
        {
            this.id_telas = id_telas;
            this.id_pai = id_pai;
            this.grupo_pai = grupo_pai;
            this.tem_filhos = tem_filhos;
            this.descricao = descricao;
            this.id_permissao = id_permissao;
            this.permissao = permissao;
            this.cod_tela = cod_tela;
        }
    }

    /// <summary>
    /// Narrower permission entry carrying four of the eight fields of classUsuariosPermissao:
    /// id_permissao, descricao, cod_tela and permissao.
    /// </summary>
    public class PermissaoTelas
    {
        public int id_permissao { get; set; } //numeric(5, 0) NOT NULL,
        public string descricao { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public string cod_tela { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public bool permissao { get; set; } //boolean,

        public PermissaoTelas(int id_permissao, string descricao, string cod_tela, bool permissao)
        {
            this.id_permissao = id_permissao;
            this.descricao = descricao;
            this.cod_tela = cod_tela;
            this.permissao = permissao;
        }
    }

    public class RootPermissaoTelas
    {
        public RowPermissaoTelas[] rows { get; set; }
    }

    /// <summary>
    /// String form of PermissaoTelas used inside RootPermissaoTelas; permissao must be turned into
    /// a bool and id_permissao into an int before building the typed class.
    /// </summary>
    public class RowPermissaoTelas
    {
        public string id_permissao { get; set; } //numeric(5, 0) NOT NULL,
        public string descricao { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public string cod_tela { get; set; } //character varying(30) COLLATE pg_catalog."default" NOT NULL,
        public string permissao { get; set; } //boolean,
    }

    /// <summary>
    /// Holds twelve version and backup settings in one object: data_ultima_modificacao and
    /// ultimo_backup are DateTime, faz_backup is a bool, and versao_app, tipo_versao, comprado and
    /// versao_ibpt are strings, all set through the constructor in declared order.
    /// </summary>
    public class ClassVersao
    {
        public int id { get; set; }
        public string versao_app { get; set; }
        public int qtd_maq { get; set; }
        public int versao_banco { get; set; }
        public DateTime data_ultima_modificacao { get; set; }
        public string tipo_versao { get; set; }
        public int verif_ssl_net { get; set; }
        public int dias_backup { get; set; }
        public DateTime ultimo_backup { get; set; }
        public bool faz_backup { get; set; }
        public string comprado { get; set; }
        public string versao_ibpt { get; set; }

        public ClassVersao(int id, string versao_app, int qtd_maq, int versao_banco, DateTime data_ultima_modificacao, string tipo_versao, int verif_ssl_net, int dias_backup, DateTime ultimo_backup, bool faz_backup, string comprado, string versao_ibpt)
        {
            this.id = id;
            this.versao_app = versao_app;
            this.qtd_maq = qtd_maq;
            this.versao_banco = versao_banco;
            this.data_ultima_modificacao = data_ultima_modificacao;
            this.tipo_versao = tipo_versao;
            this.verif_ssl_net = verif_ssl_net;
            this.dias_backup = dias_backup;
            this.ultimo_backup = ultimo_backup;
            this.faz_backup = faz_backup;
            this.comprado = comprado;
            this.versao_ibpt = versao_ibpt;
        }
    }
}
