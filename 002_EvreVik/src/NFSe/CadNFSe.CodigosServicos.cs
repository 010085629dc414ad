/*
 * Holds a municipal service-code record in two shapes and a helper for the NFSe window's work-city
 * combo box. The record is classCodigosServicos, with numeric and boolean types.
 * RootobjectAtividades/RowAtividades is a rows array whose values are all strings.
 * CarregadorCidadeObra queues a city load on the UI dispatcher, fills cbxCidades for the window's
 * Sigla, then selects the city whose cod_ibge equals the work's city code.
 */
using EvreVik;
using EvreVik.Custom_Control;
using EvreVik.ViewModel;
using FastReport;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using Selects;
using System.Media;
using ViewModel;
using System.Windows.Forms;

namespace EvreVik.NFSe
{
    /// <summary>
    /// Typed counterpart of RowAtividades with the same eight fields; the constructor is the only
    /// place all of them are set together.
    /// </summary>
    public class classCodigosServicos
    {
        public int id { get; set; }
        public int cod_atv_municipio { get; set; }
        public int lei { get; set; }
        public string descricao { get; set; }
        public decimal alicota { get; set; }
        public int cod_ibge { get; set; }
        public bool situacao { get; set; }
        public bool preferencial { get; set; }

        public classCodigosServicos(int id, int cod_atv_municipio, int lei, string descricao, decimal alicota, int cod_ibge, bool situacao, bool preferencial)
        {
            this.id = id;
            this.cod_atv_municipio = cod_atv_municipio;
            this.lei = lei;
            this.descricao = descricao;
            this.alicota = alicota;
            this.cod_ibge = cod_ibge;
            this.situacao = situacao;
            this.preferencial = preferencial;
        }
    }

    public class RootobjectAtividades
    {
        public RowAtividades[] rows { get; set; }
    }

    /// <summary>
    /// Every value is a string here, so each one needs converting before it can fill a
    /// classCodigosServicos.
    /// </summary>
    public class RowAtividades
    {
        public string id { get; set; }
        public string cod_atv_municipio { get; set; }
        public string lei { get; set; }
        public string descricao { get; set; }
        public string alicota { get; set; }
        public string cod_ibge { get; set; }
        public string situacao { get; set; }
        public string preferencial { get; set; }
    }

    /// <summary>
    /// Lógica interna para CadNFSe.xaml
    /// </summary>
    public partial class CadNFSe : Window
    {
        /// <summary>
        /// dadosObra and janela must be assigned before Agendar, because CarregarCidades
        /// dereferences both when it runs.
        /// </summary>
        private sealed class CarregadorCidadeObra
        {
            public ClassNFsDadosObra dadosObra;
            public CadNFSe janela;

            /// <summary>
            /// Built on first use and then reused; it reads dadosObra.ccidade_obra at each call,
            /// not when it is created.
            /// </summary>
            Func<classCidades, bool> filtroCidade;

            Action acaoCarregar;
            

            public CarregadorCidadeObra()
            {
            }

            internal void Agendar()
            {
                // BeginInvoke only queues the delegate and returns at once, so the load runs later
                // on the dispatcher thread at Normal priority.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, acaoCarregar ?? (acaoCarregar = 
                    (new Action(CarregarCidades))
                    ));
                
            }

            internal async void CarregarCidades()
            {
                janela.cbxCidades.ItemsSource = await janela.sCidades.BuscaCidades(SharedVariables.apps.StrConn, janela.Sigla);

                // ItemsSource is the awaited return value, but the match is searched in
                // sCidades.ListCidades, e.g. cod_ibge 1234 matches when ccidade_obra converts to
                // 1234.
                foreach (var cd in janela.sCidades.ListCidades.Where(filtroCidade ?? (
                    (filtroCidade = ((classCidades x) => x.cod_ibge == Convert.ToInt32(dadosObra.ccidade_obra))
                    ))
                    ))
                {
                    // If several cities match, the last one stays selected; if none matches, the
                    // selection is left as it was.
                    janela.cbxCidades.SelectedItem = cd;
                }
            }
        }
    }
}
