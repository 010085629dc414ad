/*
 * Prints a cash-in or cash-out receipt from an embedded RDLC report. ImprimeReciboSangriaAporte
 * gathers company and operator data and fills the report parameters. Exportar then renders the
 * report into EMF pages, kept as MemoryStreams in _streams through CreateStreamCallback. Imprimir
 * sends them to the named printer, and Pd_PrintPage draws one stream per page. Since _streams and
 * _streamAtual are shared between rendering and printing, Exportar must finish before Imprimir
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using EvreVik.ViewModel;
using EvreVik.Selects;
using System.Collections.ObjectModel;
using Microsoft.Reporting.WinForms;
using System.Data;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Printing;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Drawing;
using ViewModel;
using ViewModel.Email;

namespace EvreVik.PDV_Telas
{
    public class ClassReciboAporteSangria
    {
        private App app = System.Windows.Application.Current as App;

        private SelectSenha sUser = new SelectSenha();
        private Selects.SelectsClifor sClifor = new Selects.SelectsClifor();
        private classAuxiliarTelas Aux = new classAuxiliarTelas();
        private Selects.SelectCongGeraisLogo s_Gerais = new Selects.SelectCongGeraisLogo();

        private EvreVik.Selects.SelectPDV_Config_Imp80 sConfigImp80 = new EvreVik.Selects.SelectPDV_Config_Imp80();
        /// <summary>
        /// Holds the report built by the most recent ImprimeReciboSangriaAporte call.
        /// </summary>
        public LocalReport Cupom;
        private string deviceInfo = "";
        /// <summary>
        /// Holds one MemoryStream per rendered page, in render order. The streams stay open after
        /// printing and are disposed at the start of the next export.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        /// <summary>
        /// Index of the next page for Pd_PrintPage. Imprimir resets it to 0 before each print.
        /// </summary>
        private int _streamAtual;

        /// <summary>
        /// Callers await it, so Render has finished before the pages are printed.
        /// </summary>
        public async Task Exportar(LocalReport relatorio, int id_impressora)
        {
            // Clearing first stops pages from an earlier receipt being printed with this one.
            LimparStreams();
            Warning[] warnings;
            // For image output, the renderer asks CreateStreamCallback for a stream for each page.
            // Render warnings are discarded.
            relatorio.Render("image", await CriarDeviceInfo(relatorio, id_impressora), CreateStreamCallback, out warnings);
        }

        private void LimparStreams()
        {
            foreach (Stream stream in _streams)
            {
                stream.Dispose();
            }
            _streams.Clear();
        }

        /// <summary>
        /// The stream is kept in _streams and left open, so Pd_PrintPage can read it later.
        /// </summary>
        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            var stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Builds the DeviceInfo XML for an 8cm-wide EMF page, with margins from the 80mm printer
        /// config. If there are several rows the last one wins, and with no row the result is
        /// empty.
        /// </summary>
        private async Task<string> CriarDeviceInfo(LocalReport relatorio, int id_impressora)
        {
            ReportPageSettings pageSettings = relatorio.GetDefaultPageSettings();
            int tamanho = pageSettings.PaperSize.Height;

            await sConfigImp80.BuscaConfigImp80(SharedVariables.apps.StrConn, id_impressora);

            string PageValor = "";
            foreach (EvreVik.PDV_Telas.ClassesAux.ClassConfigImpressao80mm c in sConfigImp80.ListConfigImp80)
                PageValor = @"<DeviceInfo>" +
                            "<OutputFormat>EMF</OutputFormat>" +
                            "<PageWidth>8cm</PageWidth>" +
                            "<PageHeight>0cm</PageHeight>" +
                            "<MarginTop>" + c.margin_top.ToString() + "cm</MarginTop>" +
                            "<MarginLeft>" + c.margin_left.ToString() + "cm</MarginLeft>" +
                            "<MarginRight>" + c.margin_right.ToString() + "cm</MarginRight>" +
                            "<MarginBottom>" + c.margin_bottom.ToString() + "cm </MarginBottom>" +
                            "</DeviceInfo>";

            // Commas become dots so that decimal margins formatted in a comma culture are valid,
            // for example 0,5 becomes 0.5cm.
            return string.Format(CultureInfo.InvariantCulture, PageValor.Replace(",", "."));
        }

        /// <summary>
        /// Page size and margins come from the report defaults. Any exception is caught and shown
        /// in a message.
        /// </summary>
        public void Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (PrintDocument pd = new PrintDocument())
                {
                    pd.PrinterSettings.PrinterName = NomeImpressora;

                    PageSettings ps = new PageSettings();
                    var defaultPageSettings = relatorio.GetDefaultPageSettings();
                    ps.PaperSize = defaultPageSettings.PaperSize;
                    ps.Margins = defaultPageSettings.Margins;
                    pd.DefaultPageSettings = ps;

                    pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage);
                    // Resetting the index lets the same rendered pages be printed again on a later
                    // call.
                    _streamAtual = 0;
                    pd.Print();
                }
            }
            catch (Exception ex)
            {
                // The only caller is async void, so the failure is shown here instead of thrown.
                System.Windows.MessageBox.Show("Não foi possível imprimir o recibo.\r\n\r\n" + ex.Message, "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Pd_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
        {
            Stream pageToPrint = _streams[_streamAtual];
            // Rendering leaves each stream positioned at its end, so it is rewound before the
            // Metafile reads it.
            pageToPrint.Seek(0, SeekOrigin.Begin);
            using (Metafile pageMetaFile = new Metafile(pageToPrint))
            {
                // Each EMF page is scaled to fill the printer's page bounds.
                e.Graphics.DrawImage(pageMetaFile, e.PageBounds);
            }
            _streamAtual++;
            // Pages are printed in render order until every stream has been used.
            e.HasMorePages = _streamAtual < _streams.Count;
        }

        public async void ImprimeReciboSangriaAporte(String Titulo, decimal Valor, string Obs, String NomeImpressora, string TipoPapel, int id_impressora)
        {
            string RazaoSocial = "", Funcionario = "", InscricaoEstadual = "", Endereco = "";
            // Company data comes from the "M" query. If it returns several rows, the fields of the
            // last row are used.
            ObservableCollection<classListClifor> MeusDados = await sClifor.ListaClifor(SharedVariables.apps.StrConn, "M", "ID", "-1");
            ObservableCollection<classUsuarioSenha> ListFuncionario = await sUser.ListaTodosUsuario(SharedVariables.apps.StrConn);
            // The operator name is taken from sUser.ListTodosUsuario, filled by the call above,
            // using the user whose id matches id_user_pdv. It stays empty if there is no match.
            foreach (classUsuarioSenha c in sUser.ListTodosUsuario.Where(x => x.id == SharedVariables.apps.id_user_pdv))
            {
                Funcionario = c.nome;
            }

            foreach (classListClifor c in MeusDados)
            {
                RazaoSocial = c.razaosocial;
                InscricaoEstadual = "CNPJ " + c.cnpj_cpf + ((string.IsNullOrEmpty(c.inscricao_ci))?"":" - INSCRIÇÃO ESTADUAL - " + c.inscricao_ci);
                Endereco = c.logradouro + ", " + c.numero + ", " + c.bairro + " - " + c.cidade;
            }

            Cupom = new LocalReport();
            Cupom.ReportEmbeddedResource = "EvreVik.Relatorios.rlAporteSangria.rdlc";
            // The parameter names must match those declared in the embedded rlAporteSangria.rdlc.
            Cupom.SetParameters(new ReportParameter("RasaoSocial", RazaoSocial));
            Cupom.SetParameters(new ReportParameter("InscricaoEstadual", InscricaoEstadual));
            Cupom.SetParameters(new ReportParameter("Endereco", Endereco));
            Cupom.SetParameters(new ReportParameter("Titulo", Titulo));
            // The amount is passed as text, formatted with the current thread culture.
            Cupom.SetParameters(new ReportParameter("Valor", Valor.ToString()));
            Cupom.SetParameters(new ReportParameter("Obs", Obs));
            Cupom.SetParameters(new ReportParameter("Funcionario", Funcionario));
            // Awaiting the export first makes sure _streams holds this receipt's pages before
            // Imprimir starts.
            await Exportar(Cupom, id_impressora);
            Imprimir(Cupom, NomeImpressora);
        }
    }
}
