/*
 * Prints a payment booklet on a 58 mm printer by rendering a FastReport template to PNG images and
 * sending each image to the printer as one page. ImprimeCarne58mm first empties the shared
 * documents folder, then loads the instalments for id_Dupli and the issuer header for ID_NFCe. It
 * fills the report parameters and exports the prepared pages into that folder. It then prints
 * every image found there, and PrintPage draws whichever file path sits in the filename field.
 * Exceptions during cleanup, export and printing are swallowed.
 */
using ESC_POS_USB_NET.Enums;
using ESC_POS_USB_NET.Printer;
using FastReport;
using FastReport.Export.Image;
using EvreVik.Selects;
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ClassImprimeCarne58mm
    {
        private App app = Application.Current as App;
        private SelectsPDV sCrediario = new SelectsPDV();
        private SelectNfeCab sNfeCab = new SelectNfeCab();
        private SelectAuxDiversos AuxDiv = new SelectAuxDiversos();
        private SelectConfigGerais sConfig = new SelectConfigGerais();

        private string NomeImpressora = "";
        /// <summary>
        /// Shared between ImprimeCarne58mm and PrintPage and holding one path at a time, so it must
        /// be set right before each pd.Print call.
        /// </summary>
        private string filename = "";

        /// <summary>
        /// Being async void, it returns control to the caller at the first await, and the caller
        /// cannot wait for the booklet to finish printing.
        /// </summary>
        public async void ImprimeCarne58mm(string ID_NFCe, int id_Dupli, string NomeImpressora, int id_impressora)
        {
            Report report = new Report();
            string Domian = AppDomain.CurrentDomain.BaseDirectory;
            this.NomeImpressora = NomeImpressora;

            #region "Deleta o arquivo existente no MeusDocumentos"

            try
            {
                // Every file in PathMeusDocumentos is deleted, not only earlier exports, so the
                // later folder scans see only images produced by this run.
                DirectoryInfo di = new DirectoryInfo(SharedVariables.apps.PathMeusDocumentos);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
            }
            catch (Exception) { }

            #endregion

            ObservableCollection<ViewModel.Pagamentos> ListCrediarioReceber = new ObservableCollection<ViewModel.Pagamentos>();
            ListCrediarioReceber = await sCrediario.ListaPagamentosID(SharedVariables.apps.StrConn, id_Dupli);
            ObservableCollection<ViewModel.classNFeCabecalho> NfeCab = new ObservableCollection<ViewModel.classNFeCabecalho>();

            NfeCab = await sNfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);

            report.Load(Domian + "\\Relatorios\\rlCarnePagamento58mm.frx");

            report.RegisterData(ListCrediarioReceber, "c");
            // If several header rows come back, the last one's values win; with no rows these four
            // parameters are never set here.
            foreach (var c in NfeCab)
            {
                report.SetParameterValue("RazaoSocial", c.emi_xnome);
                report.SetParameterValue("CNPJeInsc", "CNPJ " + c.emi_cnpj + " - INSCRIÇÃO ESTADUAL - " + c.emi_ie);
                report.SetParameterValue("Endereco", c.emi_logradouro + ", " + c.emi_num + ", " + c.emi_bairro + " - " + c.emi_cidade + " " + c.emi_fone);
                report.SetParameterValue("Cliente", c.dest_razao_social);
            }

            #region busca mensagem mono-poolgem

            ObservableCollection<classConfigSistema> ListConfig = await sConfig.BuscaConfigSitema(SharedVariables.apps.StrConn);

            string custom_msg_cupom = "";

            // Only the last configuration row's message is kept; with no rows the Mensagem
            // parameter is an empty string.
            foreach (var c in ListConfig)
            {
                custom_msg_cupom = c.custom_msg_cupom;
            }

            report.SetParameterValue("Mensagem", custom_msg_cupom);

            #endregion

            #region bloco prepara e imprime relatorio

            try
            {
                report.Prepare();

                FastReport.Export.Image.ImageExport imgExport = new FastReport.Export.Image.ImageExport();

                // Each prepared page is written as a separate PNG file in the documents folder,
                // which the print loops below then pick up.
                imgExport.HasMultipleFiles = true;

                imgExport.ImageFormat = ImageExportFormat.Png;

                imgExport.Resolution = 400;

                string Caminho = SharedVariables.apps.PathMeusDocumentos + "\\temp.png";

                imgExport.Export(report, Caminho);

                foreach (string file in imgExport.GeneratedFiles)
                {

                }
            }
            catch (Exception)
            {
            }

            try
            {
                PrintDialog printDialog1 = new PrintDialog();
                // Nothing is printed unless the dialog is confirmed; the target printer still
                // comes from NomeImpressora.
                if (printDialog1.ShowDialog() == true)
                {
                    PrintDocument pd = new PrintDocument();
                    pd.PrinterSettings.PrinterName = NomeImpressora;

                    //Definindo o papel
                    pd.PrinterSettings.DefaultPageSettings.PaperSize.RawKind = 9;

                    // PrintPage never sets HasMorePages, so each pd.Print call outputs exactly one
                    // page.
                    pd.PrintPage += new PrintPageEventHandler(PrintPage);

                    DirectoryInfo di = new DirectoryInfo(SharedVariables.apps.PathMeusDocumentos);

                    // Every file except temp.png is printed first, sorted by name in descending
                    // order, with one Print call per file.
                    foreach (FileInfo file in di.GetFiles().OrderByDescending(x => x.Name).Where(x => !x.Name.Equals("temp.png")))
                    {
                        filename = file.FullName;
                        pd.Print();
                    }

                    //Valida se existe imagem do carne para imprimir
                    DirectoryInfo di2 = new DirectoryInfo(SharedVariables.apps.PathMeusDocumentos);
                    // temp.png, when present, is printed last, after all the other pages.
                    foreach (FileInfo file in di2.GetFiles().Where(x => x.Name.Equals("temp.png")))
                    {
                        filename = file.FullName;
                        pd.Print();
                    }


                }
            }
            catch (Exception)
            {
            }

            #endregion
        }

        //Método de imprimir
        private void PrintPage(object o, PrintPageEventArgs e)
        {
            try
            {
                #region "Imprime o Imagem"

                // The using disposes the image after drawing, releasing the file so the next run
                // can delete it.
                using (System.Drawing.Image img = System.Drawing.Image.FromFile(filename))
                {
                    System.Drawing.Point loc = new System.Drawing.Point(0, 0);
                    // Drawn at its native size from the top-left corner, without scaling to the
                    // page bounds.
                    e.Graphics.DrawImage(img, loc);
                }

                #endregion
            }
            catch (Exception)
            {
            }
        }
    }
}
