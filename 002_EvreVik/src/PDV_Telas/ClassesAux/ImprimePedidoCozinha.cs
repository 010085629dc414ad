/*
 * Prints a restaurant order ticket in the kitchen for one note. ImprimeNaCosinha loads the
 * printers of a till and shows a message when none has location "CZ". Otherwise it starts
 * CupomPedido once per kitchen printer, each on a new instance. CupomPedido loads the note's
 * header and products and appends each product's extras to its additional info. It fills an
 * embedded ticket report, renders it to EMF pages through Exportar and prints them through
 * Imprimir; only a successful print flags the products as sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using Microsoft.Reporting.WinForms;
using ViewModel;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System.Threading.Tasks;

namespace EvreVik.PDV_Telas.ClassesAux
{
    public class ImprimePedidoCozinha
    {
        /// <summary>
        /// Runs the SQL that flags the products once a ticket has printed.
        /// </summary>
        ClassUpdate Update = new ClassUpdate();

        private SelectNfeCab s_NfeCab = new SelectNfeCab();
        private SelectNFeProduto s_NFeProduto = new SelectNFeProduto();
        private SelectProdExtraNFCe sProdExtra = new SelectProdExtraNFCe();

        ClassImprimeCupom58mm Bobina58 = new ClassImprimeCupom58mm();
        SelectImpressorasPDV sImpressora = new SelectImpressorasPDV();

        App app = Application.Current as App;
        /// <summary>
        /// Report from the last CupomPedido call on this instance, replaced on each call.
        /// </summary>
        public LocalReport NFePedido;

        public async Task<bool> ImprimeNaCosinha(int id_nfe, int idDoCaixa = 0)
        {
            await sImpressora.BuscaImpressoras(SharedVariables.apps.StrConn, idDoCaixa);

            // Printers are matched on location code "CZ" exactly; the count only decides whether
            // the message is shown.
            int QtdImpre = sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CZ")).Count();
            if (QtdImpre == 0)
            {
                MessageBox.Show("Você não configurou nenhuma impressora para poder imprimir na cozinha! Configure e tente novamente!",
                    "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            foreach (ClassImpressorasPDV x in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CZ")))
            {
                // A new instance per printer gives each job its own report and stream list;
                // CupomPedido is async void, so the loop does not wait for any job and does not
                // see its failures.
                new ImprimePedidoCozinha().CupomPedido(id_nfe.ToString(), x.nome_impressora, x.tipo_papel);
            }            

            // True only means the jobs were started, not that any ticket printed.
            return true;
        }

        #region Métodos Relatorios

        /// <summary>
        /// One in-memory EMF stream per rendered page, written during Exportar and read in order by
        /// Pd_PrintPage.
        /// </summary>
        private List<Stream> _streams = new List<Stream>();
        private int _streamAtual;

        /// <summary>
        /// Render exceptions are not caught here and reach CupomPedido.
        /// </summary>
        public void Exportar(LocalReport relatorio)
        {
            LimparStreams();
            Warning[] warnings;
            relatorio.Render(
                "image",
                CriarDeviceInfo(relatorio),
                CreateStreamCallback,
                out warnings);
        }

        private void LimparStreams()
        {
            foreach (Stream s in _streams)
            {
                s.Dispose();
            }

            _streams.Clear();
        }

        public Stream CreateStreamCallback(string name, string extension, Encoding encoding, string mimeType, bool willSeek)
        {
            Stream stream = new MemoryStream();
            _streams.Add(stream);
            return stream;
        }

        /// <summary>
        /// Device info for EMF output 8 cm wide, with 1 cm top and bottom margins and a 0.03 cm
        /// right margin; the text has no placeholders, so Format returns it as it is.
        /// </summary>
        private string CriarDeviceInfo(LocalReport relatorio)
        {
            var ps = relatorio.GetDefaultPageSettings();

            var altura = ps.PaperSize.Height;

            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
            @"<DeviceInfo><OutputFormat>EMF</OutputFormat><PageWidth>8cm</PageWidth><PageHeight>0cm</PageHeight><MarginTop>1cm</MarginTop><MarginLeft>0cm</MarginLeft><MarginRight>0.03cm</MarginRight><MarginBottom>1cm</MarginBottom></DeviceInfo>");
        }

        /// <summary>
        /// Returns true once Print returns, and false when any exception is thrown while setting up
        /// or printing.
        /// </summary>
        public bool Imprimir(LocalReport relatorio, string NomeImpressora)
        {
            try
            {
                using (var printDocument = new PrintDocument())
                {
                    printDocument.PrinterSettings.PrinterName = NomeImpressora;
                    var ps = new PageSettings();
                    var relatorioPs = relatorio.GetDefaultPageSettings();
                    ps.PaperSize = relatorioPs.PaperSize;
                    ps.Margins = relatorioPs.Margins;
                    printDocument.DefaultPageSettings = ps;

                    printDocument.PrintPage += Pd_PrintPage;
                    _streamAtual = 0;
                    printDocument.Print();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Rewinds and draws the next page stretched to the page bounds, then asks for another page
        /// while streams remain.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            Stream stream = _streams[_streamAtual];
            stream.Seek(0, SeekOrigin.Begin);
            using (var metafile = new Metafile(stream))
            {
                e.Graphics.DrawImage(metafile, e.PageBounds);
            }
            _streamAtual++;

            e.HasMorePages = _streamAtual < _streams.Count;
        }
        #endregion

        public async void CupomPedido(string ID_NFCe, string NomeImpressora, string TipoPapel)
        {
            if (TipoPapel.Equals("58"))
            {
                
            }

            // With no header row the ticket prints order number 0 with empty client and phone;
            // with several rows, the last one wins.
            string ClienteMesa = "";
            string Fone = "";
            uint PedidoNum = 0;
            //Buscando Nf emitida
            ObservableCollection<classNFeCabecalho> NfeCab = await s_NfeCab.ListaNFeCab(SharedVariables.apps.StrConn, "ID", ID_NFCe);
            foreach (classNFeCabecalho x in NfeCab)
            {
                PedidoNum = x.num_nfe;
                ClienteMesa = x.dest_razao_social;
                Fone = x.dest_fone;
            }

            NFePedido = new LocalReport();
            NFePedido.ReportEmbeddedResource = "EvreVik.Relatorios.rlPedidoRestaurante.rdlc";

            //Buscando produtos da nota
            ObservableCollection<classNFeProduto> NFProduto = await s_NFeProduto.ListaNFeProduto(SharedVariables.apps.StrConn, ID_NFCe, "ID_NFE", 0, "", "");


            foreach (classNFeProduto x in NFProduto)
            {
                // One query runs per product; the selector's list is refilled each time, so it
                // holds only this product's extras.
                await sProdExtra.BuscaExtraProdNFCe(SharedVariables.apps.StrConn, x.id_nfe, x.id_prod);
                foreach (ClassProdutoExtraNFCe p in sProdExtra.ListExtraProdNFCe)
                {
                    // The first extra on a product with no prior info starts without a line break.
                    // Each extra shows the description, " +", the quantity with two decimals and
                    // the unit with no space, so quantity 1 and unit UN give "+1.00UN".
                    if (string.IsNullOrEmpty(x.inf_adprod))
                    {
                        x.inf_adprod += p.descricao + " +" + string.Format("{0:N2}", p.qtd) + p.unid_uso;
                    }
                    else
                    {
                        x.inf_adprod += Environment.NewLine + p.descricao + " +" + string.Format("{0:N2}", p.qtd) + p.unid_uso;
                    }
                }
            }

            //CRIANDO OS DATASOURCES
            ReportDataSource dsNFProduto = new ReportDataSource("nfeProd", NFProduto);

            //Passando parametros
            NFePedido.SetParameters(new ReportParameter("NumPedido", PedidoNum.ToString()));
            NFePedido.SetParameters(new ReportParameter("ClienteMesa", ClienteMesa));
            NFePedido.SetParameters(new ReportParameter("Fone", Fone));

            //Passando os dados
            NFePedido.DataSources.Add(dsNFProduto);

            //Encaminhar para impressora
            Exportar(NFePedido);
            long idPedidoNfe;
            // Every product of the note is flagged as sent, and only when it printed and the id
            // is numeric.
            if (Imprimir(NFePedido, NomeImpressora) && long.TryParse(ID_NFCe, out idPedidoNfe))
            {
                string sql = "update nfe_produtos set enviado_cozinha=true where id_nfe ='" + idPedidoNfe + "';";
                await Update.ExcSql(SharedVariables.apps.StrConn, sql);
            }
        }      
    }
}
