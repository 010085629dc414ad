/*
 * Lets the user choose which registration types a clifor record carries (client, supplier,
 * carrier, or only its current type) and writes that choice back to the clifor table. The caller
 * creates the window and calls DefiniValorInicial before showing it; that call seeds each option's
 * image Tag and label text. Each option's state lives only in its image Tag: "M" marks it chosen
 * and "E" marks it not chosen. The click handlers toggle those tags, and RegraDefinirApenas keeps
 * the "only" label in step with TipoCadastro. btnOK_Click turns the tags into booleans, runs one
 * UPDATE, and sets DialogResult only after the update succeeds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using System.Diagnostics.CodeAnalysis;

namespace EvreVik.Custom_Dialog
{
    /// <summary>
    /// LÛgica interna para DefinirTipoCadastro.xam
    /// </summary>
    public partial class DefinirTipoCadastro : Window
    {

        ClassUpdate up = new ClassUpdate();
        App app = App.Current as App;

        /// <summary>
        /// These flags are filled from the image tags in btnOK_Click just before the update. The
        /// values passed to DefiniValorInicial are not stored here.
        /// </summary>
        bool cadCliente = false;
        bool cadFronecedor = false;
        bool cadTransp = false;
        bool cadApenas = false;
        /// <summary>
        /// The record's current type code. Only "C", "F" and "T" pick a label in RegraDefinirApenas
        /// or a flag set in btnOK_Click.
        /// </summary>
        string TipoCadastro = "";
        /// <summary>
        /// The clifor id used in the WHERE clause of the update.
        /// </summary>
        int id_clifor = 0;


        public DefinirTipoCadastro()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Seeds the tags that the click handlers and btnOK_Click later read. The "only" option
        /// always starts unchosen, whatever flags are passed, and imgCadAtual receives the raw type
        /// code.
        /// </summary>
        public void DefiniValorInicial(int _id_clifor, string _TipoCadastro, bool _cadCliente, bool _cadFronecedor, bool _cadTransp)
        {
            id_clifor = _id_clifor;
            TipoCadastro = _TipoCadastro;
            if (_cadCliente == false)
            {
                imgCliente.Tag = "E";
                txtCliente.Text = "Definir Como Cliente";
            }
            else
            {
                imgCliente.Tag = "M";
                txtCliente.Text = "Definido Como Cliente";
            }
            if (_cadFronecedor == false)
            {
                imgFornecedor.Tag = "E";
                txtFornecedor.Text = "Definir Como Fornecedor";
            }
            else
            {
                imgFornecedor.Tag = "M";
                txtFornecedor.Text = "Definido Como Fornecedor";
            }
            if (_cadTransp == false)
            {
                imgTransp.Tag = "E";
                txtTransp.Text = "Definir Como Transportador";
            }
            else
            {
                imgTransp.Tag = "M";
                txtTransp.Text = "Definido Como Transportador";
            }

            imgOKCadApenas.Tag = "E";
            imgCadAtual.Tag = TipoCadastro;

            // Refreshes the "only" label for the current type, because imgOKCadApenas was just
            // reset to "E".
            RegraDefinirApenas();
        }

        /// <summary>
        /// Marking this option also unmarks "only", so the explicit options and "only" are never
        /// chosen together. When unmarking, "only" is already unchosen, so its label needs no
        /// refresh.
        /// </summary>
        private void btnCliente_Click(object sender, RoutedEventArgs e)
        {
            if (imgCliente.Tag.Equals("M"))
            {
                imgCliente.Tag = "E";
                txtCliente.Text = "Definir Como Cliente";
            }
            else
            {
                imgCliente.Tag = "M";
                imgOKCadApenas.Tag = "E";
                txtCliente.Text = "Definido Como Cliente";
                RegraDefinirApenas();
            }
        }

        /// <summary>
        /// Applies the same toggle rule as btnCliente_Click, for the supplier option.
        /// </summary>
        private void btnFornecedor_Click(object sender, RoutedEventArgs e)
        {
            if (imgFornecedor.Tag.Equals("M"))
            {
                imgFornecedor.Tag = "E";
                txtFornecedor.Text = "Definir Como Fornecedor";
            }
            else
            {
                imgFornecedor.Tag = "M";
                imgOKCadApenas.Tag = "E";
                txtFornecedor.Text = "Definido Como Fornecedor";
                RegraDefinirApenas();
            }
        }

        /// <summary>
        /// Applies the same toggle rule as btnCliente_Click, for the carrier option.
        /// </summary>
        private void btnTransp_Click(object sender, RoutedEventArgs e)
        {
            if (imgTransp.Tag.Equals("M"))
            {
                imgTransp.Tag = "E";
                txtTransp.Text = "Definir Como Transportador";
            }
            else
            {
                imgTransp.Tag = "M";
                imgOKCadApenas.Tag = "E";
                txtTransp.Text = "Definido Como Transportador";
                RegraDefinirApenas();
            }
        }

        /// <summary>
        /// Marking "only" clears all three explicit options and their labels, so the record ends up
        /// with just its current type. Unmarking it leaves the three options cleared and only
        /// resets the label.
        /// </summary>
        private void btnApenas_Click(object sender, RoutedEventArgs e)
        {
            if (imgOKCadApenas.Tag.Equals("M"))
            {
                imgOKCadApenas.Tag = "E";
                RegraDefinirApenas();
            }
            else
            {
                imgCliente.Tag = "E";
                imgFornecedor.Tag = "E";
                imgTransp.Tag = "E";

                txtCliente.Text = "Definir Como Cliente";
                txtFornecedor.Text = "Definir Como Fornecedor";
                txtTransp.Text = "Definir Como Transportador";

                imgOKCadApenas.Tag = "M";
                RegraDefinirApenas();
            }

        }

        /// <summary>
        /// Sets the label from the "only" tag and the type code. For example, "F" with the tag at
        /// "M" shows "Definido Apenas Como Fornecedor". Any other code leaves the text as it was.
        /// </summary>
        private void RegraDefinirApenas()
        {
            if (imgOKCadApenas.Tag.Equals("M"))
            {
                switch (TipoCadastro)
                {
                    case "C":
                        txtApenasCliente.Text = "Definido Apenas Como Cliente";
                        break;
                    case "F":
                        txtApenasCliente.Text = "Definido Apenas Como Fornecedor";
                        break;
                    case "T":
                        txtApenasCliente.Text = "Definido Apenas Como Trasportador";
                        break;
                }
            }
            else
            {
                switch (TipoCadastro)
                {
                    case "C":
                        txtApenasCliente.Text = "Definir Apenas Como Cliente";
                        break;
                    case "F":
                        txtApenasCliente.Text = "Definir Apenas Como Fornecedor";
                        break;
                    case "T":
                        txtApenasCliente.Text = "Definir Apenas Como Trasportador";
                        break;
                }
            }
        }

        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Blocks saving when nothing is chosen, since the update would otherwise clear every
            // type.
            if (imgCliente.Tag.Equals("E") && imgFornecedor.Tag.Equals("E") && imgTransp.Tag.Equals("E") && imgOKCadApenas.Tag.Equals("E"))
            {
                MessageBox.Show("Você precisa escolher pelo menos uma das opções! ", "SSL - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string SQL = "";
            // The flags are reset on every click because the handler can run again after a failed
            // save.
            cadCliente = false;
            cadFronecedor = false;
            cadTransp = false;
            cadApenas = false;

            if (imgCliente.Tag.Equals("M"))
            {
                cadCliente = true;
            }
            if (imgFornecedor.Tag.Equals("M"))
            {
                cadFronecedor = true;
            }
            if (imgTransp.Tag.Equals("M"))
            {
                cadTransp = true;
            }
            // "Only" overrides the explicit flags with the single flag for TipoCadastro. For
            // example, "T" gives false, false, true. With any other code the flags stay as read
            // from the tags.
            if (imgOKCadApenas.Tag.Equals("M"))
            {
                switch (TipoCadastro)
                {
                    case "C":
                        cadCliente = true;
                        cadFronecedor = false;
                        cadTransp = false;
                        break;
                    case "F":
                        cadCliente = false;
                        cadFronecedor = true;
                        cadTransp = false;
                        break;
                    case "T":
                        cadCliente = false;
                        cadFronecedor = false;
                        cadTransp = true;
                        break;
                }
            }

            // bool.ToString writes "True" or "False". For example, client and carrier chosen on id
            // 15 gives cad_cliente='True', cad_fornecedor='False', cad_transportador='True' where
            // id_clifor='15'.
            SQL = "update clifor set cad_cliente='" + cadCliente.ToString() + "', cad_fornecedor='" + cadFronecedor.ToString() + "', cad_transportador='" + cadTransp.ToString() + "' where id_clifor ='" + id_clifor.ToString() + "'";

            try
            {
                if (!await up.ExcSql(SharedVariables.apps.StrConn, SQL))
                    return;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Não foi possível salvar o tipo de cadastro: " + ex.Message, "SSL - Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The dialog closes only after the update succeeds. If ExcSql fails or throws,
            // DialogResult is never set and the window stays open.
            this.DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog with false, and nothing is written.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
