using System;
using System.Linq;
using System.Threading.Tasks;
using ViewModel;
using EvreVik.ViewModel;
using EvreVik.Selects;
using System.Windows;

namespace EvreVik.SpedContabil
{
    /// <summary>
    /// Builds the text of block 0 of the fiscal file: one pipe-delimited record per line, taken
    /// from the company, accountant, partner, unit and item queries.
    /// </summary>
    public class classSpedFiscal
    {
        /// <summary>
        /// Environment.NewLine is CRLF on Windows, so every record ends with that pair.
        /// </summary>
        private string NovaLinha = Environment.NewLine;

        private SelectsClifor sClifor = new SelectsClifor();
        private SelectFone sFone = new SelectFone();
        private SelectEmail sEmail = new SelectEmail();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private SelectInscEstadual sInscEstadual = new SelectInscEstadual();
        private SelectBloco0 sBloco0 = new SelectBloco0();

        App app = Application.Current as App;
        /// <summary>
        /// COD_FIN, IND_PERFIL and IND_ATIV are copied into record 0000 as given. DT_INI and DT_FIN
        /// go through SemFormatacao for 0000 and reach the period queries with "/" replaced by ".".
        /// </summary>
        public async Task<string> BLOCO0(string StrConn, string COD_FIN, string DT_INI, string DT_FIN, string IND_PERFIL, string IND_ATIV)
        {

            //Hierarquia: Bloco 0 - Abertura, Identificação e Referências
            //       REGISTRO 0000: ABERTURA DO ARQUIVO DIGITAL E IDENTIFICAÇÃO DA ENTIDADE

            string sBLOCO0 = "|";

            string Abertura = "0000";
            string COD_VER = "113";
            string SUFRAMA = ""; //Nº de inscrição do estabelecimento na SUFRAMA (PR-EFD Contribuições - v 1.28 em 21/04/2014)
            //Linha - REG-IND (C) COD-VER (cl) COD-FIN (N) DT-INI (dt) DT-FIN (dt) NOME (no) CNPJ (n) CPF (n) UF (lt) IE (cl) COD-MUN (n) IM (cl) SUFRAMA (cl) IND-PERFIL (lt) IND-ATIV (c) pipe NOVA LINHA

            await sClifor.ListaClifor(StrConn, "M", "SEM_BUSCA", "");
            await sFone.ListaFone(SharedVariables.apps.StrConn ,-1, 1);
            await sEmail.ListaEmail(SharedVariables.apps.StrConn, -1);

                foreach (classListClifor r in sClifor.ListClifor)
            sBLOCO0 += Abertura + "|" + COD_VER + "|" + COD_FIN + "|" + Aux.SemFormatacao( DT_INI) + "|" + Aux.SemFormatacao(DT_FIN)
                    + "|" + r.razaosocial + "|" + Aux.SemFormatacao(r.cnpj_cpf) + "||" + r.uf + "|" + Aux.SemFormatacao(r.inscricao_ci) + "|"
                    + r.codcidade.ToString() + "|" + Aux.SemFormatacao(r.inscricao_municipal).Trim() + "|" + SUFRAMA + "|" + IND_PERFIL + "|" + IND_ATIV + "|" + NovaLinha;
            //Linha - REG-IND (C) IND-DAD (N) pipe NOVA LINHA
            //Ex: |0001|0|

            sBLOCO0 += "|0001|0|" + NovaLinha;
            //Linha - REG-IND (C) IND-ART (N) pipe NOVA LINHA - Se a empresa for Industrial
            //|0002|0|

            if (IND_ATIV.Equals("0"))
                sBLOCO0 += "|0002|" + (SharedVariables.apps.RamoAtividade.Equals("I") ? "0" : "1") + "|" + NovaLinha;


            // Only the first phone returned is used: the area code followed by the number with its
            // formatting removed. With no phones, the field stays empty.
            string FONE = "";
            foreach (classFone r in sFone.ListFone)
            {
                FONE = r.ddd.Trim() + Aux.SemFormatacao(r.numerofone).Trim();
                break;
            }
            string EMAIL = "";
            // The first address flagged email_nfe wins. Without one, the first address of any kind
            // is used.
            foreach (classEmail r in sEmail.ListEmail.Where(x => x.email_nfe))
            {
                EMAIL = r.email.Trim();
                break;
            }
            if (string.IsNullOrEmpty(EMAIL))
            {
                foreach (classEmail r in sEmail.ListEmail)
                {
                    EMAIL = r.email.Trim();
                    break;
                }
            }
            
            // One 0005 line is written for each row of the "M" query, and all of them share the
            // same FONE and EMAIL.
            foreach (classListClifor r in sClifor.ListClifor)
            {
                //       REGISTRO 0005: Dados Complem entares da Entidade
                sBLOCO0 += "|0005|" + r.nomefantasia + "|" + Aux.SemFormatacao(r.cep) + "|" + r.logradouro + "|" + r.numero + "|"
                    + r.complemento.Trim() + "|" + r.bairro + "|" + FONE + "||" + EMAIL + "|" + NovaLinha;
            }

            //       REGISTRO 0015: Dados do Contribuinte Substituto ou do Responsável pelo ICMS de Origem Antecipada

            await sInscEstadual.ListaInscEstadual(SharedVariables.apps.StrConn, SharedVariables.apps.id_clifor);
            foreach(classInscEstadual r in sInscEstadual.ListInscEstadual)
            {
                sBLOCO0 += "|0015|" + r.uf + "|" + Aux.SemFormatacao(r.insc_estadual) + "|" + NovaLinha;
            }
            //       REGISTRO 0100: Dados do Contabilista

            await sClifor.ListaClifor(StrConn, "MC", "SEM_BUSCA", "");
            await sFone.ListaFone(SharedVariables.apps.StrConn, -2, -1);
            await sEmail.ListaEmail(SharedVariables.apps.StrConn, -2);
            // FONE and EMAIL are overwritten only when the accountant has a phone or an email.
            // Otherwise the company's values from 0005 carry into 0100.
            foreach (classFone r in sFone.ListFone)
            {
                FONE = r.ddd.Trim() + Aux.SemFormatacao(r.numerofone).Trim();
                break;
            }
            foreach (classEmail r in sEmail.ListEmail)
            {
                EMAIL = r.email.Trim();
                break;
            }
            foreach (classListClifor r in sClifor.ListClifor)
                sBLOCO0 += "|0100|" + r.nomefantasia + "|" + Aux.SemFormatacao(r.cnpj_cpf) + "|" + r.crc_contador + "||" + Aux.SemFormatacao(r.cep) + "|"
                    + r.logradouro + "|" + r.numero + "|" + r.complemento.Trim() + "|" + r.bairro + "|" + FONE + "||" + EMAIL + "|" + r.codcidade.ToString() + "|" + NovaLinha;
            //Registro 0150: TABELA DE CADASTRO DO PARTICIPANTE
            //todos os clientes, fornecedores e transportadores
            await sBloco0.ListaParticipantes(SharedVariables.apps.StrConn , DT_INI.Replace("/", "."), DT_FIN.Replace("/", "."));
            foreach(Participantes r in sBloco0.ListParticipantes)
            {
                string CPF = "";
                string CNPJ = Aux.SemFormatacao(r.cnpj_cpf);
                // More than 11 digits marks a CNPJ, so CPF is left empty. For example, a 14-digit
                // number fills only the CNPJ field.
                if (CNPJ.Length > 11)
                    CPF = "";
                else
                {
                    CPF = CNPJ;
                    CNPJ = "";
                }

                //Linha - REG-IND (C) COD-PART (c) NOME (c) COD-PAIS (n) CNPJ (n) CPF (n) IE (c) COD-MUN (c) SUFRAMA (c) END (c) NUM (c) COMPL (c) BAIRRO (c) pipe NOVA LINHA
                    sBLOCO0 += "|0150|" + r.id_clifor.ToString() + "|" + r.razaosocial + "|" + r.cpais + "|" + CNPJ + "|" + CPF + "|" + r.inscricao_ci + "|"
                        + r.codcidade + "||" + r.logradouro + "|" + r.numero + "|" + r.complemento + "|" + r.bairro + "|" + NovaLinha;
            }
            //       REGISTRO 0190: UNIDADES DE MEDIDA - Unidades que as Mercadorias e os Itens sao Medidos
            await sBloco0.ListaUnParticipantes(SharedVariables.apps.StrConn, DT_INI.Replace("/", "."), DT_FIN.Replace("/", "."));
            foreach(UnParticipantes r in sBloco0.ListUnParticipantes)
            {
                //Atributos    REG-IND (C) UNID (c) DESCR (c) pipe NOVA LINHA
                //Ex: | 0190 | PC | PEÇAS |
                sBLOCO0 += "|0190|" + r.sigla + "|" + r.descricao + "|" + NovaLinha;
            }

            //       REGISTRO 0200: IDENTIFICAÇÃO DO ITEM
            await sBloco0.ListaIdentificacaoDoItem(SharedVariables.apps.StrConn, DT_INI.Replace("/", "."), DT_FIN.Replace("/", "."));
            foreach (IdentificacaoDoItem Proprietario in sBloco0.ListIdentificacaoDoItem)
            {
                //REGISTRO 0200: IDENTIFICAÇÃO DO ITEM 
                //Linha - REG - IND(C) COD - ITEM(c) DESCR - ITEM(c) COD - BARRA(n) COD - ANT - ITEM(c) UNID - INV(c) TIPO - ITEM(c) COD - NCM(c) EX - IPI(c) COD - GEN(c) ALIQ - ICMS(c) CEST(c) pipe NOVA LINHA
                sBLOCO0 += "|0200|" + Proprietario.codigo_prod + "|" + Proprietario.descricao + "|" + Proprietario.cod_barra_princ + "||" + Proprietario.unid_uso + "|" + Proprietario.tipo + "|"
                        + Proprietario.cod_ncm + "|" + Proprietario.extipi + "||" + (string.IsNullOrEmpty(Proprietario.lei) ? "" : String.Format("{0:00\\.00}", Aux.StringToInt(Proprietario.lei))) + "|"
                        + String.Format("{0:N2}", Aux.ConverterParaDecimal(Proprietario.picms)) + "|" + Proprietario.cod_cest + "|" + NovaLinha;
            }

            // The text starts with the "|" that opens the first 0000 line and ends with a line
            // break.
            return sBLOCO0;
        }



    }
}
