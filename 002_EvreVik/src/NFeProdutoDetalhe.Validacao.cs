/*
 * Sets which PIS and COFINS tax fields can be edited, and which are zeroed, from the CST code
 * chosen in each combo box. It checks the IPI classification code against the ranges allowed for
 * the chosen IPI CST, and it opens the calculator attached to each numeric field. The PIS and
 * COFINS checks share s_Produto.ListProduto: they load it when it is missing and take the default
 * rate from its first product. The IPI check passes data to and from the BuscaEnqIPI lookup dialog
 * through fields of SharedVariables.apps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ViewModel;
using Npgsql;
using System.Windows.Documents;

namespace EvreVik
{
	/// <summary>
	/// Interaction logic for NFeProdutoDetalhe.xaml
	/// </summary>
	public partial class NFeProdutoDetalhe : Window
	{
		/// <summary>
		/// Each COFINS CST change re-runs the full COFINS field rules below.
		/// </summary>
		private void cbxCST_Cofins_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			COFINS_VALIDACAO();
		}

		/// <summary>
		/// Because the method is async void, its caller resumes at the first await. The field
		/// states may therefore change after the product list finishes loading.
		/// </summary>
		private async void PIS_VALIDACAO()
		{
			decimal AliqPIS = 0;
			String CST = "";

			// Wrapping the single SelectedItem in a list and looping gives CST the selected code,
			// or leaves it empty when nothing is selected. An empty CST falls through to the final
			// else, which unlocks every field.
			List<object> Lista1 = new List<object>();
			Lista1.Add(cbxCST_PIS.SelectedItem);
			foreach (var c in Lista1)
			{
				if (c != null)
				{
					CST = ((EvreVik.ViewModel.classCST_PIS_COFINS)c).codigo;
					break;
				}
			}

			// The list is loaded when it is null, or when it is empty and id_prod is positive.
			// With id_prod 0 and an empty list, nothing loads and AliqPIS stays 0.
			if (s_Produto.ListProduto == null || (s_Produto.ListProduto.Count == 0 && id_prod > 0))
				await s_Produto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID", 0, false);

			if (s_Produto.ListProduto != null && s_Produto.ListProduto.Count != 0)
			{
				// Only the first product's aliq_pis is read, because of the break.
				foreach (classProduto c in s_Produto.ListProduto)
				{
					AliqPIS = c.aliq_pis;
					break;
				}
			}

			//grupo 01: 01 - Operação Tributável (base de cálculo = valor da operação alíquota normal (cumulativo/não cumulativo));
			//grupo 02: 04 - Operação tributável (tributação monofásica (alíquota zero))...
			//			06 - Operação Tributável (alíquota zero);
			//			07 - Operação Isenta da Contribuição;
			//			08 - Operação Sem Incidência da Contribuição;
			//grupo 03: 03 - Operação Tributável (base de cálculo = quantidade vendida x alíquota por unidade de produto);
			//grupo 04: 05 - Operação Tributável (Substituição Tributária);
			//grupo 05: 99 - Outras Operações.

			//grupo 01:
			if (CST.Equals("01"))
			{
				// The product rate fills the field only when the field is blank or exactly "0", so
				// a rate the user has typed is kept.
				if (edtAliqPIS.Text.Trim().Equals("") || edtAliqPIS.Text.Trim().Equals("0"))
					edtAliqPIS.Text = AliqPIS.ToString();

				edtPISBC.IsEnabled = true;
				btnPISBC.IsEnabled = true;
				edtAliqPIS.IsEnabled = true;
				edtValPIS.IsEnabled = true;
				btnCalcValPIS.IsEnabled = true;
			}
			//grupo 02:
			else if (CST.Equals("04"))
			{
				// CST 04 keeps the base editable but forces the rate to 0. It locks the value
				// field and its calculator without clearing the value text.
				edtPISBC.IsEnabled = true;
				btnPISBC.IsEnabled = true;
				edtAliqPIS.IsEnabled = false;
				edtValPIS.IsEnabled = false;
				btnCalcValPIS.IsEnabled = false;

				edtAliqPIS.Text = "0";
			}
			//grupo 02:
			else if (CST.Equals("06") || CST.Equals("07") || CST.Equals("08"))
			{
				// CST 06, 07 and 08 zero the base, rate and value, then lock all five controls.
				edtPISBC.Text = "0";
				edtAliqPIS.Text = "0";
				edtValPIS.Text = "0";

				edtPISBC.IsEnabled = false;
				btnPISBC.IsEnabled = false;
				edtAliqPIS.IsEnabled = false;
				edtValPIS.IsEnabled = false;
				btnCalcValPIS.IsEnabled = false;
			}
			//grupo 05:
			else if (CST.Equals("99"))
			{
				// CST 99 changes nothing unless CRT is 1 or 4. For any other CRT the controls keep
				// whatever state the previous selection left.
				if(SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)//Se o CRT for 'Simples Nacional' ou 'Microempreendedor Individual (MEI)'
				{
					edtPISBC.Text = "0";
					edtAliqPIS.Text = "0";
					edtValPIS.Text = "0";

					edtPISBC.IsEnabled = false;
					btnPISBC.IsEnabled = false;
					edtAliqPIS.IsEnabled = false;
					edtValPIS.IsEnabled = false;
					btnCalcValPIS.IsEnabled = false;
				}
			}
			else
			{
				// Every code not handled above reaches this branch, including 03, 05 and an empty
				// CST, and it unlocks all PIS controls.
				edtPISBC.IsEnabled = true;
				btnPISBC.IsEnabled = true;
				edtAliqPIS.IsEnabled = true;
				edtValPIS.IsEnabled = true;
				btnCalcValPIS.IsEnabled = true;
			}
		}

		/// <summary>
		/// Follows the same steps as PIS_VALIDACAO but works on the COFINS controls and
		/// aliq_cofins. It also clears COFINS_CST_Calcular in the branches that zero the fields,
		/// and this method never sets that flag back to true.
		/// </summary>
		private async void COFINS_VALIDACAO()
		{
			decimal AliqCofins = 0;
			String CST = "";

			List<object> Lista1 = new List<object>();
			Lista1.Add(cbxCST_Cofins.SelectedItem);
			foreach (var c in Lista1)
			{
				if (c != null)
				{
					CST = ((EvreVik.ViewModel.classCST_PIS_COFINS)c).codigo;
					break;
				}
			}

			if (s_Produto.ListProduto == null || (s_Produto.ListProduto.Count == 0 && id_prod > 0))
				await s_Produto.ListaProduto(SharedVariables.apps.StrConn, id_prod.ToString(), "ID", 0, false);

			if (s_Produto.ListProduto != null && s_Produto.ListProduto.Count != 0)
			{
				foreach (classProduto c in s_Produto.ListProduto)
				{
					AliqCofins = c.aliq_cofins;
					break;
				}
			}

			//grupo 01: 01 - Operação Tributável (base de cálculo = valor da operação alíquota normal (cumulativo/não cumulativo));
			//grupo 02: 04 - Operação tributável (tributação monofásica (alíquota zero))...
			//			06 - Operação Tributável (alíquota zero);
			//			07 - Operação Isenta da Contribuição;
			//			08 - Operação Sem Incidência da Contribuição;
			//grupo 03: 03 - Operação Tributável (base de cálculo = quantidade vendida x alíquota por unidade de produto);
			//grupo 04: 05 - Operação Tributável (Substituição Tributária);
			//grupo 05: 99 - Outras Operações.


			//grupo 01:
			if (CST.Equals("01"))
			{
				if (edtAliqCofins.Text.Trim().Equals("") || edtAliqCofins.Text.Trim().Equals("0"))
					edtAliqCofins.Text = AliqCofins.ToString();

				edtBCCofins.IsEnabled = true;
				btnBCCofins.IsEnabled = true;
				edtAliqCofins.IsEnabled = true;
				edtValCofins.IsEnabled = true;
				btnCalcValCofins.IsEnabled = true;
			}
			//grupo 02:
			else if (CST.Equals("04"))
			{
				edtBCCofins.IsEnabled = true;
				btnBCCofins.IsEnabled = true;
				edtAliqCofins.IsEnabled = false;

				edtValCofins.IsEnabled = false;
				btnCalcValCofins.IsEnabled = false;

				edtAliqCofins.Text = "0";
			}
			//grupo 02:
			else if (CST.Equals("06") || CST.Equals("07") || CST.Equals("08"))
			{
				edtBCCofins.Text = "0";
				edtAliqCofins.Text = "0";
				edtValCofins.Text = "0";

				edtBCCofins.IsEnabled = false;
				btnBCCofins.IsEnabled = false;
				edtAliqCofins.IsEnabled = false;
				edtValCofins.IsEnabled = false;
				btnCalcValCofins.IsEnabled = false;

				// Lowering the flag here records that these CST codes leave nothing to calculate
				// for COFINS.
				COFINS_CST_Calcular = false;
			}
			//grupo 05:
			else if (CST.Equals("99"))
			{
				if (SharedVariables.apps.CRT == 1 || SharedVariables.apps.CRT == 4)//Se o CRT for 'Simples Nacional' ou 'Microempreendedor Individual (MEI)'
				{
					edtBCCofins.Text = "0";
					edtAliqCofins.Text = "0";
					edtValCofins.Text = "0";

					edtBCCofins.IsEnabled = false;
					btnBCCofins.IsEnabled = false;
					edtAliqCofins.IsEnabled = false;
					edtValCofins.IsEnabled = false;
					btnCalcValCofins.IsEnabled = false;

					COFINS_CST_Calcular = false;
				}
			}
			else
			{
				edtBCCofins.IsEnabled = true;
				btnBCCofins.IsEnabled = true;
				edtAliqCofins.IsEnabled = true;

				edtValCofins.IsEnabled = true;
				btnCalcValCofins.IsEnabled = true;
			}
		}

		/// <summary>
		/// Runs on each IPI CST change and compares the typed classification code with the range
		/// the new CST allows.
		/// </summary>
		private void cbxCST_IPI_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			String CST = "";

			List<object> Lista1 = new List<object>();
			Lista1.Add(cbxCST_IPI.SelectedItem);
			foreach (var c in Lista1)
			{
				if (c != null)
				{
					CST = ((EvreVik.ViewModel.classCST_IPI)c).codigo;
					break;
				}
			}

			try
			{
				// The check is skipped while either the CST or the classification code is empty,
				// so a half-filled form raises no prompt.
				if (!CST.Equals("") && !edtCodEnqIPI.Text.Equals(""))
				{
					bool Erro = false;
					// Codes 02/52 need a classification code from 301 to 399, 04/54 from 1 to
					// 99, 05/55 from 101 to 199, and every other CST needs 399 or above. For
					// example, 350 passes under 02 but is rejected under 00.
					int f = Aux.StringToInt(edtCodEnqIPI.Text);
					if (CST.Equals("02") || CST.Equals("52"))
					{
						if (!(f >= 301 && f <= 399))
						{
							Erro = true;
						}
					}
					else if (CST.Equals("04") || CST.Equals("54"))
					{
						if (!(f >= 1 && f <= 99))
						{
							Erro = true;
						}
					}
					else if (CST.Equals("05") || CST.Equals("55"))
					{
						if (!(f >= 101 && f <= 199))
						{
							Erro = true;
						}
					}
					else
					{
						// The bound is strict, so 399 passes for every other CST and also falls
						// inside the 02/52 range.
						if (f < 399)
						{
							Erro = true;
						}
					}
					if (Erro)
					{
						// A failed check only asks the user. Answering No leaves the out-of-range
						// code in the field.
						MessageBoxResult result = MessageBox.Show("O CST escolhido não permite o uso deste código de enquadramento para o IPI!\r\n\r\nDeseja trocar este código?", "Erro Enquadramento IPI", MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (result == MessageBoxResult.Yes)
						{
							// The current code goes to the lookup dialog through
							// SharedVariables.apps.BuscEnqIPI. The chosen code and description
							// come back through CodEnqIpi and DescEnqIPI.
							SharedVariables.apps.BuscEnqIPI = edtCodEnqIPI.Text;
							BuscaEnqIPI Enq = new BuscaEnqIPI(CST);
							// The dialog is owned by this window's own Owner, not by this window.
							Enq.Owner = Owner;
							var t = Enq.ShowDialog();

							// ShowDialog returns a nullable bool, and the fields are updated only
							// on true. Cancelling or closing the dialog keeps the old code.
							if (t == true)
							{
								edtCodEnqIPI.Text = SharedVariables.apps.CodEnqIpi;
								txtEqIPI.Text = SharedVariables.apps.DescEnqIPI;
							}
						}
					}
				}
			}
			catch (Exception) { }
		}

		//calculadoras
		private void btnCalcQtd_Click(object sender, RoutedEventArgs e)
		{
			// Each calculator button sets IsOpen on its paired field control, for example
			// btnCalcQtd opens edtQtd. The handlers below follow the same one-to-one pattern.
			edtQtd.IsOpen = true;
		}
		private void btnCalcValor_Click(object sender, RoutedEventArgs e)
		{
			edtValorUnit.IsOpen = true;
		}
		private void btnCalcDesconto_Click(object sender, RoutedEventArgs e)
		{
			edtDesconto.IsOpen = true;
		}
		private void btnCalcTotal_Click(object sender, RoutedEventArgs e)
		{
			edtTotal.IsOpen = true;
		}
		private void btnCalcValIPI_Click(object sender, RoutedEventArgs e)
		{
			edtValIPI.IsOpen = true;
		}
		private void btnCalcValPIS_Click(object sender, RoutedEventArgs e)
		{
			edtValPIS.IsOpen = true;
		}
		private void btnCalcValPISST_Click(object sender, RoutedEventArgs e)
		{
			edtValPISST.IsOpen = true;
		}
		private void btnCalcValCofins_Click(object sender, RoutedEventArgs e)
		{
			edtValCofins.IsOpen = true;
		}
		private void btnCalcValCofinsST_Click(object sender, RoutedEventArgs e)
		{
			edtValCofinsST.IsOpen = true;
		}
		private void btnCalcSeguro_Click(object sender, RoutedEventArgs e)
		{
			edtSeguro.IsOpen = true;
		}
		private void btnCalcFrete_Click(object sender, RoutedEventArgs e)
		{
			edtFrete.IsOpen = true;
		}
		private void btnCalcOutrasDesp_Click(object sender, RoutedEventArgs e)
		{
			edtOutrasDesp.IsOpen = true;
		}

		private void btnValTotTrib_Click(object sender, RoutedEventArgs e)
		{
			// The pairing is by handler, not by exact name: btnValTotTrib opens edtValTotTribLT.
			edtValTotTribLT.IsOpen = true;
		}
		private void btnValorICMS_Click(object sender, RoutedEventArgs e)
		{
			edtValorICMS.IsOpen = true;
		}
		private void btnBCIPI_Click(object sender, RoutedEventArgs e)
		{
			edtBCIPI.IsOpen = true;
		}
		private void btnPISBC_Click(object sender, RoutedEventArgs e)
		{
			edtPISBC.IsOpen = true;
		}
		private void btnBCCofins_Click(object sender, RoutedEventArgs e)
		{
			edtBCCofins.IsOpen = true;
		}
		private void btnValCredICMS_Click(object sender, RoutedEventArgs e)
		{
			edtValCredICMS.IsOpen = true;
		}
		/// <summary>
		/// The handler is empty, so closing the window is never cancelled here.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
		}
	}
}
