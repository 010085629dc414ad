/*
 * Prints a Pix QR code and its amount on a 58 mm receipt printer by sending ESC/POS commands.
 * ImprimeCupom58mm loads the saved 58 mm settings for id_impressora and uses them to override the
 * default font sizes. It then prints a centred QR code, the amount rendered as a bitmap by
 * DrawText, a separator, blank lines and a paper cut. Only the cut and the final send are guarded,
 * and a failure there shows an information box.
 */
using ESC_POS_USB_NET.Enums;
using ESC_POS_USB_NET.Printer;
using EvreVik.Selects;
using System;
using System.Drawing;
using System.Text;
using System.Windows;


namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ClassQRCodePix58mm
    {
        private App app = Application.Current as App;
        private SelectPDV_Config_Imp58 sConfigImp58 = new SelectPDV_Config_Imp58();

        public async void ImprimeCupom58mm(string URL, decimal Valor, int id_impressora,string NomeImpressora)
        {
            // Registers the code-page provider so that the "IBM437" encoding the Printer is
            // created with can be resolved.
            EncodingProvider ppp = CodePagesEncodingProvider.Instance;
            Encoding.RegisterProvider(ppp);

            await sConfigImp58.BuscaConfigImp58(SharedVariables.apps.StrConn, id_impressora);

            var printer = new Printer(NomeImpressora, "IBM437");

            printer.InitializePrint();
            printer.SetLineHeight(24);
            printer.CondensedMode(PrinterModeState.Off);

            printer.AlignCenter();

            decimal font_cab_tab_prod = 14;
            decimal font_resumo_valores = 13;
            decimal font_forma_pag = 13;
            decimal font_chave_nfe = 10;
            decimal fonte_tributos = 13;
            int espacamento_troco = 61;

            // Each configuration row overwrites the defaults, so the last row wins; with no rows
            // the hard-coded values above stay.
            foreach (global::ViewModel.ClassConfigImpressao58 c in sConfigImp58.ListConfigImp58)
            {
                font_cab_tab_prod = c.font_cab_tab_prod;
                font_resumo_valores = c.font_resumo_valores;
                font_forma_pag = c.font_forma_pag;
                font_chave_nfe = c.font_chave_nfe;
                fonte_tributos = c.fonte_tributos;
                espacamento_troco = c.espacamento_troco;
            }

            printer.AlignCenter();

            printer.CondensedMode(PrinterModeState.Off);
            printer.NewLines(2);

            printer.QrCode(URL, QrCodeSize.Size2);
            printer.NewLines(2);

            string Tributos = "";
            // The amount line uses font_resumo_valores as its point size.
            System.Drawing.Font font = new System.Drawing.Font("SimSum", (float)font_resumo_valores);

            Tributos = "Valor do Pix, "+string.Format("{0:C2}", Valor);
            printer.AlignCenter();
            // The text is printed as an image, so its look depends on the font rather than on the
            // printer's character set.
            printer.Image((Bitmap)DrawText(Tributos, font, System.Drawing.Color.Black), true);
            printer.Separator('-');

            printer.CondensedMode(PrinterModeState.Off);

            printer.NewLines(3);

            printer.CondensedMode(PrinterModeState.On);

            try
            {
                // An exception from the cut or the send shows the message instead of propagating
                // to the caller.
                printer.FullPaperCut();
                printer.PrintDocument();
            }
            catch (Exception)
            {
                MessageBox.Show("Não é possível imprimir na impressora que foi selecionada!", "PRIRORA - Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }


        /// <summary>
        /// Desenhar texto 
        /// </summary>
        private Image DrawText(String text, System.Drawing.Font font, System.Drawing.Color textColor)
        {
            //first, create a dummy bitmap just to get a graphics object
            Image img = new Bitmap(1, 1);
            Graphics drawing = Graphics.FromImage(img);

            //measure the string to see how big the image needs to be
            SizeF textSize = drawing.MeasureString(text, font);

            //free up the dummy image and old graphics object
            img.Dispose();
            drawing.Dispose();

            //create a new image of the right size
            img = new Bitmap((int)textSize.Width, (int)textSize.Height);

            drawing = Graphics.FromImage(img);

            //paint the background
            drawing.Clear(System.Drawing.Color.White);

            //create a brush for the text
            Brush textBrush = new SolidBrush(textColor);

            drawing.DrawString(text, font, textBrush, 0, 0);

            drawing.Save();

            textBrush.Dispose();
            drawing.Dispose();

            // The caller owns the returned image and is responsible for disposing it.
            return img;
        }


    }
}
