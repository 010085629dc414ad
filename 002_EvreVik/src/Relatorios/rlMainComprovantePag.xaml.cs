/*
 * Holds the code-behind of a report window whose load handler has an empty body, so no data
 * sources, parameters or page settings are set from code.
 */
using EvreVik.Relatorios;
using EvreVik.Selects;
using EvreVik.ViewModel;
using Microsoft.Reporting.WinForms;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Baml2006;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using SharedVariables;

namespace EvreVik.Relatorios
{
    /// <summary>
    /// Interaction logic for rlMainComprovantePag.xaml
    /// </summary>
    public partial class rlMainComprovantePag : Window
    {
        /// <summary>
        /// Takes no arguments and reads no shared state; construction only runs the XAML
        /// initialization.
        /// </summary>
        public rlMainComprovantePag()
        {
            InitializeComponent();
        }

        private void ComprovantePag_Load(object sender, EventArgs e)
        {

        }
    }
}
