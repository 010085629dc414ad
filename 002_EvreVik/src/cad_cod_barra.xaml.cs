/*
 * A WPF dialog that lists, adds, edits and deletes the barcodes of the product whose id is in
 * SharedVariables.apps.id_produto, and marks one of them as the default. The grid is filled from
 * SelectProduto. Inserts and edits go through the edtCEAN field and the default switch. Writes go
 * through ClassUpdate.ExcSql as SQL text, except that a delete uses the classWebCodBarra service
 * when VersaoWeb is set. Button state lives in the image Tags ("A" active, "D" disabled, and
 * "EA"/"ED"/"CA" for the delete-or-cancel button), and every click handler checks those Tags
 * before acting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data.OleDb;
using System.Data.SqlClient;
using ViewModel;
using Npgsql;
using NpgsqlTypes;
using System.ServiceProcess;
using Microsoft.Win32;
using SharedVariables;
using EvreVik.classWebServiceRestFull;
using Newtonsoft.Json;
using EvreVik.Selects;

namespace EvreVik
{
	/// <summary>
	/// Lógica interna para cad_cod_barra.xaml
	/// </summary>
	public partial class cad_cod_barra : Window
	{
		App app = System.Windows.Application.Current as App;
		/// <summary>
		/// Rows are added to and removed from s_produto.ListCodBarras and the grid is then
		/// refreshed, so the code treats that list as the grid's rows.
		/// </summary>
		SelectProduto s_produto = new SelectProduto();
		ClassUpdate Update = new ClassUpdate();

		/// <summary>
		/// Holds "I" while inserting, "E" while editing and "" in browse mode; Habilitado(false)
		/// resets it.
		/// </summary>
		private string InsertOuEdit = "";
		/// <summary>
		/// Set after each successful write and handed back as DialogResult in Window_Closing, so
		/// the caller learns whether anything changed.
		/// </summary>
		private bool AtualizarAoSair = false;

		public cad_cod_barra()
		{
			InitializeComponent();
			Inicializa();
		}

		/// <summary>
		/// Runs as async void from the constructor, so the grid fills after the window is built. If
		/// several rows have padrao set, the loop leaves the last one selected.
		/// </summary>
		private async void Inicializa()
		{
			GridCodBarra.ItemsSource = await s_produto.BuscaListaCodBarra(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto);
			foreach (classProdBarra drv in GridCodBarra.ItemsSource)
			{
				if (drv.padrao)
				{
					GridCodBarra.SelectedItem = drv;
					GridCodBarra.ScrollIntoView(drv);
					GridCodBarra.Focus();
				}
			}
			Habilitado(false);
			if (s_produto.ListCodBarras.Count == 0) ToggleButton(false);
			classProdBarra ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
			// With no default row the switch shows "off" and Edit stays disabled until the user
			// selects a row.
			if (ClasseLinha == null)
			{
				imgEditar.Tag = "D";
				ToggleButton(false);
			}

		}

		/// <summary>
		/// When HB is true (editing), only Ok and Cancel are active and the field is writable; when
		/// false (browse), Add, Refresh and, if rows exist, Edit and Delete are active.
		/// </summary>
		private void Habilitado(bool HB)
		{

			if (HB)
			{
				imgAdd.Tag = "D";
				imgEditar.Tag = "D";
				imgOk.Tag = "A";
				imgCancelar.Tag = "CA";
				imgAtualizar.Tag = "D";
			}
			else
			{
				imgAdd.Tag = "A";
				if (s_produto.ListCodBarras.Count > 0) imgEditar.Tag = "A"; else imgEditar.Tag = "D";
				imgOk.Tag = "D";
				// The same button deletes in browse mode ("EA"), does nothing with an empty list
				// ("ED") and cancels in editing mode ("CA").
				if (s_produto.ListCodBarras.Count > 0) imgCancelar.Tag = "EA"; else imgCancelar.Tag = "ED";
				imgAtualizar.Tag = "A";
				InsertOuEdit = "";
			}

			Util.TrocaCor(edtCEAN, HB);
			edtCEAN.IsReadOnly = !HB;

		}

		private void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			if ((string)imgAdd.Tag == "D") return;
			InsertOuEdit = "I";
			edtCEAN.Text = "";
			ToggleButton(false);
			Habilitado(true);
			// The grid is disabled so the selection cannot change while a new code is typed.
			GridCodBarra.IsEnabled = false;

		}

		private void ToggleButton(bool valor)
		{
			if (valor)
			{
				Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				Status.Text = "Definido como padrão";
				Status.Tag = "T";
				Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 6));
			}
			else
			{
				Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				Status.Text = "Definir como padrão";
				Status.Tag = "F";
				Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
			}
		}

		private void btnEditar_Click(object sender, RoutedEventArgs e)
		{
			if ((string)imgEditar.Tag == "D") return;
			InsertOuEdit = "E";
			Habilitado(true);
		}

		/// <summary>
		/// Ok stays in editing mode on validation failure or a failed write, so the user can retry.
		/// It returns to browse mode only through the final Habilitado(false).
		/// </summary>
		private async void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if ((string)imgOk.Tag == "D") return;
			if (edtCEAN.Text.Trim().Equals(""))
			{
				MessageBox.Show("O campo código de barra é de preenchimento Obrigatório!", "PRIRORA - Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				edtCEAN.Focus();
				return;
			}

			if (InsertOuEdit.Equals("I"))
			{
				bool padrao = false;
				// Turning the default on first clears the flag on all of this product's barcodes,
				// so at most one ends up as the default.
				if (Status.Tag.Equals("T"))
				{
					await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set padrao='F' where id_prod='" + SharedVariables.apps.id_produto.ToString() + "'");
					padrao = true;
				}

				// A code that is already registered is not inserted again; the else branch only
				// rewrites its default flag.
				if (await s_produto.VerificaSeCodBarraJaCad(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto, edtCEAN.Text.Trim()) == false)
				{
					if (await s_produto.SalvarCodBarra(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto, edtCEAN.Text.Trim(), Status.Tag.ToString()))
					{
						// The new row takes its id from BuscaMaxIdBarra, the highest barcode id,
						// which is taken to be the row just saved.
						s_produto.ListCodBarras.Add(new classProdBarra(s_produto.BuscaMaxIdBarra(SharedVariables.apps.StrConn), SharedVariables.apps.id_produto, edtCEAN.Text.Trim(), padrao));
						GridCodBarra.Items.Refresh();
						AtualizarAoSair = true;
						GridCodBarra.IsEnabled = true;
					}
					else return;
				}
				else
				{
					padrao = false;
					if(Status.Tag.Equals("T"))
                    {
						padrao = true;
						await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set padrao='T' where id_prod='" + SharedVariables.apps.id_produto.ToString() + "' and barra='" + edtCEAN.Text.Trim().Replace("'", "''") + "'");
					}
					else await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set padrao='F' where id_prod='" + SharedVariables.apps.id_produto.ToString() + "'");

					// Only the row whose code matches the field gets its in-memory flag updated
					// and selected.
					foreach (classProdBarra drv in GridCodBarra.ItemsSource)
					{
						if(drv.cod_barra.Equals(edtCEAN.Text.Trim()))
                        {
							drv.padrao = padrao;
							GridCodBarra.SelectedItem = drv;
							GridCodBarra.ScrollIntoView(drv);
							GridCodBarra.Focus();

						}
					}

				}
			}
			else
			{
				// The edit path updates the selected row by id. It writes the row's existing
				// padrao value, not the switch state.
				classProdBarra ClasseLinha = this.GridCodBarra.SelectedItem as classProdBarra;
				if (ClasseLinha == null)
				{
					return;
				}
				else
				{
					if (await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set barra='" + edtCEAN.Text.Trim().Replace("'", "''") + "', padrao=" + ClasseLinha.padrao.ToString() + " where id='" + ClasseLinha.id.ToString() + "'"))
					{
						ClasseLinha.cod_barra = edtCEAN.Text.Trim();
						AtualizarAoSair = true;
						GridCodBarra.IsEnabled = true;
						GridCodBarra.Items.Refresh();
					}
					else return;
				}
			}

			GridCodBarra.Items.Refresh();
			Habilitado(false);

		}

        private void btnExcluirCancelar_Click(object sender, RoutedEventArgs e)
		{
			if ((string)imgCancelar.Tag == "ED") return;
			if ((string)imgCancelar.Tag == "EA")
            {
				Excluir();
            }
			else if ((string)imgCancelar.Tag == "CA")
			{

				// If no row is selected, the first row is selected. The field and switch are then
				// restored from that row. With an empty list nothing is restored, but browse mode
				// still returns.
				classProdBarra ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
				if (ClasseLinha == null)
				{
					GridCodBarra.SelectedIndex = 0;
				}
				ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
				if (ClasseLinha != null)
				{
					edtCEAN.Text = ClasseLinha.cod_barra;
					ToggleButton(ClasseLinha.padrao);
					GridCodBarra.IsEnabled = true;
				}
				Habilitado(false);
			}
		}

		/// <summary>
		/// Remembers the selected id, reloads from the database and reselects the row with that id.
		/// With nothing selected, id_barra stays 0 and only a row with id 0 would be reselected.
		/// </summary>
		private async void btnAtualizar_Click(object sender, RoutedEventArgs e)
		{
			int id_barra = 0;
			classProdBarra ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
			if (ClasseLinha != null)
			{
				id_barra = ClasseLinha.id;
			}

			GridCodBarra.ItemsSource = await s_produto.BuscaListaCodBarra(SharedVariables.apps.StrConn, SharedVariables.apps.id_produto);
			foreach (classProdBarra drv in GridCodBarra.ItemsSource)
			{
				if(drv.id == id_barra)
                {
					GridCodBarra.SelectedItem = drv;
					GridCodBarra.ScrollIntoView(drv);
					GridCodBarra.Focus();
				}
			}
		}

		/// <summary>
		/// Hides the context menu, and so its delete item, when there are no barcodes.
		/// </summary>
		private void GridCodBarra_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			if (s_produto.ListCodBarras.Count == 0)
				ContextMenuBarra.Visibility = System.Windows.Visibility.Collapsed;
			else ContextMenuBarra.Visibility = System.Windows.Visibility.Visible;
		}

		private void GridCodBarra_LoadingRow(Object sender, DataGridRowEventArgs e)
		{
		}

		/// <summary>
		/// Acts only in editing mode. A click whose source is not an Image makes image null, so
		/// image.Tag throws and the catch returns.
		/// </summary>
		private void GridCodBarra_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if ((string)imgOk.Tag == "D") return;
			bool tag = false;
			//Encontrando o item clicado
			DependencyObject dep = (DependencyObject)e.OriginalSource;
			//identificando se clicou na imagem
			try
			{
				Image image = dep as Image;
				if (image.Tag != null) tag = true;
			}
			catch (Exception)
			{
				return;
			}

			// Walks up the visual tree to the enclosing cell or column header. Header clicks are
			// then ignored because only a DataGridCell passes the check below.
			while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}
			if (dep == null) return;
			//Verificando se clicou na imagem de uma celula
			if ((dep is DataGridCell) && tag)
			{
				DataGridCell cell = dep as DataGridCell;

				classProdBarra clasPB = cell.DataContext as classProdBarra;
				bool valor = false;

				// Flips the clicked row's flag and clears every other row first, keeping a single
				// default in memory.
				if (clasPB.padrao) valor = false; else valor = true;

				foreach (classProdBarra cl in s_produto.ListCodBarras)
				{
					cl.padrao = false;
				}
				clasPB.padrao = valor;
				// AtualizarTela chooses the new state from the switch's current position, flips
				// the switch and persists that state.
				AtualizarTela(clasPB.id, clasPB.id_prod, valor);
				GridCodBarra.Items.Refresh();
			}

		}
		/// <summary>
		/// Fire-and-forget from AtualizarTela: clears the default on all of the product's rows,
		/// then sets it on row id when Valor is true. In memory it clears all rows and sets the
		/// selected row, not the row matching id.
		/// </summary>
		private async void ApenasUmDefalt(int id, int id_prod, bool Valor)
		{
			await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set padrao='F' where id_prod='" + id_prod.ToString() + "'");
			if (Valor)
			{
				await Update.ExcSql(SharedVariables.apps.StrConn, "update produto_cod_barra_ean set padrao =" + Valor.ToString() + " where id ='" + id.ToString() + "'");
			}

			foreach (classProdBarra cl in s_produto.ListCodBarras)
			{
				cl.padrao = false;
			}


			classProdBarra ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
			if (ClasseLinha != null)
			{
				ClasseLinha.padrao = Valor;
			}
			AtualizarAoSair = true;
		}

		private void GridCodBarra_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			global::ViewModel.mouse.PreviewMouseWheel(GridCodBarra, e);
		}

		/// <summary>
		/// Mirrors the selected row into the field and switch. In browse mode it also enables Edit.
		/// </summary>
		private void GridCodBarra_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			classProdBarra clasProd = GridCodBarra.SelectedItem as classProdBarra;
			if (clasProd != null)
			{
				edtCEAN.Text = clasProd.cod_barra;
				ToggleButton(clasProd.padrao);
				if ((string)imgOk.Tag == "D") imgEditar.Tag = "A";
			}
		}

		private void mnExcluirItem_Click(object sender, RoutedEventArgs e)
		{
			Excluir();
		}

		/// <summary>
		/// Deletes only in browse mode, when Add is active. The row leaves ListCodBarras only if
		/// the web or SQL delete reports success.
		/// </summary>
		private async void Excluir()
		{
			if ((string)imgAdd.Tag == "D") return;
			classProdBarra clasProd = GridCodBarra.SelectedItem as classProdBarra;
			if (clasProd != null)
			{
				MessageBoxResult result = System.Windows.MessageBox.Show("Deseja excluir este código de barra? \r\n" + edtCEAN.Text, "PRIRORA - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
				switch (result)
				{
					case MessageBoxResult.Yes:
						classWebCodBarra wBarras = new classWebCodBarra();
						bool Resultado = false;
						if (SharedVariables.apps.VersaoWeb)
							Resultado = await wBarras.DeletaBarra(clasProd.id.ToString());
						else Resultado = await Update.ExcSql(SharedVariables.apps.StrConn, "delete from produto_cod_barra_ean where id ='" + clasProd.id.ToString() + "'");
						if (Resultado)
						{
							s_produto.ListCodBarras.Remove(clasProd);
							AtualizarAoSair = true;
						}
						break;
				}

			}

			// Runs even when the user answers No: the first row is selected and shown, or the
			// field and switch are cleared when the list is empty.
			if (s_produto.ListCodBarras.Count > 0)
			{
				GridCodBarra.SelectedIndex = 0;
				classProdBarra ClasseLinha = GridCodBarra.SelectedItem as classProdBarra;
				if (ClasseLinha != null)
				{
					edtCEAN.Text = ClasseLinha.cod_barra;
				}
			}
			else
			{
				ToggleButton(false);
				edtCEAN.Text = "";
			}

		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.DialogResult = AtualizarAoSair;
		}

		/// <summary>
		/// Acts only in editing mode. While editing an existing row, the click flips the switch and
		/// saves the default at once through AtualizarTela. During an insert it only flips the
		/// switch, and btnOk_Click later reads Status.Tag to decide.
		/// </summary>
		private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if ((string)imgOk.Tag == "D") return;
			classProdBarra classPB = GridCodBarra.SelectedItem as classProdBarra;
			if (classPB != null && InsertOuEdit.Equals("I") == false)
			{
				classPB.padrao = AtualizarTela(classPB.id, classPB.id_prod, false);
				GridCodBarra.Items.Refresh();
			}
			else if (classPB == null && InsertOuEdit.Equals("I") && (string)imgOk.Tag == "A")
			{
				if (Status.Tag.Equals("T"))
					ToggleButton(false);
				else ToggleButton(true);
			}
			else
			{
				if (Status.Tag.Equals("T"))
					ToggleButton(false);
				else ToggleButton(true);
			}
		}

		/// <summary>
		/// Left alignment means "off". For example, a switch at Left moves to Right, shows green,
		/// stores true and returns true. The returned value is the new state.
		/// </summary>
		private bool AtualizarTela(int id, int id_prod, bool valor)
		{
			if (Toggle.HorizontalAlignment == System.Windows.HorizontalAlignment.Left)
			{
				Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				Status.Text = "Definido como padrão";
				Status.Tag = "T";
				Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 0, 137, 6));
				ApenasUmDefalt(id, id_prod, true);
				return true;
			}
			else
			{
				Toggle.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
				Status.Text = "Definir como padrão";
				Status.Tag = "F";
				Fundo.Fill = new SolidColorBrush(Color.FromArgb(255, 126, 126, 126));
				ApenasUmDefalt(id, id_prod, false);
				return false;
			}
		}

        private void edtCEAN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
			// Marks Return as handled so the key press stops at the barcode field.
			if (e.Key == Key.Return)
			{
				e.Handled = true;
			}
        }
    }
}
