using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace EvreVik.Custom_Control
{
    /// <summary>
    /// The text columns and tick-box cell images that the windows laid out in C# (cadNFe,
    /// cad_produto, ImportNFe, OrcamentoPedido, PDV) give their grids.
    /// </summary>
    internal static class ColunaGrade
    {
        /// <summary>
        /// A column showing a property of the row under a header, with an optional format. Its
        /// SortMemberPath is the property's name (WPF takes it from the binding), which
        /// OrcamentoPedido's filter reads as the query's column.
        /// </summary>
        internal static DataGridTextColumn Coluna(string cabecalho, string propriedade, string formato = null, bool somenteLeitura = false)
        {
            return new DataGridTextColumn
            {
                Header = cabecalho,
                Binding = new Binding(propriedade) { StringFormat = formato },
                IsReadOnly = somenteLeitura
            };
        }

        /// <summary>
        /// A 16x16 image for a grid cell that shows the checked image while the row's marca
        /// equals valor, and the unchecked one otherwise; with a tagPath, the row's value
        /// there is its Tag.
        /// </summary>
        internal static FrameworkElementFactory ImagemMarcada(string marca, object valor, string tagPath = null)
        {
            var imagem = new FrameworkElementFactory(typeof(Image));
            imagem.SetValue(FrameworkElement.WidthProperty, 16.0);
            imagem.SetValue(FrameworkElement.HeightProperty, 16.0);
            if (tagPath != null)
                imagem.SetBinding(FrameworkElement.TagProperty, new Binding(tagPath));
            var estilo = new Style(typeof(Image));
            estilo.Setters.Add(new Setter(Image.SourceProperty, new BitmapImage(
                new Uri("pack://application:,,,/Icons;component/Imagens_16x16/unchecked_16x16.png"))));
            var marcado = new DataTrigger { Binding = new Binding(marca), Value = valor };
            marcado.Setters.Add(new Setter(Image.SourceProperty, new BitmapImage(
                new Uri("pack://application:,,,/Icons;component/Imagens_16x16/checked_16x16.png"))));
            estilo.Triggers.Add(marcado);
            imagem.SetValue(FrameworkElement.StyleProperty, estilo);
            return imagem;
        }
    }
}
