/*
 * Small WPF helpers that paint controls in the green or yellow state colours and show or hide a
 * DataGrid column found by its header text.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.Common;
using Npgsql;
using ViewModel.ClassWebServiceRestFull;
using Newtonsoft.Json;
using Muxx.Lib.Helpers;
using Muxx.Lib.Services;
using Muxx.UI.Windows;
using Muxx.Lib.ValueObjects.Enums;
using Muxx.Lib;

namespace ViewModel
{
    public static class Util
    {
        /// <summary>
        /// Paints a control green when the value is true and yellow when false, always with black
        /// text so it reads on both. Without a value the control is painted as editable (green).
        /// </summary>
        public static void TrocaCor(Control _control, Boolean _valor = true)
        {
            Color strColor;
            if (_valor)
                strColor = Color.FromArgb(255, 208, 255, 247); // verde
            else
                strColor = Color.FromArgb(255, 251, 255, 170); // amarelo

            _control.Background = new SolidColorBrush(strColor);
            _control.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Same colours as TrocaCor, but a Grid has no Foreground, so only the background changes,
        /// and the flag has no default.
        /// </summary>
        public static void TrocaCorGrid(Grid _control, Boolean _valor)
        {
            Color strColor;
            if (_valor)
                strColor = Color.FromArgb(255, 208, 255, 247); // verde
            else
                strColor = Color.FromArgb(255, 251, 255, 170); // amarelo

            _control.Background = new SolidColorBrush(strColor);
        }

        public static void EsconderColuna(DataGrid dataGrid, string NomeColuna)
        {
            try
            {
                // The header is compared with Equals against the given name; when no column
                // matches, IndexOf(null) gives -1 and the indexer below throws, which the catch
                // turns into a message box.
                int colIndex = dataGrid.Columns.IndexOf(dataGrid.Columns.FirstOrDefault(c => c.Header.Equals(NomeColuna)));

                dataGrid.Columns[colIndex].Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so callers never see the failure.
                MessageBox.Show(ex.ToString());
            }
        }

        public static void MostrarColuna(DataGrid dataGrid, string NomeColuna)
        {
            try
            {
                // Same lookup as EsconderColuna; only the visibility value set differs.
                int colIndex = dataGrid.Columns.IndexOf(dataGrid.Columns.FirstOrDefault(c => c.Header.Equals(NomeColuna)));

                dataGrid.Columns[colIndex].Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
