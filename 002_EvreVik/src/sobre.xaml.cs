/*
 * Shows an about window whose two text blocks show the app version and database version read from
 * SharedVariables.apps, and starts a mailto link when a text block is clicked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Diagnostics;
using System.Runtime;
using System.Diagnostics.CodeAnalysis;
using Selects;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace EvreVik
{
    /// <summary>
    /// Interaction logic for Sobre.xaml
    /// </summary>
    public partial class Sobre : Window
    {
        public Sobre()
        {
            this.InitializeComponent();
            txtVersao.Text = "Versão: " + SharedVariables.apps.appVersao2;
            txtbanco.Text = "Versão BD: " + SharedVariables.apps.appVersaoBanco.ToString();
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Builds a mailto URI whose Subject parameter is left empty, so only the fixed address
            // is filled in.
            string mailto = String.Format("mailto:{0}?Subject={1}", "suporte@softwarehouse.example", "");
            // Process.Start gets a URI rather than an executable path, leaving the system's mailto
            // handler to decide what opens.
            Process.Start(mailto);
        }
    }
}
