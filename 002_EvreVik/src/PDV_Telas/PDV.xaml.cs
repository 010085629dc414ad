/*
 * Declares the state of a WPF window's partial class: an observable payment list, groups of
 * string, integer, decimal and date fields, and two dispatcher timers.
 */
using FastReport;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using ColorConverter = System.Windows.Media.ColorConverter;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;

namespace EvreVik.PDV_Telas
{
    /// <summary>
    /// Lógica interna para PDV.xaml
    /// </summary>
    public partial class PDV : Window
    {
        #region Declaração
        /// <summary>
        /// ObservableCollection raises change notifications, so controls bound to it refresh when
        /// payments are added or removed.
        /// </summary>
        ObservableCollection<ViewModel.Pagamentos> ListPg = new ObservableCollection<ViewModel.Pagamentos>();
        private string emi_fone, emi_cnpj, emi_xnome, emi_xfantasia, emi_logradouro, emi_bairro, emi_cidade, emi_uf, emi_cep, emi_xpais,
                emi_ie;
        private int emi_ibge, cuf, emi_crt, emi_cnae, tpamb, modelo, emi_idpais, opcao_impresao_cupom;
        private decimal vrl_minimo_opcao_cupom = 0;
        private DateTime data_emissao, data_saida;
        #endregion

        #region Dispatcher Time
        /// <summary>
        /// Both timers are created stopped and do nothing until started; once running, each raises
        /// Tick on the UI thread, so handlers may touch controls directly.
        /// </summary>
        DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        DispatcherTimer dispatcher_relogio = new System.Windows.Threading.DispatcherTimer();
        #endregion
    }
}
