/*
 * classNFeCabXmlEntrada holds one typed header of 27 fields, set through a constructor that takes
 * them in declaration order: id, num_nfe, chave, naming and cnpj_cpf data, address fields,
 * registration fields, crt, tipo_cadastro, contact data, cancelado, tot_vnf, data_emissao and
 * ind_ie_dest. RootNFeCabXmlEntrada wraps an array of RowNFeCabXmlEntrada, which repeats these
 * fields as strings. Building the typed object from a row needs each int, uint, bool, decimal and
 * DateTime field parsed. The row lists data_emissao before cancelado and tot_vnf, so values must
 * be placed by the constructor's order and not the row's.
 */
using System;

namespace EvreVik.ViewModel
{
    public class classNFeCabXmlEntrada
    {

        public int id { get; set; }
        /// <summary>
        /// num_nfe is UInt32, so it accepts 0 to 4,294,967,295; a row string holding a negative or
        /// larger number cannot be stored and must be dealt with during parsing.
        /// </summary>
        public UInt32 num_nfe { get; set; }
        public string chave { get; set; }
        public string razaosocial { get; set; }
        public string nome_fantasia { get; set; }
        public string cnpj_cpf { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
        public int id_clifor { get; set; }
        public string inscricao_ci { get; set; }

        public string inscricao_municipal { get; set; }

        public int codcidade { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string emi_idpais { get; set; }
        public string emi_xpais { get; set; }
        /// <summary>
        /// crt and ind_ie_dest are plain ints with no range check, so any integer passed in is
        /// kept.
        /// </summary>
        public int crt { get; set; }
        public string tipo_cadastro { get; set; }
        public string dest_fone { get; set; }
        public string email { get; set; }
        public bool cancelado { get; set; }
        /// <summary>
        /// tot_vnf is decimal, so a value such as 1234.56 is held exactly in base 10 rather than as
        /// a binary approximation.
        /// </summary>
        public decimal tot_vnf { get; set; }

        /// <summary>
        /// data_emissao is a DateTime here but a string in the row, so a parse step is required
        /// before construction.
        /// </summary>
        public DateTime data_emissao { get; set; }

        public int ind_ie_dest { get; set; }

        

      

        /// <summary>
        /// The constructor assigns every argument to its property in order and validates nothing;
        /// its uint parameter is the same type as the UInt32 property.
        /// </summary>
        public classNFeCabXmlEntrada(int id, uint num_nfe, string chave, string razaosocial, string nome_fantasia, string cnpj_cpf, string cidade, string uf, int id_clifor, string inscricao_ci, 
            string inscricao_municipal, int codcidade, string logradouro, string numero, 
            string complemento, string bairro, string cep, string emi_idpais, string emi_xpais, int crt, string tipo_cadastro, string dest_fone, string email,
            bool cancelado, decimal tot_vnf, DateTime data_emissao, int ind_ie_dest)
        {

            this.id = id;
            this.num_nfe = num_nfe;
            this.chave = chave;
            this.razaosocial = razaosocial;
            this.nome_fantasia = nome_fantasia;
            this.cnpj_cpf = cnpj_cpf;
            this.cidade = cidade;
            this.uf = uf;
            this.id_clifor = id_clifor;
            this.inscricao_ci = inscricao_ci;
            this.inscricao_municipal = inscricao_municipal;
            this.codcidade = codcidade;
            this.logradouro = logradouro;
            this.numero = numero;
            this.complemento = complemento;
            this.bairro = bairro;
            this.cep = cep;
            this.emi_idpais = emi_idpais;
            this.emi_xpais = emi_xpais;
            this.crt = crt;
            this.tipo_cadastro = tipo_cadastro;
            this.dest_fone = dest_fone;
            this.email = email;
            this.cancelado = cancelado;
            this.tot_vnf = tot_vnf;
            this.data_emissao = data_emissao;
            this.ind_ie_dest = ind_ie_dest;
        }

    }

    public class RootNFeCabXmlEntrada
    {
        public RowNFeCabXmlEntrada[] rows { get; set; }
    }

    /// <summary>
    /// Every field in this row is a string, including numeric, flag and date fields, so a row holds
    /// raw text until it is converted.
    /// </summary>
    public class RowNFeCabXmlEntrada
    {
        public string id { get; set; }
        public string num_nfe { get; set; }
        public string chave { get; set; }
        public string razaosocial { get; set; }
        /// <summary>
        /// This property is named nomefantasia here but nome_fantasia on classNFeCabXmlEntrada, so
        /// any name-based mapping must pair these two by hand.
        /// </summary>
        public string nomefantasia { get; set; }
        public string cnpj_cpf { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
        public string id_clifor { get; set; }
        public string inscricao_ci { get; set; }
        public string inscricao_municipal { get; set; }
        public string codcidade { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string emi_idpais { get; set; }
        public string emi_xpais { get; set; }
        public string crt { get; set; }
        public string tipo_cadastro { get; set; }
        public string dest_fone { get; set; }
        public string email { get; set; }
        public string data_emissao { get; set; }
        /// <summary>
        /// cancelado is text here and a bool on the typed class, so the caller decides how the
        /// string becomes true or false.
        /// </summary>
        public string cancelado { get; set; }
        public string tot_vnf { get; set; }
        public string ind_ie_dest { get; set; }


    }
}
