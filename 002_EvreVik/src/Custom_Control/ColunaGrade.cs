using System.Windows.Controls;
using System.Windows.Data;

namespace EvreVik.Custom_Control
{
    /// <summary>
    /// The text columns that the windows laid out in C# (cadNFe, cad_produto, ImportNFe,
    /// OrcamentoPedido, PDV) give their grids.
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
    }
}
