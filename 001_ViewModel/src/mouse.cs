/*
 * Turns a mouse wheel event into a one-row move of a DataGrid's selection: up when Delta is
 * positive, down otherwise, never past the first or last row.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace ViewModel
{
    public static class mouse
    {
        public static void PreviewMouseWheel(DataGrid dataGrid, MouseWheelEventArgs e)
        {
            int QuantidadeSelecionada = dataGrid.SelectedIndex;
            if (e.Delta > 0)
            {

                if (dataGrid.SelectedIndex != 0)
                    QuantidadeSelecionada--;
            }
            else
            {
                if (dataGrid.SelectedIndex != dataGrid.Items.Count - 1)
                    QuantidadeSelecionada++;
            }

            // Catches a start of -1 (no selection): wheel up gives -2, set back here to 0.
            if (QuantidadeSelecionada < 0)
                QuantidadeSelecionada = 0;

            dataGrid.SelectedIndex = QuantidadeSelecionada;
        }

       
    }
}
