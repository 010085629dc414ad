/*
 * Two data holders, filled only through their constructors. classEmail pairs an address and its
 * email_nfe flag with contact fields, the owning id_clifor and a WPF image for display. Empresa
 * carries 27 public string fields, assigned from same-named constructor arguments in the same
 * order, with no parsing or validation.
 */
using System;
using System.Windows.Media.Imaging;

namespace ViewModel
{
    /// <summary>
    /// Every member is a property rather than a field, so all of them can be bound from WPF.
    /// Nothing checks that email holds a valid address or that e_setor matches e_id_setor.
    /// </summary>
    public class classEmail
    {
        public int id_email { get; set; }
        public Boolean email_nfe { get; set; }
        public string email { get; set; }
        
        //Contatos
        public string e_contato { get; set; }
        public int e_id_setor { get; set; }
        public string e_setor { get; set; }
        public int id_clifor { get; set; }

        /// <summary>
        /// A BitmapImage is a WPF Freezable, tied to the thread that creates it unless frozen. An
        /// instance built on a worker thread must be frozen before the UI binds to it.
        /// </summary>
        public BitmapImage imgTipoEmail { get; set; }

        /// <summary>
        /// Assigns each argument unchanged; imgTipoEmail may be null.
        /// </summary>
        public classEmail(int id_email, 
                          Boolean email_nfe, 
                          string email,
                          string e_contato,
                          int e_id_setor,
                          string e_setor,
                          int id_clifor,

                          BitmapImage imgTipoEmail)
        {
            this.id_email = id_email;
            this.email_nfe = email_nfe;
            this.email = email;

            this.e_contato = e_contato;
            this.e_id_setor = e_id_setor;
            this.e_setor = e_setor;
            this.id_clifor = id_clifor;

            this.imgTipoEmail = imgTipoEmail;
        }
    }

    /// <summary>
    /// Uses public fields, not properties. WPF data binding cannot bind to fields, while Json.NET
    /// reads and writes public fields by default.
    /// </summary>
    public class Empresa
    {
        //Refnte a consulta da api
        public string cStat;
        public string xMotivo;
        public string Cnpj;
        public string RazaoSocial;
        public string NomeFantasia;
        public string NaturezaJuridica;
        public string AtividadeEconomicaPrimaria;
        public string AtividadeEconomicaSecundaria;


        /// <summary>
        /// The constructor keeps the same order as these fields, and the two blank lines in its
        /// parameter list mark this same break.
        /// </summary>
        public string MatrizFilial;
        public string SituacaoCadastral;
        public string DataSituacaoCadastral;
        public string MotivoSituacaoCadastral;
        public string Endereco;
        public string Numero;
        public string Bairro;
        public string Cidade;
        public string UF;
        public string CEP;
        public string Complemento;
        public string Cnae;
        public string IE;
        public string Email;
        public string Telefones;
        /// <summary>
        /// DataAbertura, DataSituacaoCadastral and DataSituacaoEspecial stay as text, and nothing
        /// here parses them.
        /// </summary>
        public string DataAbertura;
        public string SituacaoEspecial;
        public string DataSituacaoEspecial;
        public string EnteFederativoResponsavel;

        /// <summary>
        /// All 27 parameters are strings, dates and codes included. Swapping two positional
        /// arguments still compiles but stores values in the wrong fields; named arguments avoid
        /// that.
        /// </summary>
        public Empresa(string cStat,
                         string xMotivo,
                         string Cnpj,
                         string RazaoSocial,
                         string NomeFantasia,
                         string NaturezaJuridica,
                         string AtividadeEconomicaPrimaria,
                         string AtividadeEconomicaSecundaria,


                         string MatrizFilial,
                         string SituacaoCadastral,
                         string DataSituacaoCadastral,
                         string MotivoSituacaoCadastral,
                         string Endereco,
                         string Numero,
                         string Bairro,
                         string Cidade,
                         string UF,
                         string CEP,
                         string Complemento,
                         string Cnae,
                         string IE,
                         string Email,
                         string Telefones,
                         string DataAbertura,
                         string SituacaoEspecial,
                         string DataSituacaoEspecial,
                         string EnteFederativoResponsavel
                         )
        {
            this.cStat = cStat;
            this.xMotivo = xMotivo;
            this.Cnpj = Cnpj;
            this.RazaoSocial = RazaoSocial;
            this.NomeFantasia = NomeFantasia;
            this.NaturezaJuridica = NaturezaJuridica;
            this.AtividadeEconomicaPrimaria = AtividadeEconomicaPrimaria;
            this.AtividadeEconomicaSecundaria = AtividadeEconomicaSecundaria;
            this.MatrizFilial = MatrizFilial;
            this.SituacaoCadastral = SituacaoCadastral;
            this.DataSituacaoCadastral = DataSituacaoCadastral;
            this.MotivoSituacaoCadastral = MotivoSituacaoCadastral;
            this.Endereco = Endereco;
            this.Numero = Numero;
            this.Bairro = Bairro;
            this.Cidade = Cidade;
            this.UF = UF;
            this.CEP = CEP;
            this.Complemento = Complemento;
            this.Cnae = Cnae;
            this.IE = IE;
            this.Email = Email;
            this.Telefones = Telefones;
            this.DataAbertura = DataAbertura;
            this.SituacaoEspecial = SituacaoEspecial;
            this.DataSituacaoEspecial = DataSituacaoEspecial;
            this.EnteFederativoResponsavel = EnteFederativoResponsavel;
        }
    }

}
