/*
 * Shows a cash-register movement report for one register session in an on-screen report viewer.
 * The constructor takes the caller's movement list and the session's date, register name, operator
 * and counted amount. MovimentacaoCaixa_Load then loads the logo and totals the cash-type
 * movements. It compares that total with the counted amount to produce surplus or shortage
 * figures, and passes everything to the embedded layout as parameters and data sources before
 * refreshing the viewer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Reporting.WinForms;
using Npgsql;
using EvreVik.ViewModel;
using System.Collections.ObjectModel;
using EvreVik.Selects;
using ViewModel;

namespace EvreVik.Relatorios
{
    public partial class rlMainMovimentacaoCaixa : Window
    {
        string DataMovimento;
        string NomeDoCaixa;
        string Operador;

        private ObservableCollection<ClassMovimentacaoCaixa> ListMovimentos { get; set; }

        App app = App.Current as App;

        SelectCongGeraisLogo s_Gerais = new SelectCongGeraisLogo();

        decimal ValorInformado = 0;
        public rlMainMovimentacaoCaixa(ObservableCollection<ClassMovimentacaoCaixa> _ListMovimentos, ClassAberturaFechamentoCaixa _AberturaFechamentoCaixa)
        {
            InitializeComponent();
            ListMovimentos = new ObservableCollection<ClassMovimentacaoCaixa>();
            // The collection created on the line above is replaced, so the report uses the
            // caller's own collection.
            ListMovimentos = _ListMovimentos;

            // A session that is still open has no closing date, so the opening date is shown
            // instead.
            this.DataMovimento = (string.IsNullOrEmpty(_AberturaFechamentoCaixa.data_fechamento) ? _AberturaFechamentoCaixa.data_abertura : _AberturaFechamentoCaixa.data_fechamento);
            this.NomeDoCaixa = _AberturaFechamentoCaixa.nome_caixa;
            this.Operador = _AberturaFechamentoCaixa.nome_user;
            this.ValorInformado = _AberturaFechamentoCaixa.vlr_informado;
        }

        private async void MovimentacaoCaixa_Load(object sender, EventArgs e)
        {
            ObservableCollection<classConfigGeral_Logo> Logo = await s_Gerais.ListaGerais(SharedVariables.apps.StrConn);

            string ValorSobra = "0,00";
            string ValorFalta = "0,00";

            ReportDataSource dsLogo = new ReportDataSource("dsLogo", Logo);
            ReportDataSource dsMovimentos = new ReportDataSource("dsMovimentos", this.ListMovimentos);

            decimal ValorCalculado = 0;
            // Only these five exact descriptions count toward the expected cash; other movements
            // appear in the report but are not summed. For example, "Abertura do Caixa" 100 and
            // "Dinheiro" 250 give 350.
            foreach (ClassMovimentacaoCaixa item in this.ListMovimentos)
            {
                if (item.descricao.Equals("Abertura do Caixa"))
                    ValorCalculado += item.valor;
                if (item.descricao.Equals("Dinheiro"))
                    ValorCalculado += item.valor;
                if (item.descricao.Equals("Cheque"))
                    ValorCalculado += item.valor;
                if (item.descricao.Equals("Sangria Dinheiro"))
                    ValorCalculado += item.valor;
                if (item.descricao.Equals("Sangria Cheque"))
                    ValorCalculado += item.valor;
            }

            // If the counted amount is 400 against 350, ValorSobra becomes "50". If it is 300,
            // ValorFalta becomes "-50", because the difference keeps its sign. When the two are
            // equal, both stay "0,00". Amounts are formatted in the current culture.
            if (ValorInformado > ValorCalculado)
                ValorSobra = (ValorInformado - ValorCalculado).ToString();

            if (ValorInformado < ValorCalculado)
                ValorFalta = (ValorInformado - ValorCalculado).ToString();


            ImageModel img = new ImageModel();
            // When several configuration rows exist, the last one's logo determines the padding.
            foreach (classConfigGeral_Logo aa in Logo)
            {
                img.Blob = aa.logo;
            }

            this.MovimentacaoCaixa.LocalReport.ReportEmbeddedResource = "EvreVik.Relatorios.rlMovimentoCaixa.rdlc";
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("PaddingLeft", img.PaddingLeft));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("ValorInformado", this.ValorInformado.ToString()));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("ValorCalculado", ValorCalculado.ToString()));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("ValorSobra", ValorSobra));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("ValorFalta", ValorFalta));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("DataMovimento", DataMovimento));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("NomeDoCaixa", NomeDoCaixa));
            this.MovimentacaoCaixa.LocalReport.SetParameters(new ReportParameter("Operador", Operador));

            System.Drawing.Printing.PageSettings newPageSettings = new System.Drawing.Printing.PageSettings();
            // PaperSize takes hundredths of an inch, so 827×1169 is the A4 page in portrait,
            // printed with zero margins.
            newPageSettings.PaperSize = new System.Drawing.Printing.PaperSize("A4", 827, 1169) { RawKind = (int)System.Drawing.Printing.PaperKind.A4 };
            newPageSettings.Margins = new System.Drawing.Printing.Margins(0, 0, 0, 0);

            this.MovimentacaoCaixa.SetPageSettings(newPageSettings);

            this.MovimentacaoCaixa.LocalReport.DataSources.Add(dsLogo);
            this.MovimentacaoCaixa.LocalReport.DataSources.Add(dsMovimentos);

            this.MovimentacaoCaixa.SetDisplayMode(DisplayMode.PrintLayout);
            this.MovimentacaoCaixa.ZoomMode = ZoomMode.Percent;
            this.MovimentacaoCaixa.ZoomPercent = 100;
            // Called last, after the layout, parameters, page settings and data sources are all
            // set.
            this.MovimentacaoCaixa.RefreshReport();
        }
    }
}
