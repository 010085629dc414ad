/*
 * Holds the state of a WPF window for NF-e data: issuer, recipient and carrier details as strings,
 * numeric codes and ids as ints, installment settings, a discount percentage, emission and exit
 * dates, and a timer.
 */
namespace EvreVik
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;
    using System.Data.SqlClient;
    using EvreVik.ViewModel;
    using EvreVik.Custom_Control;
    using ClosedXML.Excel;
    using Microsoft.VisualBasic;
    using System.Windows.Media.Animation;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Interação lógica para cadNFe.xaml
    /// </summary>
    public partial class cadNFe : Window
    {
        /// <summary>
        /// Because this is an ObservableCollection, adding or removing error entries raises change
        /// notifications, so a list bound to it updates without being reassigned.
        /// </summary>
        ObservableCollection<classListaErroNFe> ListaErros = new ObservableCollection<classListaErroNFe>();
        string cnf;
        string emi_fone, emi_cnpj, emi_xnome, emi_xfantasia, emi_logradouro, emi_bairro, emi_cidade,
            emi_uf, emi_cep, emi_xpais, emi_ie; // dados do emitente
        string dest_razao_social, dest_nome_fantasia, dest_ie, dest_logradouro, dest_numero, dest_complemento, dest_bairro,
            dest_cep, dest_uf, dest_cidade, dest_xpais; // dados do destinatário
        string transp_cnpj, transp_xname, transp_ie, transp_ender, transp_xmun, transp_uf, transp_placa_uf,
            transp_especie; // informações do transportador
        string nDoRecibo; // nº do recibo sefaz

        int id_nfe, id_produto, id_dest;
        int emi_ibge, cuf, emi_crt, emi_cnae;
        int tpamb, modelo, emi_idpais, id_destinatario, dest_ibge, dest_cpais, ind_ie_dest;
        int id_Trans_Padrao;
        int QtdParcela, DiasParcela;
        /// <summary>
        /// Decimal keeps the percentage free of binary rounding, and like the int fields it is zero
        /// until assigned.
        /// </summary>
        decimal percDesconto;

        DateTime data_emissao, data_saida;
        /// <summary>
        /// A DispatcherTimer raises its ticks on the window's dispatcher thread, so tick handlers
        /// can reach controls directly; the field is null until a timer is created.
        /// </summary>
        DispatcherTimer dispatcherTimer;
    }
}
