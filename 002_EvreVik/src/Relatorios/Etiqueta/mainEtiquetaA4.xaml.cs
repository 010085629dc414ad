/*
 * Code-behind for a WPF window that only runs InitializeComponent to load its XAML content.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;


namespace EvreVik.Relatorios.Etiqueta
{
    /// <summary>
    /// Interação lógica para mainEtiquetaA4.xam
    /// </summary>
    public partial class mainEtiquetaA4 : Window
    {
        public mainEtiquetaA4()
        {
            InitializeComponent();
        }
    }
}
