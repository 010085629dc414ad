/*
 * Shows a two-button choice whose icons, prompt and captions depend on the mode given to
 * TipoDialog. Each button writes a one-letter code to SharedVariables.apps.PedidoClienteTipo and
 * closes. Window_Closing turns the outcome into the DialogResult. TipoDialog must run before
 * ShowDialog, because both buttons branch on the mode it stores.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ViewModel;

namespace EvreVik.Custom_Dialog
{
    public partial class PedidoDialogTipoCad : Window
    {
        private App app = Application.Current as App;
        string TipoTela = "";
        string Btn = "";
        /// <summary>
        /// Set only by the two buttons; any other way of closing leaves it false.
        /// </summary>
        bool Resultado = false;
        public PedidoDialogTipoCad()
        {
            this.InitializeComponent();
        }

        public void TipoDialog(string Tipo)
        {
            TipoTela = Tipo;
            // An unknown mode leaves the designer defaults, and the buttons then write no code but
            // still close with true.
            switch (TipoTela)
            {
                case "PedidoClienteTipo":
                    this.imgBtnA.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/Generate-tables_32.png", UriKind.RelativeOrAbsolute));
                    this.imgBtnB.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/palet-04-32X32.png", UriKind.RelativeOrAbsolute));
                    this.txtEntrada.Text = "Escolha qual tipo de cadastro deseja fazer";
                    this.txt_A.Text = "Orçamento";
                    this.txt_B.Text = "Venda / Pedido Produção";
                    break;
                case "ConfimaPedido":
                    this.imgBtnA.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/vendas_32x32.png", UriKind.RelativeOrAbsolute));
                    this.imgBtnB.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/deletar_32X32.png", UriKind.RelativeOrAbsolute));
                    this.txtEntrada.Text = "Orçamento aprovado pelo Cliente?";
                    this.txt_A.Text = "Sim";
                    this.txt_B.Text = "Não";
                    break;
                case "Serviço":
                    this.imgBtnA.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/Generate-tables_32.png", UriKind.RelativeOrAbsolute));
                    this.imgBtnB.Source = new BitmapImage(new Uri("/Icons;component/Imagens_32x32/trabalho_32x32.png", UriKind.RelativeOrAbsolute));
                    this.txtEntrada.Text = "Escolha qual tipo de cadastro deseja fazer?";
                    this.txt_A.Text = "Orçamento";
                    this.txt_B.Text = "Serviço";
                    break;
            }

        }

        /// <summary>
        /// Codes for button A by mode: PedidoClienteTipo gives "O", ConfimaPedido gives "S" and
        /// Serviço gives "O".
        /// </summary>
        private void btn_A(object sender, RoutedEventArgs e)
        {
            switch (TipoTela)
            {
                case "PedidoClienteTipo":
                    SharedVariables.apps.PedidoClienteTipo = "O";
                    break;
                case "ConfimaPedido":
                    SharedVariables.apps.PedidoClienteTipo = "S";
                    break;
                case "Serviço":
                    SharedVariables.apps.PedidoClienteTipo = "O";
                    break;
            }
            Resultado = true;
            Close();
        }

        private void btn_B_Click(object sender, RoutedEventArgs e)
        {
            // Codes for button B: "V", "N" and "S". The "S" code for Serviço is the same one
            // button A gives for ConfimaPedido, so callers must also know which mode they opened.
            switch (TipoTela)
            {
                case "PedidoClienteTipo":
                    SharedVariables.apps.PedidoClienteTipo = "V";
                    break;
                case "ConfimaPedido":
                    SharedVariables.apps.PedidoClienteTipo = "N";
                    break;
                case "Serviço":
                    SharedVariables.apps.PedidoClienteTipo = "S";
                    break;
            }
            Resultado = true;
            Close();
        }

        /// <summary>
        /// Closing fires on every close, including the title-bar close. Clearing the code there
        /// means a dismissed dialog never leaves a stale choice from an earlier use.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!Resultado)
            {
                SharedVariables.apps.PedidoClienteTipo = "";
            }
            this.DialogResult = Resultado;
        }
    }
}
