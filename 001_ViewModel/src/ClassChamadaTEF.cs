/*
 * Runs one card payment operation through the Muxx TEF library and records its results.
 * NewTransacExecute copies the pending transaction settings from SharedVariables into TefWindow's
 * static fields, sets up the library, then runs initialisation, the main flow, result collection
 * and, when asked for, confirmation, and ends by sending the trade name to PW_iPPDisplay and
 * hiding the window. Each result line is split into a name and a value and added to one multi-row
 * insert into pdv_tef_logs.
 */
using Muxx.Lib;
using Muxx.Lib.Entities;
using Muxx.Lib.Helpers;
using Muxx.Lib.Services;
using Muxx.Lib.ValueObjects.Enums;
using Muxx.UI.Windows;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ViewModel
{
    public class ClassChamadaTEF
    {
        ClassUpdate CRUD = new ClassUpdate();

        /// <summary>
        /// Returns true only when the main flow succeeds and no result reports OPERACAO CANCELADA;
        /// a failed initialisation returns false before any result is read or logged.
        /// </summary>
        public async Task<Boolean> NewTransacExecute(PWOPER pwOper, string TipoOperacao, int id_nfe = 0, int id_dup = 0)
        {
            Boolean Retorno = true;
            Log.PrintThread("Iniciando...");
            TefWindow.OPERACAO = SharedVariables.apps.TEF_OPERACAO;
            TefWindow.TIPO_DE_CARTAO = SharedVariables.apps.TEF_TIPO_DE_CARTAO;
            TefWindow.TIPO_FINANCIAMENTO = SharedVariables.apps.TEF_TIPO_FINANCIAMENTO;
            TefWindow.NUMERO_DE_PARCELAS = SharedVariables.apps.TEF_NUMERO_DE_PARCELAS;
            TefWindow.VALOR = SharedVariables.apps.TEF_VALOR;
            TefWindow.REF = SharedVariables.apps.TEF_REF;
            TefWindow.Instance.TimeOut = null;
            TefWindow.Instance.BindMuxxLib();
            TefWindow.TipoOperacao = TipoOperacao;

            PGWebLib.NFeHomologacao = SharedVariables.apps.NFeHomolocacao;

            PGWebLib.DebugType = DebugType.OnlyLibrary;

            Fluxos.CancelarOperacaoFunc = Cancelar;

            Fluxos.Clear();
            Fluxos.ParamsAdd(PWINFO.AUTOMACAO_COMERCIAL_NOME, "PrinoMex");
            Fluxos.ParamsAdd(PWINFO.AUTOMACAO_COMERCIAL_VERSAO, SharedVariables.apps.appVersao);
            Fluxos.ParamsAdd(PWINFO.AUTOMACAO_COMERCIAL_EMPRESA, "EMPRESA EXEMPLO TECNOLOGIA SA");

            Fluxos.ParamsAdd(PWINFO.JANELA_ALTURA, 384.ToString());
            Fluxos.ParamsAdd(PWINFO.CORES_BACK, 1.ToString());


            Log.PrintThread(string.Format("Operação: [{0}]", pwOper.ToString()));
            bool status = await Fluxos.FluxoInitAsync();

            if (!status)
            {
                Log.PrintThread("Não foi possível inicializar a biblioteca");
                return false;
            }

            status = await Fluxos.FluxoPrincipalAsync(pwOper);
            // pwCnf records the outcome now and is sent only if the library later reports that
            // confirmation is required.
            PWCNF pwCnf;
            if (status)
            {
                Log.PrintThread("Transação: realizada com sucesso");
                pwCnf = PWCNF.REQ_OK_TRN;
            }
            else
            {
                Log.PrintThread("Transação: Não foi possível concluir sua transação");
                pwCnf = PWCNF.REQ_ABORT;
                Retorno = false;
            }

            bool PossuiPendencias = false;

            if (Fluxos.PossuiPendencia())
            {
                Log.PrintThread("Existe alguma transação pendente de confirmação no PayGoWeb...");
                PossuiPendencias = true;
            }

            TefWindow.Instance.BindDisplayAguarde();

            bool ResultadoOK = false;

            Log.PrintThread("Resultados:");
            await Fluxos.FluxoGetResultPwInfosAsync();

            // Each row is prefixed with ', ', so the text becomes 'values , (...), (...)'; the
            // Replace before execution removes that first comma.
            string sql = "insert into pdv_tef_logs (id_nfe, id_duplicata, descricao, valor, hora, tipo_operacao) values ";

            foreach (var info in Fluxos.ResultsEnviadosComSucesso)
            {
                ResultadoOK = true;

                // Cancellation is checked on the raw text, before the brackets are stripped.
                if (info.ToString().Contains("PWINFO_RESULTMSG: [OPERACAO CANCELADA]"))
                    Retorno = false;

                sql += ", ";

                // Splits at the first colon only, so later colons stay in the value; e.g.
                // 'PWINFO_RESULTMSG: [OPERACAO CANCELADA]' gives 'PWINFO_RESULTMSG' and ' OPERACAO
                // CANCELADA', trimmed below.
                string[] Valores = info.ToString().Replace("[", "").Replace("]", "").Split(new char[] { ':' }, 2);

                // Values drawn as text boxes with +----, - and | borders lose those characters and
                // their leading line breaks.
                if (Valores[1].Contains("+----"))
                {
                    Valores[1] = Valores[1].Replace("+", "").Replace("-", "").Replace("|", "");
                    Valores[1] = RemoverLinhasEmBrancoInicio(Valores[1], 3);
                }
                else
                    Valores[1] = Valores[1].Trim();

                // Each text part goes through EscaparSql, and hora records the time of this row to
                // the millisecond.
                sql += "('" + id_nfe.ToString() + "', '" + id_dup.ToString() + "', '" + EscaparSql(Valores[0]) + "', '" + EscaparSql(Valores[1]) + "', '" + DateTime.Now.ToString("HH:mm:ss.fff") + "', '" + EscaparSql(TipoOperacao) + "')";

                Log.PrintThread(info.ToString());
            }

            if (!ResultadoOK)
            {
                foreach (var info in Fluxos.ResultsEnviados)
                {
                }
            }

            // The log is written only when both ids are positive and at least one result arrived,
            // so a call with the default ids never touches the database.
            if (id_nfe > 0 && id_dup > 0 && ResultadoOK)
                await CRUD.ExcSql(SharedVariables.apps.StrConn, sql.Replace("values , ", "values "));

            if (Fluxos.RequerConfirmacao())
            {
                Log.PrintThread("Confirmando a transação...");
                if (Fluxos.FluxoConfirmacao(pwCnf))
                {
                    Log.PrintThread("Confirmada!!!");
                }
                else
                {
                    Log.PrintThread("Não Confirmada!!!");
                }
            }

            Log.PrintThread("Operação Finalizada!");

            // Limpa a Tela
            PGWebLib.PW_iPPDisplay(SharedVariables.apps.myNomeFantasia);
            TefWindow.Instance.Hide();
            return Retorno;
        }

        private bool Cancelar()
        {
            // Handed to Fluxos.CancelarOperacaoFunc; it always returns false.
            return false;
        }

        private static string RemoverLinhasEmBrancoInicio(string texto, int quantidadeLinhas)
        {
            for (int i = 0; i < quantidadeLinhas; i++)
            {
                // Each pass removes all leading CR and LF characters, so after the first pass the
                // text already starts with other content.
                texto = texto.TrimStart(new char[] { '\r', '\n' });
            }
            return texto;
        }

        private static string EscaparSql(string valor)
        {
            // Doubles single quotes for use inside SQL literals, e.g. it's becomes it''s; null is
            // returned unchanged.
            if (valor == null)
                return valor;
            return valor.Replace("'", "''");
        }
    }
}
