/*
 * Saves a new clifor record from this window's form and drives the search grid, the state and city
 * combos and the phone and email sub-grids. Gravar checks the required combos, collects derived
 * codes, then either sends a JSON string built by CriaStringJson to w_clifor.CRUD or runs a
 * parameterised PostgreSQL insert directly. The search fills GridClifor, and its selection calls
 * Restaurar. Handlers are detached and reattached around that step so that programmatic changes do
 * not trigger reloads. Button images use Tag "A" or "D" to enable or block their actions. Ids are
 * handed to the phone and email dialogs through SharedVariables.apps and SharedList.appl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Npgsql;
using ViewModel;
using EvreVik.ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for cad_clifor.xaml
    /// </summary>
    public partial class cad_clifor : Window
    {
        /// <summary>
        /// Returns true only when the record was stored. It returns false when a required combo is
        /// empty, when the web call throws or returns false, and on any desktop insert error.
        /// Validation runs in a fixed order (state, city, ledger account), so the user is sent to
        /// the first missing field only.
        /// </summary>
        private async Task<bool> Gravar()
        {
            string UF = "";
            string uf_ibge = "";
            string nomeEstado = "";
            int cod_ibge = 0;
            // Stays at 10 when cbxIndPresenca has no selection, and crt stays 0 when cbxCRT has
            // none; both are then saved as these defaults.
            int ind_pres = 10;
            int crt = 0;

            // Putting SelectedItem into a one-item list and looping with a typed foreach casts it
            // to classAuxEstado. A null selection passes the cast as null, which is what the check
            // below catches.
            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxEstado.SelectedItem);
            foreach (classAuxEstado c in Lista1)
            {
                if (c == null)
                {
                    System.Windows.MessageBox.Show("O Campo Estado é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxEstado.IsDropDownOpen = true;
                    cbxEstado.Focus();
                    return false;
                }

                UF = c.sigla;
                // Kept as text so it can go straight into the JSON; the desktop path converts it
                // back with Convert.ToInt16.
                uf_ibge = c.cod_ibge.ToString();
                nomeEstado = c.nome;

                if (TipoDeCadastro.Equals("M"))
                {
                    // MeuEstado is updated before the rest of the validation and before the
                    // insert, so it changes even when the save later fails.
                    SharedVariables.apps.MeuEstado = UF;
                }
            }

            List<object> Lista2 = new List<object>();
            Lista2.Add(cbxCidades.SelectedItem);
            foreach (classCidades c in Lista2)
            {
                if (c == null)
                {
                    System.Windows.MessageBox.Show("O Campo Cidade é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    TabCadastros.SelectedIndex = 0;
                    // Besides opening the dropdown, this resets the city text to the shared
                    // MinhaCidade value.
                    cbxCidades.Text = SharedVariables.apps.MinhaCidade;
                    cbxCidades.IsDropDownOpen = true;
                    cbxCidades.Focus();
                    return false;
                }
                // Only the city's cod_ibge is kept; the city name saved later is read from
                // cbxCidades.Text.
                cod_ibge = c.cod_ibge;
            }


            // Forces a freight choice so that the Substring(0, 1) reads of cbxTipFrete.Text below
            // always have text to read.
            if (cbxTipFrete.SelectedIndex == -1)
            {
                cbxTipFrete.SelectedIndex = 1;
            }

            int id_transportador = 0;
            List<object> Lista3 = new List<object>();

            // With freight index 5 the transporter combo is ignored and id_transportador stays 0.
            // It is then saved as database null, or as JSON null. With any other index and no
            // transporter chosen, the result is the same.
            if (cbxTipFrete.SelectedIndex != 5)
            {
                Lista3.Add(cbxTrans.SelectedItem);
                foreach (classListClifor c in Lista3)
                {
                    if (c != null)
                    {
                        id_transportador = c.id_clifor;
                    }
                }
            }

            List<object> Lista4 = new List<object>();
            Lista4.Add(cbxContaContabil.SelectedItem);
            foreach (classContaContabil c in Lista4)
            {
                if (c == null)
                {
                    System.Windows.MessageBox.Show("O Campo Conta Contábil é de preenchimento Obrigatório!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    TabCadastros.SelectedIndex = 0;
                    TabAuxiliares.SelectedIndex = 2;
                    cbxContaContabil.IsDropDownOpen = true;
                    cbxContaContabil.Focus();
                    return false;
                }
                // cont_contab is a field, not a local, and both the insert and CriaStringJson read
                // it after this assignment.
                cont_contab = c.id;
            }
            // Writes "0" into the visible textbox so that ConverterParaDecimal in either path gets
            // a number rather than an empty string.
            if (edtLimit.Text.Equals(""))
            {
                edtLimit.Text = "0";
            }

            if (cbxIndPresenca.SelectedIndex > -1)
            {
                // Only the first character of the item text is used, so each item must start with
                // a single digit: text starting "3" gives 3. A non-digit first character makes
                // Convert.ToInt16 throw.
                ind_pres = Convert.ToInt16(cbxIndPresenca.Text.Substring(0, 1));
            }
            if (cbxCRT.SelectedIndex > -1) 
            {
                crt = Convert.ToInt16(cbxCRT.Text.Substring(0, 1));
            }

            // Both branches use the same validated values. The web branch only builds and sends
            // JSON, while the desktop branch also handles database errors itself.
            if (SharedVariables.apps.VersaoWeb) //Versão Web
            {
                string StringJson = CriaStringJson(UF, cod_ibge.ToString(), id_transportador.ToString(), uf_ibge, ind_pres.ToString(), crt.ToString());

                try
                {
                    // CriaStringJson returns "" when building fails, and that empty string is
                    // still passed to CRUD; only an exception from CRUD is turned into false.
                    return await w_clifor.CRUD("I", StringJson);
                } catch (Exception) 
                {
                    return false;
                }

            }
            else //Versão Desktop
            {
                using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                {
                    Conex1.Open();
                    // Each column has a matching @name parameter added below; AddWithValue names
                    // are given without the @ prefix.
                    String INSERT = "insert into clifor (tipojuridico,razaosocial,nomefantasia,cnpj_cpf,inscricao_ci,logradouro, numero, complemento, bairro, cep, uf, codcidade, cidade, ramoatividade,estadocivil, limitedecredito, transportadorpadrao,default_pagtofrete,cad_transportador,cad_fornecedor,cad_representante, cad_funcionario, cad_cliente,data_nascto,id_prazopagamento,tabela_desconto,sitcadastro,prazoentrega,usar_ccorrente,abc,carteira,placa_transp,placauf_transp, transp_rntc, desconto_modo,inscricao_municipal,identidade,filiacao_mae,filiacao_pai,nat_operacao,nfe_crtribut,criado_modificado,nfse_regimeespecial,nfse_incentivocultural,www, cfop, uf_ibge, ind_pres, crt, cont_contab, ind_ie_dest, indfinal, repre_dia_vcto, repre_dia_fechamento) values ( @tipojuridico, @razaosocial, @nomefantasia, @cnpj_cpf, @inscricao_ci,  @logradouro, @numero, @complemento, @bairro, @cep, @uf, @codcidade, @cidade, @ramoatividade,  @estadocivil, @limitedecredito, @transportadorpadrao, @default_pagtofrete, @cad_transportador, @cad_fornecedor, @cad_representante, @cad_funcionario, @cad_cliente, @data_nascto, @id_prazopagamento, @tabela_desconto, @sitcadastro, @prazoentrega, @usar_ccorrente, @abc, @carteira, @placa_transp, @placauf_transp, @transp_rntc, @desconto_modo, @inscricao_municipal, @identidade, @filiacao_mae, @filiacao_pai, @nat_operacao, @nfe_crtribut, @criado_modificado, @nfse_regimeespecial, @nfse_incentivocultural, @www, @cfop, @uf_ibge, @ind_pres, @crt, @cont_contab, @ind_ie_dest, @indfinal, @repre_dia_vcto, @repre_dia_fechamento ) ";
                    using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                    {
                        // More than 11 digits counts as "J". A CPF, "123.456.789-01", has 11
                        // digits and gives "F". A CNPJ, "12.345.678/0001-90", has 14 and gives
                        // "J", masked or unmasked.
                        pgCom.Parameters.AddWithValue("tipojuridico", Aux.SemFormatacao(edtCNPJ.Text).Length > 11 ? "J" : "F");
                        // Most texts are trimmed before saving; inscricao_municipal and www below
                        // are saved untrimmed.
                        pgCom.Parameters.AddWithValue("razaosocial", edtRazao.Text.Trim());
                        pgCom.Parameters.AddWithValue("nomefantasia", edtFantasia.Text.Trim());
                        pgCom.Parameters.AddWithValue("cnpj_cpf", edtCNPJ.Text.Trim());
                        pgCom.Parameters.AddWithValue("inscricao_ci", edtInsEstad.Text.Trim());

                        pgCom.Parameters.AddWithValue("logradouro", edtEndereco.Text.Trim());
                        pgCom.Parameters.AddWithValue("numero", edtNumero.Text.Trim());
                        pgCom.Parameters.AddWithValue("complemento", edtComp.Text.Trim());
                        pgCom.Parameters.AddWithValue("bairro", edtBairro.Text.Trim());
                        pgCom.Parameters.AddWithValue("cep", edtCep.Text.Trim());
                        pgCom.Parameters.AddWithValue("uf", UF);
                        pgCom.Parameters.AddWithValue("codcidade", cod_ibge);
                        pgCom.Parameters.AddWithValue("cidade", cbxCidades.Text.Trim());
                        pgCom.Parameters.AddWithValue("ramoatividade", id_cnae);

                        // Stores the first character of the marital-status text, or database null
                        // when nothing is selected.
                        if (cbxEstCivil.SelectedIndex == -1) pgCom.Parameters.AddWithValue("estadocivil", DBNull.Value); else pgCom.Parameters.AddWithValue("estadocivil", cbxEstCivil.Text.Substring(0, 1));
                        pgCom.Parameters.AddWithValue("limitedecredito", Aux.ConverterParaDecimal(edtLimit.Text));
                        if (id_transportador == 0) pgCom.Parameters.AddWithValue("transportadorpadrao", DBNull.Value); else pgCom.Parameters.AddWithValue("transportadorpadrao", id_transportador);
                        pgCom.Parameters.AddWithValue("default_pagtofrete", Convert.ToInt16(cbxTipFrete.Text.Substring(0, 1)));

                        // Each flag is true only for its own letter. TipoDeCadastro "F" sets
                        // cad_fornecedor true and the other four false, and "M" leaves all five
                        // false.
                        pgCom.Parameters.AddWithValue("cad_transportador", (TipoDeCadastro.Equals("T") ? 1 : 0) == 1);
                        pgCom.Parameters.AddWithValue("cad_fornecedor", (TipoDeCadastro.Equals("F") ? 1 : 0) == 1);
                        pgCom.Parameters.AddWithValue("cad_representante", (TipoDeCadastro.Equals("R") ? 1 : 0) == 1);
                        pgCom.Parameters.AddWithValue("cad_funcionario", (TipoDeCadastro.Equals("E") ? 1 : 0) == 1);
                        pgCom.Parameters.AddWithValue("cad_cliente", (TipoDeCadastro.Equals("C") ? 1 : 0) == 1);

                        if (!cbxDataAniver.SelectedDate.HasValue) pgCom.Parameters.AddWithValue("data_nascto", DBNull.Value);
                        else
                        {
                            DateTime NewDate = cbxDataAniver.SelectedDate.Value;

                            // Rebuilds the date as "MM-dd-yyyy" and parses it with en-US rules.
                            // For 5 March 1990 this gives "03-05-1990", which parses back to 5
                            // March 1990 at midnight, so only the time part is dropped.
                            if (DataEm_MDA)
                            {
                                string Data = NewDate.Month.ToString("00") + "-" + NewDate.Day.ToString("00") + "-" + NewDate.Year.ToString();

                                NewDate = DateTime.Parse(Data, new CultureInfo("en-US"));
                            }

                            pgCom.Parameters.AddWithValue("data_nascto", NewDate);
                        }

                        // id_Prazo and id_cnae are form fields filled elsewhere in the class; they
                        // are written as they stand, with no null substitution.
                        pgCom.Parameters.AddWithValue("id_prazopagamento", id_Prazo);
                        pgCom.Parameters.AddWithValue("tabela_desconto", AuxTelas.ConverterParaDecimal(cbxDesconto.Text));
                        pgCom.Parameters.AddWithValue("sitcadastro", "A");
                        pgCom.Parameters.AddWithValue("prazoentrega", 0);
                        pgCom.Parameters.AddWithValue("usar_ccorrente", false);
                        pgCom.Parameters.AddWithValue("abc", "");
                        pgCom.Parameters.AddWithValue("carteira", 1);
                        pgCom.Parameters.AddWithValue("placa_transp", edtPlaca.Text.Trim());
                        pgCom.Parameters.AddWithValue("placauf_transp", cbxUF.Text.Trim());
                        pgCom.Parameters.AddWithValue("cont_contab", cont_contab);
                        // An empty RNTRC is saved as database null instead of an empty string, and
                        // the natural operation below gets the same treatment.
                        if (!edtRNTRC.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("transp_rntc", edtRNTRC.Text.Trim()); else pgCom.Parameters.AddWithValue("transp_rntc", DBNull.Value);
                        pgCom.Parameters.AddWithValue("desconto_modo", "");
                        pgCom.Parameters.AddWithValue("clifor_cnae_principal", "");
                        pgCom.Parameters.AddWithValue("inscricao_municipal", edtInsMunicipal.Text);

                        pgCom.Parameters.AddWithValue("identidade", edtRG.Text.Trim());
                        pgCom.Parameters.AddWithValue("filiacao_mae", edtMae.Text.Trim());
                        pgCom.Parameters.AddWithValue("filiacao_pai", edtPai.Text.Trim());

                        if (edtNatOperacao.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("nat_operacao", DBNull.Value); else pgCom.Parameters.AddWithValue("nat_operacao", edtNatOperacao.Text.Trim());
                        pgCom.Parameters.AddWithValue("nfe_crtribut", 0);
                        pgCom.Parameters.AddWithValue("criado_modificado", "");
                        pgCom.Parameters.AddWithValue("nfse_regimeespecial", 0);
                        pgCom.Parameters.AddWithValue("nfse_incentivocultural", false);
                        pgCom.Parameters.AddWithValue("www", edtWWW.Text);
                        // An empty CFOP box saves 0; any other text must convert to Int16 or the
                        // call throws before the insert runs.
                        pgCom.Parameters.AddWithValue("cfop", !edtCFOPCod.Text.Trim().Equals("") ? Convert.ToInt16(edtCFOPCod.Text) : 0);

                        pgCom.Parameters.AddWithValue("uf_ibge", Convert.ToInt16(uf_ibge));
                        pgCom.Parameters.AddWithValue("ind_pres", ind_pres);
                        pgCom.Parameters.AddWithValue("crt", crt);
                        if (cbxIndICMS.SelectedIndex == -1) pgCom.Parameters.AddWithValue("ind_ie_dest", DBNull.Value); else pgCom.Parameters.AddWithValue("ind_ie_dest", Convert.ToInt16(cbxIndICMS.Text.Trim().Substring(0, 1)));
                        // Stores the selected index itself, so no selection is saved as -1.
                        pgCom.Parameters.AddWithValue("indfinal", cbxIndFinal.SelectedIndex);

                        // The day controls' Value properties are passed through unchanged.
                        pgCom.Parameters.AddWithValue("repre_dia_vcto", edtDiaVcto.Value);
                        pgCom.Parameters.AddWithValue("repre_dia_fechamento", edtDiaFecha.Value);

                        try
                        {
                            // Any exception from this point, including one from the follow-up
                            // update, is handled by the catch below and makes Gravar return false.
                            pgCom.ExecuteNonQuery();

                            if (TipoDeCadastro.Equals("M"))
                            {
                                // For "M" registrations this also marks lgpd_aceite on the row
                                // whose id_clifor is '-1'. The result of ExcSql is ignored.
                                string SQL = "update clifor set lgpd_aceite = true where id_clifor ='-1';";

                                if (await Update.ExcSql(SharedVariables.apps.StrConn, SQL))
                                {
                                   
                                }
                            }


                            // dialogResul is set only after a successful insert, so a failed save
                            // leaves it unchanged.
                            dialogResul = true;

                        }
                        catch (Exception ex)
                        {
                            // On this date error the database datestyle is switched to 'ISO, DMY'
                            // and the user is told to restart. Nothing is retried and the save
                            // reports failure.
                            if (ex.ToString().Contains("date/time field value out of"))
                            {
                                await Update.ExcSql(SharedVariables.apps.StrConn, "ALTER DATABASE \"" + SharedVariables.apps.DataBaseName + "\" SET datestyle TO 'ISO, DMY';");
                                System.Windows.MessageBox.Show("Seu computador precisa ser reiniciado para que possamos terminar as configurações do sistema! Por favor não utilize o sistema antes de reiniciar seu computador!", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                                return false;
                            }
                            // The helper's return value decides whether the error was already
                            // handled. Only when it returns false is the primary-key case checked,
                            // or the error mailed and shown in full.
                            if (!Aux.MessagemErrosPostgres(ex.ToString()))
                            {
                                if (ex.ToString().Contains("clifor_pkey"))
                                {
                                    // A primary-key clash moves the id sequence to the current
                                    // maximum id_clifor, so PostgreSQL's next nextval gives max +
                                    // 1. This call itself returns false, and the user must save
                                    // again.
                                    await Update.ExcSql(SharedVariables.apps.StrConn, "select setval('clifor_id_clifor_seq', (select max(id_clifor) from clifor));");
                                    return false;
                                }

                                email.EnviaErro("cad_clifor Gravar()", ex.ToString());
                                System.Windows.MessageBox.Show(ex.ToString());
                            }
                            return false;
                        }

                    }
                }

                // Reached only when ExecuteNonQuery succeeded, because every failure inside the
                // catch returns false first.
                return true;
            }

        }


        /// <summary>
        /// Builds a one-element JSON array by string concatenation from the same form controls
        /// Gravar reads. Most values are sent as quoted strings, even numbers and "True"/"False".
        /// Free-text fields have single quotes doubled before Aux.EscapaJson is applied. Any
        /// exception while building shows its text and returns "". Unlike the desktop insert, the
        /// JSON carries comissao and crc_contador and has no cad_funcionario flag.
        /// </summary>
        private string CriaStringJson(string UF, string cod_ibge, string id_transportador, string uf_ibge, string ind_pres, string crt)
        {
            string json = "";

            try
            {
                json = "[{" +
                    "\"id_clifor\":\"" + id_clifor.ToString() + "\"," +
                    "\"tipojuridico\":\"" + (Aux.SemFormatacao(edtCNPJ.Text).Length > 11 ? "J\"," : "F\",") +
                    "\"razaosocial\":\"" + Aux.EscapaJson(edtRazao.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"nomefantasia\":\"" + Aux.EscapaJson(edtFantasia.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"cnpj_cpf\":\"" + Aux.EscapaJson(edtCNPJ.Text.Trim()) + "\"," +
                    "\"inscricao_ci\":\"" + Aux.EscapaJson(edtInsEstad.Text.Trim()) + "\"," +


                    "\"logradouro\":\"" + Aux.EscapaJson(edtEndereco.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"numero\":\"" + Aux.EscapaJson(edtNumero.Text.Trim()) + "\"," +
                    "\"complemento\":\"" + Aux.EscapaJson(edtComp.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"bairro\":\"" + Aux.EscapaJson(edtBairro.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"cep\":\"" + Aux.EscapaJson(edtCep.Text.Trim()) + "\"," +
                    "\"uf\":\"" + UF + "\"," +
                    "\"codcidade\":\"" + cod_ibge + "\"," +
                    "\"cidade\":\"" + Aux.EscapaJson(cbxCidades.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"ramoatividade\":\"" + id_cnae.ToString() + "\"," +


                    (cbxEstCivil.SelectedIndex == -1 ? "\"estadocivil\":null," : "\"estadocivil\":\"" + cbxEstCivil.Text.Substring(0, 1) + "\",") +
                    "\"limitedecredito\":\"" + Aux.ReplaceVirgula(Aux.ConverterParaDecimal(edtLimit.Text).ToString()) + "\"," +
                    "\"transportadorpadrao\":" + (id_transportador.Equals("0") ? "null" : ("\"" + id_transportador + "\"")) + "," +
                    "\"default_pagtofrete\":\"" + cbxTipFrete.Text.Substring(0, 1) + "\"," +
                    "\"comissao\":\"" + (10).ToString() + "\"," +

                    "\"cad_transportador\":" + (TipoDeCadastro.Equals("T") ? "\"True\"" : "\"False\"") + "," +
                    "\"cad_fornecedor\":" + (TipoDeCadastro.Equals("F") ? "\"True\"" : "\"False\"") + "," +
                    "\"cad_representante\":" + (TipoDeCadastro.Equals("R") ? "\"True\"" : "\"False\"") + "," +
                    "\"cad_cliente\":" + (TipoDeCadastro.Equals("C") ? "\"True\"" : "\"False\"") + "," +

                     "\"data_nascto\":\"" + (!cbxDataAniver.SelectedDate.HasValue ? "null" : "'" + Aux.FormatData_MMddyyyy(cbxDataAniver.SelectedDate.Value) + "'") + "\"," +
                    "\"id_prazopagamento\":\"" + (id_Prazo.Equals(0) ? "null" : id_Prazo.ToString()) + "\"," +
                    "\"tabela_desconto\":\"" + Aux.EscapaJson(cbxDesconto.Text.Replace(",", ".")) + "\"," +
                    "\"sitcadastro\":\"A\"," +
                    "\"prazoentrega\":\"" + (0).ToString() + "\"," +
                    "\"usar_ccorrente\":\"False\"," +
                    "\"carteira\":\"" + (1).ToString() + "\"," +
                    "\"placa_transp\":\"" + Aux.EscapaJson(edtPlaca.Text.Trim()) + "\"," +
                    "\"placauf_transp\":\"" + (cbxUF.SelectedIndex == -1 ? "null" : Aux.EscapaJson(cbxUF.Text.Trim())) + "\"," +
                    "\"transp_rntc\":\"" + (edtRNTRC.Text.Trim().Equals("") ? "null" : Aux.EscapaJson(edtRNTRC.Text.Trim())) + "\"," +

                    "\"cont_contab\":\"" + (cont_contab).ToString() + "\"," +
                    "\"desconto_modo\":\"" + "" + "\"," +
                    "\"clifor_cnae_principal\":\"" + "" + "\"," +
                   "\"inscricao_municipal\":\"" + Aux.EscapaJson(edtInsMunicipal.Text) + "\"," +

                   "\"identidade\":\"" + Aux.EscapaJson(edtRG.Text.Trim()) + "\"," +
                    "\"filiacao_mae\":\"" + Aux.EscapaJson(edtMae.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"filiacao_pai\":\"" + Aux.EscapaJson(edtPai.Text.Replace("'", "''").Trim()) + "\"," +
                    "\"nat_operacao\":\"" + Aux.EscapaJson(edtNatOperacao.Text.Trim()) + "\"," +
                   "\"nfe_crtribut\":\"0\"," +
                    "\"nfse_regimeespecial\":\"0\"," +
                    "\"nfse_incentivocultural\":\"False\"," +
                    "\"www\":\"" + Aux.EscapaJson(edtWWW.Text) + "\"," +
                    "\"cfop\":\"" + (edtCFOPCod.Text.Trim().Equals("") ? "0" : Aux.EscapaJson(edtCFOPCod.Text)) + "\"," +
                    "\"uf_ibge\":\"" + uf_ibge + "\"," +
                    "\"ind_pres\":\"" + ind_pres + "\"," +
                    "\"crt\":\"" + crt + "\"," +
                    "\"ind_ie_dest\":" + (cbxIndICMS.SelectedIndex == -1 ? "1" : "\"" + cbxIndICMS.Text.Trim().Substring(0, 1) + "\"") + "," +
                    "\"indfinal\":\"" + cbxIndFinal.SelectedIndex.ToString() + "\"," +
                    "\"repre_dia_fechamento\":\"" + edtDiaFecha.Value.ToString() + "\"," +
                    "\"repre_dia_vcto\":\"" + edtDiaVcto.Value.ToString() + "\"," +
                     "\"crc_contador\":\"" + (edtCRC_Contador.Text.Trim().Equals("") ? "null" : Aux.EscapaJson(edtCRC_Contador.Text.Trim())) + "\"" +
                    "}]";
            }
            catch (Exception e1)
            {
                // The caller is not told of the failure except through the empty return value.
                System.Windows.MessageBox.Show(e1.ToString());
                return "";
            }

            return json;
        }

        /// <summary>
        /// Reloads the city list for the chosen state and clears the city selection. It runs only
        /// while the Estado_SelectionChanged flag is true. Sigla keeps the chosen state for other
        /// code. With no state selected, UF stays "" and that empty value is passed to
        /// BuscaCidades.
        /// </summary>
        private async void cbxEstado_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!Estado_SelectionChanged) return;

            string UF = "";

            List<object> Lista1 = new List<object>();
            Lista1.Add(cbxEstado.SelectedItem);
            foreach (classAuxEstado c in Lista1)
            {
                if (c != null)
                {
                    UF = c.sigla;
                    Sigla = c.sigla;
                }
            }

            cbxCidades.ItemsSource = await cidades.BuscaCidades(SharedVariables.apps.StrConn, UF);
            // Clearing the selection here is why GridClifor_SelectionChanged detaches this handler
            // while Restaurar fills the form; otherwise the restored city would be wiped.
            cbxCidades.SelectedIndex = -1;
        }

        private void LoadingGridClifor(object sender, DataGridRowEventArgs e)
        {
            classListClifor Row = e.Row.DataContext as classListClifor;
            if (Row != null)
            {
            }
        }

        /// <summary>
        /// Turns wheel movement into row selection. A positive Delta moves up one row and any other
        /// Delta moves down, and the lower bound is held at 0. Starting from no selection (-1),
        /// wheel up gives -2, which is raised to 0.
        /// </summary>
        private void GridClifor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            int index = GridClifor.SelectedIndex;
            if (e.Delta > 0)
            {
                if (GridClifor.SelectedIndex != 0)
                {
                    index--;
                }
            }
            else
            {
                if (GridClifor.SelectedIndex != GridClifor.Items.Count)
                {
                    index++;
                }
            }

            if (index < 0) index = 0;

            GridClifor.SelectedIndex = index;
        }

        private void btnPesquisa_Click(object sender, RoutedEventArgs e)
        {
            PESQUISAR();
        }

        private void edtBusca_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return) PESQUISAR();
        }

        /// <summary>
        /// Lists records of the current TipoDeCadastro and selects the first hit, which fills the
        /// form through GridClifor_SelectionChanged. Searching is refused while imgOk.Tag is "A".
        /// </summary>
        private async void PESQUISAR()
        {
            if (imgOk.Tag.Equals("A"))
            {
                System.Windows.MessageBox.Show("Você não pode fazer pesquisa enquanto estiver editando ou cadastrando um novo item!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Detached so that clearing the selection and replacing ItemsSource do not run
            // Restaurar on a stale or empty row.
            GridClifor.SelectionChanged -= GridClifor_SelectionChanged;
            GridClifor.SelectedIndex = -1;

            if (edtBusca.Text.Equals(""))
            {
                GridClifor.ItemsSource = await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "SEM_BUSCA", "");
            }
            else
            {
                string Busca = edtBusca.Text.Replace("'", "''");
                try
                {
                    // The parse only chooses the search mode. "12.345.678/0001-90" becomes
                    // 12345678000190 and uses CNPJ_LIKE, while "abc" throws and falls back to
                    // NOME. The mode gets Busca with its mask kept and quotes doubled.
                    long cnpj = Convert.ToInt64(Busca.Replace(".", "").Replace("-", "").Replace("/", ""));
                    GridClifor.ItemsSource = await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "CNPJ_LIKE", Busca);
                }
                catch (Exception)
                {
                    GridClifor.ItemsSource = await sClifor.ListaClifor(SharedVariables.apps.StrConn, TipoDeCadastro, "NOME", Busca);
                }
            }

            // Checks sClifor.ListClifor rather than the returned ItemsSource, so it depends on
            // ListaClifor filling that list too.
            if (sClifor.ListClifor.Count == 0)
            {
                LimpaCampos();
                GridClifor.SelectionChanged += GridClifor_SelectionChanged;
            }
            else
            {
                // Reattached before selecting row 0 so that this selection does run Restaurar and
                // fills the form.
                GridClifor.SelectionChanged += GridClifor_SelectionChanged;
                GridClifor.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fills the form from the selected record through Restaurar, unless SelectionChangedEnable
        /// is false. The state handler is detached meanwhile so the restored state does not reload
        /// cities, and the phone delete button is blocked until a phone row is picked. Exceptions
        /// are swallowed.
        /// </summary>
        private void GridClifor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!SelectionChangedEnable) return;
            try
            {
                cbxEstado.SelectionChanged -= cbxEstado_SelectionChanged;

                imgCancelarFone.IsEnabled = false;
                imgCancelarFone.Tag = "D";
                Restaurar();

                cbxEstado.SelectionChanged += cbxEstado_SelectionChanged;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens cad_Fone for the current id_clifor, which is published through SharedVariables.
        /// The phone grid is reloaded only when the dialog returns true.
        /// </summary>
        private async void btnAddFone_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddFone.Tag.Equals("D")) return;
            SharedVariables.apps.id_clifor = id_clifor;

            cad_Fone CadFone = new cad_Fone();
            // The dialog is owned by this window's owner, not by this window.
            CadFone.Owner = this.Owner;
            if (CadFone.ShowDialog() == true)
            {
                GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
            }
        }

        /// <summary>
        /// Edits the selected phone, or the first row when none is selected, and shows a message
        /// when the grid is empty.
        /// </summary>
        private async void btnEditarFone_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditarFone.Tag.Equals("D")) return;

            global::ViewModel.classFone item = GridFone.SelectedItem as global::ViewModel.classFone;
            if (GridFone.SelectedItem == null)
            {
                GridFone.SelectedIndex = 0;
                item = GridFone.SelectedItem as global::ViewModel.classFone;
            }

            if (GridFone.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Selecione na tabela um telefone para editar!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The ids and the row are placed in shared state before the dialog is created, because
            // the dialog gets no constructor arguments.
            SharedVariables.apps.id_clifor = id_clifor;
            SharedVariables.apps.id_fone = item.id_fone;
            SharedList.appl.appclassFone.Add(item);

            cad_Fone CadFone = new cad_Fone();
            CadFone.Owner = this.Owner;
            if (CadFone.ShowDialog() == true)
            {
                GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
            }

        }

        private void LoadingGridFone(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Deletes the selected phone after a Yes answer, through the web service or directly in
        /// clifor_fone. The grid is reloaded afterwards in both paths, whether or not the delete
        /// succeeded.
        /// </summary>
        private async void btnCancelarFone_Click(object sender, RoutedEventArgs e)
        {
            if (imgCancelarFone.Tag.Equals("D")) return;

            object item1 = GridFone.SelectedItem;

            global::ViewModel.classFone item = item1 as global::ViewModel.classFone;
            if (item == null) return;

            MessageBoxResult result = System.Windows.MessageBox.Show("Deseja apagar este telefone? \r\n(" + item.ddd + ") " + item.numerofone, "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Yes:

                    if (SharedVariables.apps.VersaoWeb)
                    {
                        await wFone.DeletarFone(item.id_fone.ToString());
                    } else
                    {
                        using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
                        {
                            try
                            {
                                Conex1.Open();
                                String DELETE = "delete from clifor_fone where id_fone = @id_fone";
                                using (NpgsqlCommand pgCom = new NpgsqlCommand(DELETE, Conex1))
                                {
                                    pgCom.Parameters.AddWithValue("id_fone", item.id_fone);
                                    pgCom.ExecuteNonQuery();
                                }
                            }
                            catch (Exception e1)
                            {
                                // Errors the helper does not handle are mailed and shown; the
                                // reload below still runs.
                                if (!Aux.MessagemErrosPostgres(e1.ToString()))
                                {
                                    email.EnviaErro("cad_clifor btnCancelarFone_Click()", e1.ToString());
                                    System.Windows.MessageBox.Show(e1.ToString());
                                }
                            }
                        }
                    }

                    GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
                    break;
            }
        }

        /// <summary>
        /// Reloads the phones and blocks deleting until a new row selection sets the Tag back to
        /// "A".
        /// </summary>
        private async void btnAtualizarFone_Click(object sender, RoutedEventArgs e)
        {
            if (imgAtualizarFone.Tag.Equals("D")) return;

            imgCancelarFone.IsEnabled = false;
            GridFone.ItemsSource = await sFone.ListaFone(SharedVariables.apps.StrConn, id_clifor, -1);
            imgCancelarFone.Tag = "D";
        }

        private void GridFone_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridFone, e);
        }

        /// <summary>
        /// Enables the phone buttons only while Habilit is false. Edit needs a real row, but delete
        /// is enabled even when the selection is null, and btnCancelarFone_Click then does nothing.
        /// </summary>
        private void GridFone_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!Habilit)
            {
                global::ViewModel.classFone dataRow1 = GridFone.SelectedItem as global::ViewModel.classFone;
                if (dataRow1 != null)
                {
                    imgEditarFone.Tag = "A";
                }
                imgCancelarFone.IsEnabled = true;
                imgCancelarFone.Tag = "A";
            }

        }

        /// <summary>
        /// Mirrors GridFone_SelectionChanged for the email grid and its edit and delete buttons.
        /// </summary>
        private void GridEmail_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!Habilit)
            {
                global::ViewModel.classEmail dataRow1 = GridEmail.SelectedItem as global::ViewModel.classEmail;
                if (dataRow1 != null)
                {
                    imgEditarEmail.Tag = "A";
                }
                imgCancelarEmail.IsEnabled = true;
                imgCancelarEmail.Tag = "A";
            }
        }

        private void GridEmail_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            global::ViewModel.mouse.PreviewMouseWheel(GridEmail, e);
        }

        private void LoadingGridEmail(object sender, DataGridRowEventArgs e)
        {
        }

        /// <summary>
        /// Clears the shared email list before opening cad_email, then reloads the email grid when
        /// the dialog returns true.
        /// </summary>
        private async void btnAddEmail_Click(object sender, RoutedEventArgs e)
        {
            if (imgAddEmail.Tag.Equals("D")) return;
            SharedVariables.apps.id_clifor = id_clifor;

            if (SharedList.appl.appclassEmail != null) SharedList.appl.appclassEmail.Clear();

            cad_email CadEmail = new cad_email();
            CadEmail.Owner = this.Owner;
            if (CadEmail.ShowDialog() == true)
            {
                GridEmail.ItemsSource = await s_Email.ListaEmail(SharedVariables.apps.StrConn, id_clifor);
            }

        }

    }
}
