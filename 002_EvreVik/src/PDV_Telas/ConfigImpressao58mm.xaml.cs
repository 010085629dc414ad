/*
 * Edits the 58 mm receipt layout stored for one printer and previews it. The constructor keeps the
 * printer id and starts an async load: the configuration rows are fetched, then CabCupom fills the
 * header preview and Restaurar copies the stored row into the controls and fields. CabCupom is
 * async void and not awaited, so Restaurar can run while the header is still loading. The fields
 * keep the loaded values: Salvar uses them when a control is empty, and Cancel_Click writes them
 * back.
 */
using EvreVik.PDV_Telas;
using EvreVik.Selects;
using EvreVik.ViewModel;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ViewModel;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para configimpressao58mm.xaml
    /// </summary>
    public partial class ConfigImpressao58mm : Window
    {
        SelectFone sFone = new SelectFone();
        App app = Application.Current as App;
        ClassUpdate SQL = new ClassUpdate();
        SelectNfeCab sNfeCab = new SelectNfeCab();
        SelectsClifor sClifor = new SelectsClifor();
        classAuxiliarTelas Aux = new classAuxiliarTelas();
        ClassImprimeCupom58mm Imp = new ClassImprimeCupom58mm();
        SelectImpressorasPDV sImpressora = new SelectImpressorasPDV();
        SelectPDV_Config_Imp58 sConfigImp58 = new SelectPDV_Config_Imp58();

        /// <summary>
        /// idConfig stays 0 when no configuration row is loaded, so both updates then target id 0.
        /// </summary>
        int id_impressora;
        int idConfig = 0;
        /// <summary>
        /// These start as defaults and are overwritten by Restaurar. Salvar uses them as fallbacks,
        /// and Cancel_Click writes them back.
        /// </summary>
        decimal font_cab_tab_prod = 14;
        string cab_tab_prod = "Cód.     Descrição     Qtd.      VlrUnit.   VlrTot";
        decimal font_resumo_valores = 13;
        decimal font_forma_pag = 13;
        decimal font_chave_nfe = 10;
        decimal fonte_tributos = 13;
        int espacamento_troco = 61;
        public ConfigImpressao58mm(int id_impressora)
        {
            InitializeComponent();
            this.id_impressora = id_impressora;
            Inicializa();
        }

        private async void Inicializa()
        {
            await sConfigImp58.BuscaConfigImp58(SharedVariables.apps.StrConn, id_impressora);
            CabCupom();
            Restaurar();
        }
        private void Restaurar()
        {
            // When there is no row, the controls keep their XAML values and the fields keep their
            // defaults. When there are several rows, the last one wins.
            foreach (ClassConfigImpressao58 c in sConfigImp58.ListConfigImp58)
            {
                idConfig = c.id;
                FontCabTabProd.Value = c.font_cab_tab_prod;
                TxtCabTabProd.Text = c.cab_tab_prod;
                FontResuVlr.Value = c.font_resumo_valores;
                FonteFormPag.Value = c.font_forma_pag;
                FonteChave.Value = c.font_chave_nfe;
                FonteTributos.Value = c.fonte_tributos;
                EspacameTroco.Value = c.espacamento_troco;

                font_cab_tab_prod = c.font_cab_tab_prod;
                cab_tab_prod = c.cab_tab_prod;
                font_resumo_valores = c.font_resumo_valores;
                font_forma_pag = c.font_forma_pag;
                font_chave_nfe = c.font_chave_nfe;
                fonte_tributos = c.fonte_tributos;
                espacamento_troco = c.espacamento_troco;

                cbxTipoFonte.SelectedIndex = c.tipo_fonte;
                edtAlturaLinha.Value = c.altura_linha;
            }
        }
        private async void CabCupom()
        {
            // The arguments "M", "SEM_BUSCA", "" and -1, -1 are passed as they are. Whatever rows
            // come back are looped over below.
            await sClifor.ListaClifor(SharedVariables.apps.StrConn, "M", "SEM_BUSCA", "");
            await sFone.ListaFone(SharedVariables.apps.StrConn, -1, -1);
            foreach (classListClifor c in sClifor.ListClifor)
            {
                string Fone = "";
                // Fone is overwritten on each pass, so only the last phone in the list is shown.
                // More than 10 digits gets the mobile mask, for example 11987654321 becomes (11)
                // 98765-4321. Shorter non-empty numbers get the 4-4 mask.
                foreach (classFone f in sFone.ListFone)
                {
                    Fone = Aux.SemFormatacao((f.ddd + f.numerofone));
                    if (Fone.Length > 10)
                        Fone = long.Parse(Fone).ToString(@"(00) 00000-0000");
                    else if (Fone.Length > 0)
                        Fone = long.Parse(Fone).ToString(@"(00) 0000-0000");
                }
                // Each company row overwrites these boxes, so the last one remains.
                txtRazao.Text = c.razaosocial;
                txtCNPJ.Text = c.cnpj_cpf + " - " + c.inscricao_ci;
                txtEndereco.Text = c.logradouro + ", " + c.numero + ", " + c.bairro + " - ";
                txtCidade.Text = c.cidade + " " + Fone;
            }
        }
        /// <summary>
        /// The dialog closes with true only when the update succeeds. On failure the window stays
        /// open.
        /// </summary>
        private async void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if(await Salvar())
                DialogResult = true;
            else
            { }
        }
        /// <summary>
        /// Each font comes from its control, or from the loaded field when the control is empty.
        /// Single quotes in the header text are doubled so the SQL literal stays intact. The result
        /// is whatever ExcSql reports.
        /// </summary>
        private async Task<bool> Salvar()
        {
            // A null spacing value would make ToString produce an empty literal, so it is forced
            // to 0 first.
            if (EspacameTroco.Value == null)
                EspacameTroco.Value = 0;
            string Update = "update pdv_config_impressao58mm set font_cab_tab_prod ='" + Aux.ConverterDecimalString(FontCabTabProd.Value ?? font_cab_tab_prod) +
                "', cab_tab_prod ='" + TxtCabTabProd.Text.Trim().Replace("'", "''") +
                "', font_resumo_valores ='" + Aux.ConverterDecimalString(FontResuVlr.Value ?? font_resumo_valores) +
                "', font_forma_pag ='" + Aux.ConverterDecimalString(FonteFormPag.Value ?? font_forma_pag) +
                "', font_chave_nfe ='" + Aux.ConverterDecimalString(FonteChave.Value ?? font_chave_nfe) +
                "', fonte_tributos ='" + Aux.ConverterDecimalString(FonteTributos.Value ?? fonte_tributos) +
                "', espacamento_troco ='" + EspacameTroco.Value.ToString() +
                        "', tipo_fonte ='" + cbxTipoFonte.SelectedIndex.ToString() +
                        "', altura_linha ='" + edtAlturaLinha.Value.ToString() +
                "'  where id ='" + idConfig.ToString() + "';";
            if (await SQL.ExcSql(SharedVariables.apps.StrConn, Update))return true;
            return false;
        }

        /// <summary>
        /// Restores the loaded fonts and header text so test changes are undone. Spacing, font type
        /// and line height are taken from the current controls. The dialog closes only when the
        /// update succeeds.
        /// </summary>
        private async void Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (EspacameTroco.Value == null)
                EspacameTroco.Value = 0;
            string Update = "update pdv_config_impressao58mm set font_cab_tab_prod ='" + Aux.ConverterDecimalString(font_cab_tab_prod) +
                "', cab_tab_prod ='" + (cab_tab_prod ?? "").Replace("'", "''") +
                "', font_resumo_valores ='" + Aux.ConverterDecimalString(font_resumo_valores) +
                "', font_forma_pag ='" + Aux.ConverterDecimalString(font_forma_pag) +
                "', font_chave_nfe ='" + Aux.ConverterDecimalString(font_chave_nfe) +
                "', fonte_tributos ='" + Aux.ConverterDecimalString(fonte_tributos) +
                "', espacamento_troco ='" + EspacameTroco.Value.ToString() +
                        "', tipo_fonte ='" + cbxTipoFonte.SelectedIndex.ToString() +
                        "', altura_linha ='" + edtAlturaLinha.Value.ToString() +
                "'  where id ='" + idConfig.ToString() + "';";
            if (await SQL.ExcSql(SharedVariables.apps.StrConn, Update))
                DialogResult = false;
        }

        private void EspacameTroco_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // ValueChanged can fire during InitializeComponent before the control field is
            // assigned, which is why the null check is needed.
            if (EspacameTroco != null)
            {
                if (EspacameTroco.Value == null)
                    EspacameTroco.Value = 0;
                // The preview width is the spinner value plus 10 columns.
                txtTroco.Text = AjustaEspacamento("TROCO", "R$ 7,21", EspacameTroco.Value.Value + 10);
            }
        }
        /// <summary>
        /// This pads with spaces until the line reaches colunas plus a correction. For "TROCO" (5)
        /// and "R$ 7,21" (7) the length is 12, and 16 - 12 = 4, which is reduced to 2. With spacing
        /// 61, colunas is 71 and the target is 73, so 61 spaces are inserted. When the two texts
        /// reach 16 characters or more, the correction is zero or negative and shortens the target.
        /// </summary>
        private string AjustaEspacamento(string Texto1, string Texto2, int colunas = 42)
        {
            string strRetorno = "";
            string strEspaco = "";
            int tamColuna = 16;
            int tamString = (Texto1 + Texto2).Length;
            int diferenca = tamColuna - tamString;

            if (diferenca > 0)
                diferenca -= 2;
            int a = 0;
            while ((Texto1 + strEspaco + Texto2).Length < (colunas + diferenca))
            {
                strEspaco = strEspaco + " ";
                a += 1;
            }
            strRetorno = Texto1 + strEspaco + Texto2;

            return strRetorno;
        }


        private async void btnTest_Click(object sender, RoutedEventArgs e)
        {
            // Salvar's task is not awaited, so the update runs alongside the queries below.
            Salvar();
            int id_nfce = await sNfeCab.SelectMaxID(SharedVariables.apps.StrConn);
            await sImpressora.BuscaImpressorasById(SharedVariables.apps.StrConn, id_impressora);
            // Only entries for this printer located at "CX" print the latest note, in mode "C".
            foreach (ClassImpressorasPDV c in sImpressora.ListImpressoras.Where(x => x.local_impressora.Equals("CX")))
            {
                Imp.ImprimeCupom58mm("C", id_nfce.ToString(), id_impressora, c.nome_impressora);
            }
        }
    }
}
