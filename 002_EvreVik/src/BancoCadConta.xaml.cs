/*
 * Maintains the bank accounts used for boleto collection, each with one linked PIX record, in the
 * PostgreSQL tables banco_contas and banco_pix. The constructor loads the account list into
 * GridBancoConta and clears the form. Selecting a row runs Restaurar, which copies that row and
 * its PIX data into the editors and creates an empty banco_pix row if the account has none. Add
 * and Edit set InsertOuEdit to "I" or "E" and unlock the editors through Habilitado. OK runs
 * Validar, which also resolves the bank code and wallet, and then FazInsert or FazUpdate; both
 * save the PIX data through FazUpdatePIX and patch the in-memory list. The Tag strings on the
 * toolbar images ("A", "D", "CA", "EA", "ED") record which buttons are active and what the
 * Cancel/Delete button does.
 */
using EvreVik.Email;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViewModel;

namespace EvreVik
{
    /// <summary>
    /// Lógica interna para BancoCadConta.xaml
    /// </summary>
    public partial class BancoCadConta : Window
    {
        /// <summary>
        /// Runs plain SQL text through ExcSql, whose awaited result is used as a success flag when
        /// deleting.
        /// </summary>
        ClassUpdate up = new ClassUpdate();
        /// <summary>
        /// Encrypts the account number, the client code and the PIX client id and secret before
        /// they are written to the database.
        /// </summary>
        Criptografia crypto = new Criptografia();
        /// <summary>
        /// Sends the full exception text from the catch blocks of the three save methods.
        /// </summary>
        EnviaEmailSSL email = new EnviaEmailSSL();
        /// <summary>
        /// Holds ListDadosPix, the PIX rows of the account last passed to BuscaDadosPixIdContas;
        /// FazUpdate and FazUpdatePIX rely on it already being loaded for the selected account.
        /// </summary>
        SelectDadosPix sPix = new SelectDadosPix();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        readonly App app = Application.Current as App;

        /// <summary>
        /// Supplies the bank list (ListAuxBanco) and the wallet list (ListCarteira) for the combos;
        /// ListCarteira is replaced on every ListaCarteiraBanco call, so it always reflects the
        /// bank queried last.
        /// </summary>
        SelectFinanceiro s_Metodo = new SelectFinanceiro();
        /// <summary>
        /// ListContaBanco is the grid's ItemsSource; inserts, updates and deletes change it in
        /// place and then call Items.Refresh, so the grid shows the change without reloading the
        /// table.
        /// </summary>
        SelectBancoConta sBancoConta = new SelectBancoConta();

        /// <summary>
        /// Form mode: "" while browsing, "I" while inserting, "E" while editing; Habilitado(false)
        /// puts it back to "".
        /// </summary>
        string InsertOuEdit = "";
        /// <summary>
        /// Bank code taken from the cbxBanco selection by Validar and Atualizar; it is written to
        /// cod_banco and stored in the list object.
        /// </summary>
        string CodBanco = "";
        string cod_carteira = "";
        /// <summary>
        /// Zero means no wallet and is saved as NULL; because Validar only assigns it when a wallet
        /// is selected, with no selection it keeps the value from the last selection.
        /// </summary>
        int id_carteira = 0;
        /// <summary>
        /// Result of the last save; Window_Closing hands it back to the caller as DialogResult.
        /// </summary>
        bool Resutado = false;
        /// <summary>
        /// Scratch list that lets a foreach cast a combo's SelectedItem to a typed item and skip a
        /// null selection.
        /// </summary>
        List<Object> Lista = null;
        /// <summary>
        /// Atualizar is async void and not awaited, so LimpaCampos runs as soon as Atualizar
        /// reaches its first await, before the account list and combos are filled.
        /// </summary>
        public BancoCadConta()
        {
            InitializeComponent();
            Atualizar();
            LimpaCampos();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            
            // A "D" tag marks the button as disabled; Habilitado switches the tags between modes.
            if (imgAdd.Tag.Equals("D")) return;

            // The mode must be set before Habilitado, since Habilitado clears the fields and
            // re-enables the toggles only when InsertOuEdit is "I".
            InsertOuEdit = "I";
            Habilitado(true);
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (imgEditar.Tag.Equals("D")) return;

            // Editing needs a selected row because FazUpdate and FazUpdatePIX use its id as the
            // key.
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;
            if (drv == null)
            {
                MessageBox.Show("Você precisa selecionar uma conta para poder editar!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            InsertOuEdit = "E";
            Habilitado(true);
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Validar must run first: besides checking fields it fills CodBanco, id_carteira and
            // cod_carteira and turns a blank Dias Protesto and Taxa into "0", which the save
            // methods read.
            if (Validar() == false) return;

            if (InsertOuEdit.Equals("I"))
            {
                // On a failed save the method returns with the editors still unlocked, so the user
                // can correct the data and press OK again.
                Resutado = await FazInsert();
                if (Resutado == false) return;
            }
            else if (InsertOuEdit.Equals("E"))
            {
                Resutado = await FazUpdate();
                if (Resutado == false) return;
            }
            // Reached only after a successful save, or when the mode is neither "I" nor "E"; it
            // locks the form and resets the mode.
            Habilitado(false);
        }

        /// <summary>
        /// Inserts the account, reads back its id, adds a matching object to ListContaBanco,
        /// creates the empty banco_pix row, reloads the PIX data, selects the new row in the grid
        /// and finally writes the PIX fields through FazUpdatePIX; true is returned only when every
        /// step succeeds.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FazInsert()
        {
            var INSERT = "insert into banco_contas (cod_banco, agencia_cod, agencia_digito, operacao_conta_posto, conta_num, conta_digito, " +
                                                    "boleto_perc_juros_dia, boleto_perc_multa, boleto_protestar, boleto_dias_protesto, " +
                                                    "nosso_numero, nosso_numero_max, taxa_add, cnab, id_carteira, cod_cliente, cod_cliente_dig," +
                                                    "usar_api, tipo_ambiente, api_chave, api_id_cliente, api_segredo, titulo_aceite, " +
                                                    "boleto_negativar, boleto_dias_negativar, num_seq_arq_rem)" +

                                                " values (@cod_banco, @agencia_cod, @agencia_digito, @operacao_conta_posto, @conta_num, @conta_digito, " +
                                                         "@boleto_perc_juros_dia, @boleto_perc_multa, @boleto_protestar, @boleto_dias_protesto, " +
                                                         "@nosso_numero, @nosso_numero_max, @taxa_add, @cnab, @id_carteira, @cod_cliente, @cod_cliente_dig, " +
                                                         "@usar_api, @tipo_ambiente, @api_chave, @api_id_cliente, @api_segredo, @titulo_aceite, " +
                                                         "@boleto_negativar, @boleto_dias_negativar,@num_seq_arq_rem); ";

            // The connection is opened and the command executed synchronously, so the UI thread
            // waits for the insert itself.
            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                using (NpgsqlCommand pgCom = new NpgsqlCommand(INSERT, Conex1))
                {
                    // Index 0 maps to CNAB 240 and any other index to 400; Validar has already
                    // rejected an empty selection, and Restaurar maps the values back.
                    int CNAB = (cbxCNAB.SelectedIndex == 0 ? 240 : 400);
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("cod_banco", CodBanco);
                    pgCom.Parameters.AddWithValue("agencia_cod", edtAgencia.Text.Trim());
                    pgCom.Parameters.AddWithValue("agencia_digito", edtAgenciaDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("operacao_conta_posto", edtOperacaoContaPosto.Text.Trim());
                    // Only the database copy of the account number is encrypted; the object added
                    // to the list below receives the plain text as typed.
                    pgCom.Parameters.AddWithValue("conta_num", crypto.Encrypt(edtCC.Text.Trim()));
                    pgCom.Parameters.AddWithValue("conta_digito", edtCCDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("boleto_perc_juros_dia", Aux.ConverterParaDecimal(edtJurosMora.Text));
                    pgCom.Parameters.AddWithValue("boleto_perc_multa", Aux.ConverterParaDecimal(edtPerMulta.Text));
                    pgCom.Parameters.AddWithValue("boleto_protestar", tgProtesto.Toggled1);
                    pgCom.Parameters.AddWithValue("boleto_dias_protesto", Aux.StringToInt(edtDiasProtesto.Text));
                    pgCom.Parameters.AddWithValue("nosso_numero", Aux.StringToInt(edtNossoNumero.Text));
                    pgCom.Parameters.AddWithValue("taxa_add", Aux.ConverterParaDecimal(edtTaxa.Text));
                    // The maximum "nosso número" is always saved as NULL here, while the in-memory
                    // object receives 0.
                    pgCom.Parameters.AddWithValue("nosso_numero_max", DBNull.Value);
                    pgCom.Parameters.AddWithValue("cnab", CNAB);
                    if (id_carteira != 0) pgCom.Parameters.AddWithValue("id_carteira", id_carteira); else pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
                    // A blank client code is saved as NULL, otherwise encrypted; its check digit
                    // is saved as typed.
                    if (!edtCodCliente.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("cod_cliente", crypto.Encrypt(edtCodCliente.Text.Trim())); else pgCom.Parameters.AddWithValue("cod_cliente", DBNull.Value);
                    pgCom.Parameters.AddWithValue("cod_cliente_dig", edtCodClienteDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("usar_api", tgUsarAPI.Toggled1);
                    // Environment is stored one-based: index 0 becomes 1 and index 1 becomes 2;
                    // with no selection (allowed while the API toggle is off) it becomes 0, which
                    // Restaurar turns back into -1.
                    pgCom.Parameters.AddWithValue("tipo_ambiente", cbxAmbiente.SelectedIndex + 1);
                    pgCom.Parameters.AddWithValue("api_chave", edtChave.Text.Trim());
                    pgCom.Parameters.AddWithValue("api_id_cliente", edtIdCliente.Text.Trim());
                    pgCom.Parameters.AddWithValue("api_segredo", edtSegredo.Text.Trim());
                    // Only the first character of the chosen text is stored; Substring(0, 1) needs
                    // non-empty text, which Validar's required selection of cbxAceito provides.
                    pgCom.Parameters.AddWithValue("titulo_aceite", cbxAceito.Text.Substring(0, 1));
                    pgCom.Parameters.AddWithValue("boleto_negativar", tgNegativar.Toggled1);
                    pgCom.Parameters.AddWithValue("boleto_dias_negativar", Aux.StringToInt(edtDiasNegativar.Text));
                    pgCom.Parameters.AddWithValue("num_seq_arq_rem", Aux.StringToInt(edtNumSeqArqRem.Text));

                    try
                    {
                        // If this throws, the catch below reports the error and nothing is added
                        // to the list or to banco_pix.
                        pgCom.ExecuteNonQuery();

                        // The new id is not returned by the insert, so it is read back with
                        // SelectMaxId and then used for the list object, the banco_pix row and the
                        // grid selection.
                        int id = await sBancoConta.SelectMaxId(SharedVariables.apps.StrConn);

                        // The list object is built from the form values rather than reread, with
                        // the bank name taken from cbxBanco.Text and 0 as nosso_numero_max.
                        sBancoConta.ListContaBanco.Add(new classBancoContaBoleto(id,
                                                                                CodBanco,
                                                                                cbxBanco.Text,
                                                                                edtAgencia.Text.Trim(),
                                                                                edtAgenciaDig.Text.Trim(),
                                                                                edtOperacaoContaPosto.Text.Trim(),
                                                                                edtCC.Text.Trim(),
                                                                                edtCCDig.Text.Trim(),
                                                                                Aux.ConverterParaDecimal(edtJurosMora.Text),
                                                                                Aux.ConverterParaDecimal(edtPerMulta.Text),
                                                                                tgProtesto.Toggled1,
                                                                                Aux.StringToInt(edtDiasProtesto.Text),
                                                                                Aux.StringToInt(edtNossoNumero.Text),
                                                                                0,
                                                                                CNAB,
                                                                                id_carteira,
                                                                                cod_carteira,
                                                                                Aux.ConverterParaDecimal(edtTaxa.Text),
                                                                                edtCodCliente.Text.Trim(),
                                                                                edtCodClienteDig.Text.Trim(),
                                                                                tgUsarAPI.Toggled1,
                                                                                cbxAmbiente.SelectedIndex + 1,
                                                                                edtChave.Text.Trim(),
                                                                                edtIdCliente.Text.Trim(),
                                                                                edtSegredo.Text.Trim(),
                                                                                cbxAceito.Text.Substring(0, 1),
                                                                                tgNegativar.Toggled1,
                                                                                Aux.StringToInt(edtDiasNegativar.Text),
                                                                                Aux.StringToInt(edtNumSeqArqRem.Text)));
                        // Creates the PIX row with flg_usar_pdv FALSE so that the UPDATE in
                        // FazUpdatePIX, which matches on id_banco_contas, has a row to change.
                        await up.ExcSql(SharedVariables.apps.StrConn, "insert into banco_pix (id_banco_contas, flg_usar_pdv) VALUES ('" + id.ToString() + "', FALSE);");

                        // Loads ListDadosPix for the new id so the in-memory update in
                        // FazUpdatePIX finds the new record.
                        await sPix.BuscaDadosPixIdContas(SharedVariables.apps.StrConn, id);

                        // The new object must be visible to the grid before searching it in
                        // ItemsSource.
                        GridBancoConta.Items.Refresh();

                        // Selecting the row fires GridBancoConta_SelectionChanged, but Restaurar
                        // returns early while InsertOuEdit is "I", so the form keeps its values;
                        // FazUpdatePIX then reads this selection as its account.
                        foreach (classBancoContaBoleto drv in GridBancoConta.ItemsSource)
                        {
                            if (drv.id == id)
                            {
                                GridBancoConta.SelectedItem = drv;
                                GridBancoConta.ScrollIntoView(drv);
                                GridBancoConta.Focus();
                            }
                        }

                        // The account row now exists, so a later Gravar must update it rather
                        // than insert it again.
                        if (await FazUpdatePIX() == false)
                        {
                            InsertOuEdit = "E";
                            return false;
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The full exception is emailed and shown only when MessagemErrosPostgres
                        // returns false for its text; either way the save reports failure.
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("BancoCadConta FazInsert()", ex.ToString());
                            MessageBox.Show("BancoCadConta FazInsert()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Updates the selected row by id, then makes sure its PIX record exists: when ListDadosPix
        /// is empty it inserts a blank banco_pix row and reloads, without writing the PIX fields
        /// from the form; otherwise it saves them with FazUpdatePIX. Finally the matching list
        /// object is overwritten with the form values.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FazUpdate()
        {
            // The grid is disabled while editing, so the selected row is still the one Restaurar
            // loaded into the form.
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;
            if (drv == null)
            {
                MessageBox.Show("Você precisa selecionar uma conta para poder editar!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            var UPDATE = "update banco_contas set cod_banco = @cod_banco, agencia_cod =@agencia_cod, agencia_digito =@agencia_digito, operacao_conta_posto = @operacao_conta_posto, " +
                "conta_num=@conta_num, conta_digito= @conta_digito, boleto_perc_juros_dia= @boleto_perc_juros_dia, boleto_perc_multa= @boleto_perc_multa, " +
                "boleto_protestar=@boleto_protestar, boleto_dias_protesto= @boleto_dias_protesto, nosso_numero=@nosso_numero, boleto_negativar=@boleto_negativar, " +
                "nosso_numero_max=@nosso_numero_max, taxa_add = @taxa_add, cnab= @cnab, id_carteira=@id_carteira, cod_cliente = @cod_cliente, cod_cliente_dig = @cod_cliente_dig, " +
                "usar_api = @usar_api, tipo_ambiente = @tipo_ambiente, api_chave = @api_chave, api_id_cliente=@api_id_cliente, api_segredo=@api_segredo, titulo_aceite=@titulo_aceite," +
                "boleto_dias_negativar=@boleto_dias_negativar, num_seq_arq_rem=@num_seq_arq_rem where id = @id;";

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    int CNAB = (cbxCNAB.SelectedIndex == 0 ? 240 : 400);
                    pgCom.Parameters.Clear();
                    // The row is matched by id; the other parameters follow the same conversions
                    // as in FazInsert.
                    pgCom.Parameters.AddWithValue("id", drv.id);
                    pgCom.Parameters.AddWithValue("cod_banco", CodBanco);
                    pgCom.Parameters.AddWithValue("agencia_cod", edtAgencia.Text.Trim());
                    pgCom.Parameters.AddWithValue("agencia_digito", edtAgenciaDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("operacao_conta_posto", edtOperacaoContaPosto.Text.Trim());
                    pgCom.Parameters.AddWithValue("conta_num", crypto.Encrypt(edtCC.Text.Trim()));
                    pgCom.Parameters.AddWithValue("conta_digito", edtCCDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("boleto_perc_juros_dia", Aux.ConverterParaDecimal(edtJurosMora.Text));
                    pgCom.Parameters.AddWithValue("boleto_perc_multa", Aux.ConverterParaDecimal(edtPerMulta.Text));
                    pgCom.Parameters.AddWithValue("boleto_protestar", tgProtesto.Toggled1);
                    pgCom.Parameters.AddWithValue("boleto_dias_protesto", Aux.StringToInt(edtDiasProtesto.Text));
                    pgCom.Parameters.AddWithValue("nosso_numero", Aux.StringToInt(edtNossoNumero.Text));
                    pgCom.Parameters.AddWithValue("nosso_numero_max", DBNull.Value);
                    pgCom.Parameters.AddWithValue("taxa_add", Aux.ConverterParaDecimal(edtTaxa.Text));
                    pgCom.Parameters.AddWithValue("cnab", CNAB);
                    if (id_carteira != 0) pgCom.Parameters.AddWithValue("id_carteira", id_carteira); else pgCom.Parameters.AddWithValue("id_carteira", DBNull.Value);
                    if (!edtCodCliente.Text.Trim().Equals("")) pgCom.Parameters.AddWithValue("cod_cliente", crypto.Encrypt(edtCodCliente.Text.Trim())); else pgCom.Parameters.AddWithValue("cod_cliente", DBNull.Value);
                    pgCom.Parameters.AddWithValue("cod_cliente_dig", edtCodClienteDig.Text.Trim());
                    pgCom.Parameters.AddWithValue("usar_api", tgUsarAPI.Toggled1);
                    pgCom.Parameters.AddWithValue("tipo_ambiente", cbxAmbiente.SelectedIndex + 1);
                    pgCom.Parameters.AddWithValue("api_chave", edtChave.Text.Trim());
                    pgCom.Parameters.AddWithValue("api_id_cliente", edtIdCliente.Text.Trim());
                    pgCom.Parameters.AddWithValue("api_segredo", edtSegredo.Text.Trim());
                    pgCom.Parameters.AddWithValue("titulo_aceite", cbxAceito.Text.Substring(0, 1));
                    pgCom.Parameters.AddWithValue("boleto_negativar", tgNegativar.Toggled1);
                    pgCom.Parameters.AddWithValue("boleto_dias_negativar", Aux.StringToInt(edtDiasNegativar.Text));
                    pgCom.Parameters.AddWithValue("num_seq_arq_rem", Aux.StringToInt(edtNumSeqArqRem.Text));
                    try
                    {
                        pgCom.ExecuteNonQuery();

                        // ListDadosPix holds what Restaurar last loaded for this row, so empty
                        // here means the account has no banco_pix record.
                        if (sPix.ListDadosPix == null || sPix.ListDadosPix.Count == 0)
                        {
                            await up.ExcSql(SharedVariables.apps.StrConn, "insert into banco_pix (id_banco_contas, flg_usar_pdv) VALUES ('" + drv.id.ToString() + "', FALSE);");

                            await sPix.BuscaDadosPixIdContas(SharedVariables.apps.StrConn, drv.id);
                        }
                        else
                        {
                            // When the PIX validation or update fails, banco_contas has already
                            // been changed but the list object has not, and the form stays in edit
                            // mode.
                            if (await FazUpdatePIX() == false) return false;
                        }


                        // Filtering by id updates every list object with this id in place, so the
                        // grid reflects the save after Refresh without a reload.
                        foreach (classBancoContaBoleto x in sBancoConta.ListContaBanco.Where(x => x.id == drv.id))
                        {
                            x.cod_banco = CodBanco;
                            x.agencia_cod = edtAgencia.Text.Trim();
                            x.agencia_digito = edtAgenciaDig.Text.Trim();
                            x.OperacaoContaPosto = edtOperacaoContaPosto.Text.Trim();
                            x.conta_num = edtCC.Text.Trim();
                            x.conta_digito = edtCCDig.Text.Trim();
                            x.boleto_perc_juros_dia = Aux.ConverterParaDecimal(edtJurosMora.Text);
                            x.boleto_perc_multa = Aux.ConverterParaDecimal(edtPerMulta.Text);
                            x.boleto_protestar = tgProtesto.Toggled1;
                            x.boleto_dias_protesto = Aux.StringToInt(edtDiasProtesto.Text);
                            x.nosso_numero = Aux.StringToInt(edtNossoNumero.Text);
                            // Matches the NULL written to nosso_numero_max above.
                            x.nosso_numero_max = 0;
                            x.cnab = CNAB;
                            x.id_carteira = id_carteira;
                            x.taxa_add = Aux.ConverterParaDecimal(edtTaxa.Text);
                            x.cod_cliente = edtCodCliente.Text.Trim();
                            x.cod_cliente_dig = edtCodClienteDig.Text.Trim();
                            x.usar_api = tgUsarAPI.Toggled1;
                            x.tipo_ambiente = cbxAmbiente.SelectedIndex + 1;
                            x.api_chave = edtChave.Text.Trim();
                            x.api_id_cliente = edtIdCliente.Text.Trim();
                            x.api_segredo = edtSegredo.Text.Trim();
                            x.titulo_aceite = cbxAceito.Text.Substring(0, 1);
                            x.boleto_negativar = tgNegativar.Toggled1;
                            x.boleto_dias_negativar = Aux.StringToInt(edtDiasNegativar.Text.Trim());
                            x.num_seq_arq_rem = Aux.StringToInt(edtNumSeqArqRem.Text.Trim());
                        }
                        GridBancoConta.Items.Refresh();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("BancoCadConta FazUpdate()", ex.ToString());
                            MessageBox.Show("BancoCadConta FazUpdate()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the PIX fields required by the two toggles, then updates the banco_pix row of the
        /// selected account and copies part of the saved values into ListDadosPix; it returns false
        /// after showing a message when a check or the update fails.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> FazUpdatePIX()
        {
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;
            if (drv == null)
            {
                MessageBox.Show("Você precisa selecionar uma conta para poder editar!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            //validação
            if (tgUsarNoPDV.Toggled1 == true)
            {
                // Key type, key, beneficiary and city are required only when the PDV toggle is on.
                if (cbxTipo.SelectedIndex == -1)
                {
                    MessageBox.Show("O Campo Tipo é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    // Switches TabCobracas to its second tab and opens the type list so the
                    // missing field is visible.
                    TabCobracas.SelectedIndex = 1;
                    cbxTipo.IsDropDownOpen = true;
                    return false;
                }
                // These checks compare the raw text with "" without trimming, so text made only of
                // spaces passes.
                if (edtChavePix.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Chave PIX é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtChavePix.Focus();
                    edtChavePix.SelectAll();
                    return false;
                }
                if (edtBeneficiario.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Nome do beneficiário é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtBeneficiario.Focus();
                    edtBeneficiario.SelectAll();
                    return false;
                }
                if (edtCidade.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Cidade do beneficiário é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtCidade.Focus();
                    edtCidade.SelectAll();
                    return false;
                }
            }

            // Payment monitoring requires the client id and secret.
            if (tgMonitoraPg.Toggled1 == true)
            {
                if (edtClientId.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Cliente Id/Cliente Key é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtClientId.Focus();
                    edtClientId.SelectAll();
                    return false;
                }
                if (edtClientSecret.Text.Equals(""))
                {
                    MessageBox.Show("O Campo Cliente Secret é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtClientSecret.Focus();
                    edtClientSecret.SelectAll();
                    return false;
                }
            }


            var UPDATE = "update banco_pix set tipo_chave = @tipo_chave, chave = @chave, benficiario = @benficiario, cidade = @cidade, flg_usar_pdv = @flg_usar_pdv, " +
                "client_id = @client_id, client_secret = @client_secret, flg_consulta_pix = @flg_consulta_pix where id_banco_contas = @id_banco_contas;";

            using (NpgsqlConnection Conex1 = new NpgsqlConnection(SharedVariables.apps.StrConn))
            {
                Conex1.Open();
                using (NpgsqlCommand pgCom = new NpgsqlCommand(UPDATE, Conex1))
                {
                    pgCom.Parameters.Clear();
                    pgCom.Parameters.AddWithValue("id_banco_contas", drv.id);
                    // The visible combo text is stored as the key type; the same text selects the
                    // input mask in the key handlers.
                    if (cbxTipo.SelectedIndex == -1) pgCom.Parameters.AddWithValue("tipo_chave", DBNull.Value); else pgCom.Parameters.AddWithValue("tipo_chave", cbxTipo.Text);
                    if (edtChavePix.Text.Equals("")) pgCom.Parameters.AddWithValue("chave", DBNull.Value); else pgCom.Parameters.AddWithValue("chave", edtChavePix.Text.Trim());
                    // Beneficiary and city pass through SubstituiCaracterEspecial before trimming;
                    // an empty field becomes NULL.
                    if (edtBeneficiario.Text.Equals("")) pgCom.Parameters.AddWithValue("benficiario", DBNull.Value); else pgCom.Parameters.AddWithValue("benficiario", Aux.SubstituiCaracterEspecial(edtBeneficiario.Text, "").Trim());
                    if (edtCidade.Text.Equals("")) pgCom.Parameters.AddWithValue("cidade", DBNull.Value); else pgCom.Parameters.AddWithValue("cidade", Aux.SubstituiCaracterEspecial(edtCidade.Text, "").Trim());
                    // Client id and secret are encrypted before storage, as in the account
                    // columns.
                    if (edtClientId.Text.Equals("")) pgCom.Parameters.AddWithValue("client_id", DBNull.Value); else pgCom.Parameters.AddWithValue("client_id", crypto.Encrypt(edtClientId.Text));
                    if (edtClientSecret.Text.Equals("")) pgCom.Parameters.AddWithValue("client_secret", DBNull.Value); else pgCom.Parameters.AddWithValue("client_secret", crypto.Encrypt(edtClientSecret.Text));
                    pgCom.Parameters.AddWithValue("flg_usar_pdv", tgUsarNoPDV.Toggled1);
                    pgCom.Parameters.AddWithValue("flg_consulta_pix", tgMonitoraPg.Toggled1);

                    try
                    {
                        pgCom.ExecuteNonQuery();

                        // Only key type, key, beneficiary, city and the PDV flag are copied into
                        // memory; client id, secret and the monitoring flag stay as last loaded.
                        foreach (ClassDadosPIX x in sPix.ListDadosPix.Where(x => x.id_banco_contas == drv.id))
                        {
                            x.tipo_chave = cbxTipo.Text.Trim();
                            x.chave = edtChavePix.Text.Trim();
                            x.benficiario = edtBeneficiario.Text.Trim();
                            x.cidade = edtCidade.Text.Trim();
                            x.flg_usar_pdv = tgUsarNoPDV.Toggled1;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if (!Aux.MessagemErrosPostgres(ex.ToString()))
                        {
                            email.EnviaErro("BancoCadConta FazUpdatePIX()", ex.ToString());
                            MessageBox.Show("BancoCadConta FazUpdatePIX()\r\n\r\n" + ex.ToString(), "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the account fields in a fixed order and stops at the first failure with a message
        /// and focus on the field. It also fills CodBanco, id_carteira and cod_carteira and writes
        /// "0" into blank Dias Protesto and Taxa fields, so the save methods depend on it running
        /// first.
        /// </summary>
        public bool Validar()
        {
            //validação
            if (cbxBanco.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Banco é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxBanco.IsDropDownOpen = true;
                cbxBanco.Focus();
                return false;
            }
            else
            {
                // The selected item is wrapped in a list so the foreach casts it to classAuxBanco;
                // a null item is skipped.
                Lista = new List<Object>();
                Lista.Add(cbxBanco.SelectedItem);
                foreach (classAuxBanco c in Lista)
                {
                    if (c != null)
                    {
                        CodBanco = c.codigo_banco;
                        break;
                    }
                }
            }

            if (edtAgencia.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Agência é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtAgencia.Focus();
                return false;
            }

            if (edtAgenciaDig.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Digito Agência é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtAgenciaDig.Focus();
                return false;
            }
            // Client code and its digit are required only while the API toggle is off.
            if (edtCodCliente.Text.Trim().Equals("") && !(tgUsarAPI.Toggled1))
            {
                MessageBox.Show("O Campo Código Cliente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCodCliente.Focus();
                return false;
            }
            if (edtCodClienteDig.Text.Trim().Equals("") && !(tgUsarAPI.Toggled1))
            {
                MessageBox.Show("O Campo Digito Código Cliente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCodClienteDig.Focus();
                return false;
            }

            if (edtCC.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Nº da Conta Corrente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCC.Focus();
                return false;
            }

            if (edtCCDig.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Digito da Conta Corrente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtCCDig.Focus();
                return false;
            }

            // The wallet is optional: no error is raised and the earlier id_carteira and
            // cod_carteira stay as they were when nothing is selected.
            Lista = new List<Object>();
            Lista.Add(cbxCarteira.SelectedItem);
            foreach (classAuxCarteira s in Lista)
            {
                if (s != null)
                {
                    id_carteira = s.id_carteira;
                    cod_carteira = s.cod_carteira;
                    break;
                }
            }

            if (edtJurosMora.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Juros Mora (dia) é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtJurosMora.Focus();
                return false;
            }

            if (edtPerMulta.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo % Multa é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtPerMulta.Focus();
                return false;
            }

            if (edtNossoNumero.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Nosso Número é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtNossoNumero.Focus();
                return false;
            }
            // Protest days are required only with protest turned on; otherwise a blank value is
            // replaced by "0" below so StringToInt receives a number.
            if (tgProtesto.Toggled1 && edtDiasProtesto.Text.Trim().Equals(""))
            {
                MessageBox.Show("O Campo Dias Protesto é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                edtDiasProtesto.Focus();
                return false;
            }

            if (edtDiasProtesto.Text.Trim().Equals(""))
            {
                edtDiasProtesto.Text = "0";
            }

            if (cbxCNAB.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo CNAB é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxCNAB.IsDropDownOpen = true;
                cbxCNAB.Focus();
                return false;
            }

            if (cbxAceito.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Título Aceito é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                cbxAceito.IsDropDownOpen = true;
                cbxAceito.Focus();
                return false;
            }

            // With the API on, the environment, key, client id and secret must all be filled.
            if (tgUsarAPI.Toggled1)
            {
                if (cbxAmbiente.SelectedIndex == -1)
                {
                    MessageBox.Show("O Campo Tipo de Ambiente preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    cbxAmbiente.IsDropDownOpen = true;
                    cbxAmbiente.Focus();
                    return false;
                }
                if (edtChave.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O Campo Chave é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtChave.Focus();
                    return false;
                }

                if (edtIdCliente.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O Campo ID Cliente é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtIdCliente.Focus();
                    return false;
                }

                if (edtSegredo.Text.Trim().Equals(""))
                {
                    MessageBox.Show("O Campo Segredo é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                    edtSegredo.Focus();
                    return false;
                }
            }

            // Dias Negativar and the remittance sequence are not checked here and reach
            // StringToInt as typed.
            if (edtTaxa.Text.Trim().Equals("")) edtTaxa.Text = "0";

            return true;
        }

        /// <summary>
        /// The same button cancels or deletes depending on imgCancelar.Tag: "CA" leaves edit mode,
        /// "EA" deletes the selected account after confirmation, and any other tag does nothing
        /// further.
        /// </summary>
        private async void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;

            // Outside insert mode a missing selection just locks the form and returns, so the
            // delete path below always has a row.
            if (!InsertOuEdit.Equals("I"))
            {
                if (drv == null)
                {
                    Habilitado(false);
                    return;
                }
            }

            if (imgCancelar.Tag.Equals("CA"))
            {
                Habilitado(false);
            }
            else if (imgCancelar.Tag.Equals("EA"))
            {
                MessageBoxResult result = MessageBox.Show("Deseja apagar este cadastro?", "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
                switch (result)
                {
                    case MessageBoxResult.Yes:

                        // The PIX row of the account is deleted first; only the result of deleting
                        // the banco_contas row decides whether the list is updated.
                        await up.ExcSql(SharedVariables.apps.StrConn, "delete from banco_pix where id_banco_contas ='" + drv.id.ToString() + "';");

                        var Resul = await up.ExcSql(SharedVariables.apps.StrConn, "delete from banco_contas where id ='" + drv.id.ToString() + "';");
                        // When the delete fails, the list and form stay unchanged.
                        if (Resul)
                        {
                            sBancoConta.ListContaBanco.Remove(drv);
                            GridBancoConta.Items.Refresh();

                            // With the last account gone, Habilitado(false) sets the Cancel tag to
                            // "ED".
                            if (sBancoConta.ListContaBanco.Count == 0)
                            {
                                Habilitado(false);
                            }
                            LimpaCampos();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Refreshing is ignored while inserting or editing so the form data is not replaced.
        /// </summary>
        private void btnAtualizar_Click(object sender, RoutedEventArgs e)
        {
            if (!InsertOuEdit.Equals("")) return;
            Atualizar();
        }

        /// <summary>
        /// Reloads the accounts into the grid, then reloads both combos. The current bank and
        /// wallet are read before the combos get new ItemsSource lists, and the matching items are
        /// selected again afterwards.
        /// </summary>
        public async void Atualizar()
        {
            await sBancoConta.ListaContaBanco(SharedVariables.apps.StrConn, "");
            GridBancoConta.ItemsSource = sBancoConta.ListContaBanco;

            Lista = new List<Object>();
            Lista.Add(cbxBanco.SelectedItem);
            foreach (classAuxBanco c in Lista)
            {
                if (c != null)
                {
                    CodBanco = c.codigo_banco;
                    break;
                }
            }

            Lista = new List<Object>();
            Lista.Add(cbxCarteira.SelectedItem);
            foreach (classAuxCarteira c in Lista)
            {
                if (c != null)
                {
                    id_carteira = c.id_carteira;
                    cod_carteira = c.cod_carteira;
                    break;
                }
            }


            // Replacing ItemsSource can drop the current selection, which is why CodBanco and
            // id_carteira were captured above.
            cbxBanco.ItemsSource = await s_Metodo.ListaAuxBanco(SharedVariables.apps.StrConn, "");

            // The wallets loaded here are those of CodBanco; with no bank selected that is the
            // code left by an earlier selection, or "" at startup.
            cbxCarteira.ItemsSource = await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, CodBanco, true);

            foreach (classAuxBanco c in s_Metodo.ListAuxBanco)
            {
                if (c.codigo_banco.Equals(CodBanco))
                {
                    // Setting the bank also fires cbxBanco_SelectionChanged, which reloads the
                    // wallet list for that bank again.
                    cbxBanco.SelectedItem = c;
                    break;
                }
            }

            foreach (classAuxCarteira c in s_Metodo.ListCarteira)
            {
                if (c.id_carteira == id_carteira)
                {
                    cbxCarteira.SelectedItem = c;
                    break;
                }
            }
        }

        /// <summary>
        /// Reloads the wallets of the chosen bank and selects one: while a row is selected and not
        /// inserting, the wallet whose id matches the row; otherwise the first wallet whose
        /// codigo_banco equals the bank's code. A null selection does nothing.
        /// </summary>
        private async void cbxBanco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;

            Lista = new List<Object>();
            Lista.Add(cbxBanco.SelectedItem);
            foreach (classAuxBanco c in Lista)
            {
                if (c != null)
                {
                    // The combo is emptied before the query and filled with s_Metodo.ListCarteira
                    // once the query completes.
                    cbxCarteira.ItemsSource = null;
                    await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, c.codigo_banco, true);
                    cbxCarteira.ItemsSource = s_Metodo.ListCarteira;
                    foreach (classAuxCarteira x in s_Metodo.ListCarteira)
                    {
                        if (drv != null && !InsertOuEdit.Equals("I"))
                        {
                            if (x.id_carteira == drv.id_carteira)
                            {
                                cbxCarteira.SelectedItem = x;
                                break;
                            }
                        }
                        else
                        {
                            // In insert mode or with no row selected, the first wallet of this
                            // bank is preselected.
                            if (x.codigo_banco.Equals(c.codigo_banco))
                            {
                                cbxCarteira.SelectedItem = x;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected row and its PIX data into the form; it does nothing without a
        /// selection or while inserting or editing, so it never overwrites unsaved input.
        /// </summary>
        public async void Restaurar()
        {
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;
            if (drv == null) return;

            if (!InsertOuEdit.Equals("")) return;
            // In browse mode with a row selected, Edit is enabled and the Cancel button acts as
            // Delete.
            imgEditar.Tag = "A";
            imgCancelar.Tag = "EA";

            // The operation/posto field is shown only for bank code "748" and hidden for all
            // others.
            if (drv.cod_banco.Equals("748")) GridOpContaPosto.Visibility = Visibility.Visible; else GridOpContaPosto.Visibility = Visibility.Collapsed;

            foreach (classAuxBanco c in s_Metodo.ListAuxBanco)
            {
                if (c.codigo_banco.Equals(drv.cod_banco))
                {
                    cbxBanco.SelectedItem = c;
                    break;
                }
            }
            // ListCarteira may still hold the previous bank's wallets, because the reload started
            // by selecting the bank is still awaiting; when it completes,
            // cbxBanco_SelectionChanged selects the row's wallet again.
            foreach (classAuxCarteira c in s_Metodo.ListCarteira)
            {
                if (c.id_carteira == drv.id_carteira)
                {
                    cbxCarteira.SelectedItem = c;
                    break;
                }
            }

            // Reverse of the CNAB mapping used when saving; any other value leaves the combo
            // empty.
            if (drv.cnab == 240) cbxCNAB.SelectedIndex = 0;
            else if (drv.cnab == 400) cbxCNAB.SelectedIndex = 1;
            else cbxCNAB.SelectedIndex = -1;

            // "S" or "A" select the first option and every other value the second.
            if (drv.titulo_aceite.Equals("S") || drv.titulo_aceite.Equals("A")) cbxAceito.SelectedIndex = 0;
            else cbxAceito.SelectedIndex = 1;

            edtAgencia.Text = drv.agencia_cod;
            edtAgenciaDig.Text = drv.agencia_digito;
            // The form receives the account number as held in the list object, not the encrypted
            // database value.
            edtCC.Text = drv.conta_num;
            edtCCDig.Text = drv.conta_digito;
            edtOperacaoContaPosto.Text = drv.OperacaoContaPosto;
            edtJurosMora.Text = drv.boleto_perc_juros_dia.ToString();
            edtPerMulta.Text = drv.boleto_perc_multa.ToString();
            edtNossoNumero.Text = drv.nosso_numero.ToString();
            edtDiasProtesto.Text = drv.boleto_dias_protesto.ToString();
            edtDiasNegativar.Text = drv.boleto_dias_negativar.ToString();
            edtTaxa.Text = drv.taxa_add.ToString();
            edtCodCliente.Text = drv.cod_cliente;
            edtCodClienteDig.Text = drv.cod_cliente_dig;
            edtNumSeqArqRem.Text = drv.num_seq_arq_rem.ToString();

            tgUsarAPI.trocaStatus(drv.usar_api);
            tgProtesto.trocaStatus(drv.boleto_protestar);
            tgNegativar.trocaStatus(drv.boleto_negativar);
            // The Sim/Não labels are set here because their click handlers only run on a user
            // click.
            if (drv.boleto_protestar) tgTextOpcao.Text = "Sim"; else tgTextOpcao.Text = "Não";
            if (drv.boleto_negativar) tgTextOpcaoNegativat.Text = "Sim"; else tgTextOpcaoNegativat.Text = "Não";

            // The stored one-based environment becomes a zero-based index; a stored 0 gives -1, no
            // selection.
            cbxAmbiente.SelectedIndex = drv.tipo_ambiente - 1;
            edtChave.Text = drv.api_chave;
            edtIdCliente.Text = drv.api_id_cliente;
            edtSegredo.Text = drv.api_segredo;

            await sPix.BuscaDadosPixIdContas(SharedVariables.apps.StrConn, drv.id);

            // An account without a banco_pix row gets one the first time it is viewed, so browsing
            // alone can write to the database.
            if (sPix.ListDadosPix == null || sPix.ListDadosPix.Count == 0)
            {
                await up.ExcSql(SharedVariables.apps.StrConn, "insert into banco_pix (id_banco_contas, flg_usar_pdv) VALUES ('" + drv.id.ToString() + "', FALSE);");

                await sPix.BuscaDadosPixIdContas(SharedVariables.apps.StrConn, drv.id);
            }


            // Every PIX row found is copied into the same fields, so with more than one row the
            // last one wins.
            foreach (ClassDadosPIX x in sPix.ListDadosPix)
            {
                cbxTipo.Text = x.tipo_chave;
                edtChavePix.Text = x.chave;
                edtBeneficiario.Text = x.benficiario;
                edtCidade.Text = x.cidade;
                edtClientId.Text = x.client_id;
                edtClientSecret.Text = x.client_secret;

                tgMonitoraPg.trocaStatus(x.flg_consulta_pix);
                tgUsarNoPDV.trocaStatus(x.flg_usar_pdv);
            }
        }

        /// <summary>
        /// True unlocks every editor, disables the grid and sets the toolbar tags for editing;
        /// false locks the editors, re-enables the grid and returns to browse mode by clearing
        /// InsertOuEdit.
        /// </summary>
        private void Habilitado(bool SimNao)
        {
            Util.TrocaCor(cbxBanco, SimNao);
            Util.TrocaCor(edtAgencia, SimNao);
            Util.TrocaCor(edtAgenciaDig, SimNao);
            Util.TrocaCor(edtCC, SimNao);
            Util.TrocaCor(edtCCDig, SimNao);
            Util.TrocaCor(edtOperacaoContaPosto, SimNao);
            Util.TrocaCor(cbxCarteira, SimNao);
            Util.TrocaCor(edtJurosMora, SimNao);
            Util.TrocaCor(edtPerMulta, SimNao);
            Util.TrocaCor(edtNossoNumero, SimNao);
            Util.TrocaCor(edtTaxa, SimNao);
            Util.TrocaCor(edtDiasProtesto, SimNao);
            Util.TrocaCor(edtDiasNegativar, SimNao);
            Util.TrocaCor(cbxCNAB, SimNao);
            Util.TrocaCor(cbxAceito, SimNao);
            Util.TrocaCor(edtCodCliente, SimNao);
            Util.TrocaCor(edtCodClienteDig, SimNao);
            Util.TrocaCor(edtNumSeqArqRem, SimNao);
            Util.TrocaCor(cbxAmbiente, SimNao);
            Util.TrocaCor(edtChave, SimNao);
            Util.TrocaCor(edtIdCliente, SimNao);
            Util.TrocaCor(edtSegredo, SimNao);
            Util.TrocaCor(cbxTipo, SimNao);
            Util.TrocaCor(edtChavePix, SimNao);
            Util.TrocaCor(edtBeneficiario, SimNao);
            Util.TrocaCor(edtCidade, SimNao);
            // The client id and secret fields change colour and read-only state only when id_user
            // is -1; for other users they keep their current state.
            if (SharedVariables.apps.id_user == -1)
            {
                Util.TrocaCor(edtClientId, SimNao);
                Util.TrocaCor(edtClientSecret, SimNao);
            }

            tgUsarAPI.IsEnabled = SimNao;


            cbxAmbiente.IsEnabled = SimNao;
            edtChave.IsReadOnly = !(SimNao);
            edtIdCliente.IsReadOnly = !(SimNao);
            edtSegredo.IsReadOnly = !(SimNao);

            cbxBanco.IsReadOnly = !(SimNao);
            edtAgencia.IsReadOnly = !(SimNao);
            edtAgenciaDig.IsReadOnly = !(SimNao);
            edtCodCliente.IsReadOnly = !(SimNao);
            edtCodClienteDig.IsReadOnly = !(SimNao);
            edtCC.IsReadOnly = !(SimNao);
            edtCCDig.IsReadOnly = !(SimNao);
            edtOperacaoContaPosto.IsReadOnly = !(SimNao);
            cbxCarteira.IsReadOnly = !(SimNao);
            edtJurosMora.IsReadOnly = !(SimNao);
            edtPerMulta.IsReadOnly = !(SimNao);
            edtNossoNumero.IsReadOnly = !(SimNao);
            edtTaxa.IsReadOnly = !(SimNao);
            edtDiasProtesto.IsReadOnly = !(SimNao);
            edtDiasNegativar.IsReadOnly = !(SimNao);
            edtNumSeqArqRem.IsReadOnly = !(SimNao);
            cbxCNAB.IsEnabled = SimNao;
            cbxAceito.IsEnabled = SimNao;

            tgProtesto.IsEnabled = SimNao;
            tgNegativar.IsEnabled = SimNao;
            GridBancoConta.IsEnabled = !(SimNao);
            cbxTipo.IsEnabled = SimNao;
            edtChavePix.IsReadOnly = !(SimNao);
            edtBeneficiario.IsReadOnly = !(SimNao);
            edtCidade.IsReadOnly = !(SimNao);
            if (SharedVariables.apps.id_user == -1)
            {
                edtClientId.IsReadOnly = !(SimNao);
                edtClientSecret.IsReadOnly = !(SimNao);
            }
            tgUsarNoPDV.IsEnabled = SimNao;
            tgMonitoraPg.IsEnabled = SimNao;

            // Resetting the mode lets Restaurar and the refresh button work again.
            if (!SimNao) InsertOuEdit = "";
            if (InsertOuEdit.Equals("I"))
            {
                LimpaCampos();
                // LimpaCampos disables the five toggles, so in insert mode they are enabled again
                // right after it.
                tgUsarNoPDV.IsEnabled = tgMonitoraPg.IsEnabled = tgUsarAPI.IsEnabled = tgProtesto.IsEnabled = tgNegativar.IsEnabled = SimNao;
            }

            // Editing: Add, Edit and Refresh off, OK on, Cancel cancels. Browsing: the opposite,
            // with Cancel acting as Delete.
            if (SimNao)
            {
                imgAdd.Tag = "D";
                imgEditar.Tag = "D";
                imgOk.Tag = "A";
                imgCancelar.Tag = "CA";
                imgAtualizar.Tag = "D";
            }
            else
            {
                imgAdd.Tag = "A";
                imgEditar.Tag = "A";
                imgOk.Tag = "D";
                imgCancelar.Tag = "EA";
                imgAtualizar.Tag = "A";
            }
            // With no accounts and no pending insert or edit, the Cancel tag becomes "ED", so the
            // button does nothing.
            if (sBancoConta.ListContaBanco.Count == 0 && InsertOuEdit.Equals("")) imgCancelar.Tag = "ED";
        }

        /// <summary>
        /// Empties every editor and resets the combos to no selection; the toggles are switched off
        /// and disabled, except tgMonitoraPg, which is only disabled and keeps its state.
        /// </summary>
        public void LimpaCampos()
        {
            // Clearing the bank fires cbxBanco_SelectionChanged, which ignores a null selection.
            cbxBanco.SelectedIndex = -1;
            edtAgencia.Text = "";
            edtAgenciaDig.Text = "";
            edtCC.Text = "";
            edtCCDig.Text = "";
            edtOperacaoContaPosto.Text = "";
            cbxCarteira.SelectedIndex = -1;
            edtJurosMora.Text = "";
            edtPerMulta.Text = "";
            edtNossoNumero.Text = "";
            edtTaxa.Text = "";
            edtDiasProtesto.Text = "";
            edtDiasNegativar.Text = "";
            edtNumSeqArqRem.Text = "";
            cbxCNAB.SelectedIndex = -1;
            cbxAceito.SelectedIndex = -1;

            tgUsarAPI.trocaStatus(false);
            tgProtesto.trocaStatus(false);
            tgNegativar.trocaStatus(false);

            tgUsarNoPDV.trocaStatus(false);
            cbxAmbiente.SelectedIndex = -1;
            edtChave.Text = "";
            edtIdCliente.Text = "";
            edtSegredo.Text = "";
            cbxTipo.SelectedIndex = -1;
            edtChavePix.Text = "";
            edtBeneficiario.Text = "";
            edtCidade.Text = "";
            edtClientId.Text = "";
            edtClientSecret.Text = "";
            tgUsarNoPDV.IsEnabled = false;
            tgMonitoraPg.IsEnabled = false;
            tgUsarAPI.IsEnabled = false;
            tgProtesto.IsEnabled = false;
            tgNegativar.IsEnabled = false;
        }

        /// <summary>
        /// Only the account list is reloaded after a successful registration; the bank combo keeps
        /// its items until Atualizar runs.
        /// </summary>
        private async void btnAddBanco_Click(object sender, RoutedEventArgs e)
        {
            var windows = new BancoCadastro() { Owner = this.Owner };

            if (windows.ShowDialog() == true)
            {
                await sBancoConta.ListaContaBanco(SharedVariables.apps.StrConn, "");
                GridBancoConta.ItemsSource = sBancoConta.ListContaBanco;
            }
        }

        private void GridBancoConta_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            mouse.PreviewMouseWheel(GridBancoConta, e);
        }

        /// <summary>
        /// Keeps the Sim/Não label in step with the protest toggle after each click.
        /// </summary>
        private void tgProtesto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (tgProtesto.Toggled1) tgTextOpcao.Text = "Sim"; else tgTextOpcao.Text = "Não";
        }

        private void tgNegativar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (tgNegativar.Toggled1) tgTextOpcaoNegativat.Text = "Sim"; else tgTextOpcaoNegativat.Text = "Não";
        }

        /// <summary>
        /// Every selection change, including those set by code after an insert, goes through
        /// Restaurar and its mode check.
        /// </summary>
        private void GridBancoConta_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Restaurar();
        }

        /// <summary>
        /// Needs a selected bank; after the wallet dialog returns true, the wallets of that bank
        /// are reloaded into the combo.
        /// </summary>
        private async void btnAddCarteira_Click(object sender, RoutedEventArgs e)
        {
            var drv  = cbxBanco.SelectedItem as classAuxBanco;
            if (drv == null) return;

            var windows = new BancoCarteira() { Owner = this.Owner};

            if (windows.ShowDialog() == true)
            {
                await s_Metodo.ListaCarteiraBanco(SharedVariables.apps.StrConn, drv.codigo_banco, true);
                cbxCarteira.ItemsSource = s_Metodo.ListCarteira;
            }
        }

        /// <summary>
        /// Shows a sample format for the chosen key type by comparing the ComboBoxItem content; any
        /// exception is swallowed.
        /// </summary>
        private void cbxTipo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var dtb = cbxTipo.SelectedItem as ComboBoxItem;
                if (dtb != null)
                {
                    if (dtb.Content.Equals("Telefone"))
                        txtAjuda.Text = "(11) 99999-9999";
                    if (dtb.Content.Equals("Email"))
                        txtAjuda.Text = "exemplo@exemplo.com.br";
                    if (dtb.Content.Equals("CPF"))
                        txtAjuda.Text = "999.999.999-99";
                    if (dtb.Content.Equals("CNPJ"))
                        txtAjuda.Text = "99.999.999/9999-99";
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Inserts separators as the key is typed, based on the current length. CPF: "123" becomes
        /// "123.", "123.456" becomes "123.456.", "123.456.789" gets "-", ending at 14 characters.
        /// CNPJ adds "." at 2 and 6, "/" at 10 and "-" at 15, ending at 18. Telefone: "1" becomes
        /// "(1", "(11" becomes "(11) ", and at 10 characters "-" is added, giving "(11)
        /// 99999-9999".
        /// </summary>
        private void edtChavePIX_KeyUp(object sender, KeyEventArgs e)
        {
            string tipoChave = cbxTipo.Text.Trim();

            // Email keys get no mask, and Backspace returns early so a separator just deleted is
            // not added back.
            if (tipoChave.Equals("Email")) return;
            if (e.Key == Key.Back) { return; }
            // Enter and Tab move focus to the next control, but the masking below still runs for
            // the same key.
            if (e.Key == Key.Enter)
            {
                if (sender is UIElement element)
                {
                    _ = element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

            if (e.Key == Key.Tab)
            {
                if (sender is UIElement uiElement)
                {
                    _ = uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }


            if (tipoChave.Equals("CNPJ"))
            {
                if (edtChavePix.Text.Length == 2)
                {
                    edtChavePix.Text = edtChavePix.Text + ".";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 6)
                {
                    edtChavePix.Text = edtChavePix.Text + ".";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 10)
                {
                    edtChavePix.Text = edtChavePix.Text + "/";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 15)
                {
                    edtChavePix.Text = edtChavePix.Text + "-";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
            }
            else if (tipoChave.Equals("CPF"))
            {
                if (edtChavePix.Text.Length == 3)
                {
                    edtChavePix.Text = edtChavePix.Text + ".";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 7)
                {
                    edtChavePix.Text = edtChavePix.Text + ".";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 11)
                {
                    edtChavePix.Text = edtChavePix.Text + "-";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
            }
            else if (tipoChave.Equals("Telefone"))
            {
                if (edtChavePix.Text.Length == 1)
                {
                    edtChavePix.Text = "(" + edtChavePix.Text;
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 3)
                {
                    edtChavePix.Text = edtChavePix.Text + ") ";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
                else if (edtChavePix.Text.Length == 10)
                {
                    edtChavePix.Text = edtChavePix.Text + "-";
                    edtChavePix.Select(edtChavePix.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// Blocks typing until a key type is chosen; for CPF and CNPJ it accepts only digit keys
        /// and stops at the full formatted length, 14 and 18. Separators come from the KeyUp
        /// handler, not from the user.
        /// </summary>
        private void edtChavePIX_KeyDown(object sender, KeyEventArgs e)
        {
            if (cbxTipo.SelectedIndex == -1)
            {
                MessageBox.Show("O Campo Tipo é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Information);
                TabCobracas.SelectedIndex = 1;
                cbxTipo.IsDropDownOpen = true;
                e.Handled = true;
            }
            else
            {
                string tipoChave = cbxTipo.Text.Trim();
                if (!tipoChave.Equals("CPF") && !tipoChave.Equals("CNPJ")) return;

                if (tipoChave.Equals("CPF") && edtChavePix.Text.Length == 14)
                {
                    e.Handled = true;
                }
                else if (tipoChave.Equals("CNPJ") && edtChavePix.Text.Length == 18)
                {
                    e.Handled = true;
                }
                else if ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9))
                {
                    // Both number-row and keypad digits pass; every other key is blocked for CPF
                    // and CNPJ, Backspace included, and at full length every key is blocked.
                    e.Handled = false;
                }
                else if ((e.Key >= Key.D0) && (e.Key <= Key.D9))
                {
                    e.Handled = false;
                }
                else e.Handled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The caller receives the result of the last save; a failed or absent save gives
            // false.
            DialogResult = Resutado;
        }

        /// <summary>
        /// In edit mode, reformats a CPF or CNPJ key from its digits: 11 digits use the CPF pattern
        /// and any other non-blank value the CNPJ pattern. "01234567890" parses to 1234567890 and
        /// is padded back to "012.345.678-90"; "12345678000199" becomes "12.345.678/0001-99". Text
        /// that is not a number makes Convert throw, which shows the invalid-value message.
        /// </summary>
        private void edtChavePIX_LostFocus(object sender, RoutedEventArgs e)
        {
            string tipoChave = cbxTipo.Text.Trim();
            if (!tipoChave.Equals("CPF") && !tipoChave.Equals("CNPJ")) return;

            if (imgOk.Tag.Equals("D")) return;

            try
            {
                if (Aux.SemFormatacao(edtChavePix.Text).Length == 11)
                {
                    edtChavePix.Text = Convert.ToUInt64(Aux.SemFormatacao(edtChavePix.Text)).ToString(@"000\.000\.000\-00");
                }
                else
                {
                    if (!edtChavePix.Text.Trim().Equals(""))
                    {
                        edtChavePix.Text = Convert.ToUInt64(Aux.SemFormatacao(edtChavePix.Text)).ToString(@"00\.000\.000\/0000\-00");
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("O CPF e/ou CNPJ informado não é válido!", "PRIRORA Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private async void tgUsarNoPDV_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            classBancoContaBoleto drv = GridBancoConta.SelectedItem as classBancoContaBoleto;
            if (drv == null) return;

        }
    }
}
