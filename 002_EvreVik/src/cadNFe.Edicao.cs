/*
 * Runs the editing workflow of the fiscal-note window: clearing the form, switching its controls
 * between editable and read-only, the add, edit and confirm button handlers, and a builder for a
 * SOAP service-status message. btnAdd_Click and btnEditar_Click set Habilit and InsertOuEdite ("I"
 * or "E") and call Habilitado(true). btnOk_Click checks the form, recalculates totals and calls
 * Gravar or Editar by mode, then FinalizaInsertEdit resets both flags, locks the form and reloads
 * the header grid. Habilit gates all three handlers: add and edit start only when it is false, and
 * OK acts only when it is true. The shared lists s_NfeProduto, s_Duplicata, s_NfeCab and s_Repre
 * carry data between these steps.
 */
using FastReport;
using FastReport.Export.PdfSimple;
using Microsoft.Data.Sqlite;
using Npgsql;
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit.Primitives;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;
using zxing = ZXing;
using Selects;
using ESC_POS_USB_NET.Printer;
using ViewModel;
using BarcodeLib;
using EvreVik;
using EvreVik.ViewModel;
using System.Windows.Media.Effects;

namespace EvreVik
{
	public partial class cadNFe : Window
	{
		/// <summary>
		/// Resets header, recipient, transport, totals and installment fields to blanks or zeros,
		/// empties the product list and unbinds both grids, and always returns true. btnAdd_Click
		/// awaits it before Habilitado(true), so that method reads combo boxes already set to -1.
		/// </summary>
		private async Task<bool> LimpaCampos()
		{
			edtNNFiscal.Text = "";
			edtNSerie.Text = "";
			edtChave.Text = "";
			edtSituacao.Text = "";
			cbxHora.Text = "";
			edtCPFCNPJ.Text = "";
			edtCidade.Text = "";
			edtUF_dest.Text = "";
			edtCFOPCod.Text = "";
			edtNatOper.Text = "";
			edtPesqProd.Text = "";
			edtQtd.Text = "";
			edtValor.Text = "";
			edtDesconto.Text = "";
			edtTotal.Text = "";
			edtCPFCNPJ_TR.Text = "";
			edtCidade_TR.Text = "";
			edtUF_TR.Text = "";
			edtPlaca.Text = "";
			edtRNTRC.Text = "";
			edtTransIE.Text = "";
			edtQtdVolume.Text = "0";
			edtPesoBruto.Text = "0";
			edtPesoLiquido.Text = "0";
			edtBCFrete.Text = "";
			edtAliquota.Text = "";
			edtValServiso.Text = "";
			edtICMSRetido.Text = "";
			edtValorOrignal.Text = "";
			edtDescTitulo.Text = "0";
			edtValLiq.Text = "";
			edtInfoComple.Text = "";
			edtInfoFisco.Text = "";
			edtEmailDest.Text = "";
			edtDestFone.Text = "";
			edtBCICMS.Text = "";
			edtTDesconto.Value = 0;
			edtValICMS.Text = "";
			edtFrete.Value = 0;
			edtICMS_ST.Text = "";
			edtSeguro.Value = 0;
			edtValICMS_ST.Text = "";
			edtOutrasDesp.Value = 0;
			edtValorICMSDeson.Value = 0;
			edtValIPI.Text = "";
			edtValTotProd.Text = "";
			edtValTotNota.Text = "";
			edtValTotII.Text = "";
			edtValTotPIS.Text = "";
			edtValTotCOFINS.Text = "";
			edtValTotCredICMS.Text = "";
			edtValTotTributos.Text = "";
			edtValRetPis.Text = "";
			edtValRetCofins.Text = "";
			edtValIRRF.Text = "";
			edtValRetIRRF.Text = "";
			edtValPrevSocial.Text = "";
			edtValRetPrevSocial.Text = "";
			edtValCSLL.Text = "";
			edtvFCPUFDest.Text = "";
			edtICMS_UF_Dest.Text = "";
			edtICMS_UF_Remet.Text = "";
			edtxEnder.Text = "";
			edtCliente.Text = "";
			edtPesqChave.Text = "";
			edtRepresentante.Text = "";
			// With id_representante at 0, Habilitado later offers adding a representative rather
			// than removing one.
			id_representante = 0;
			// Index -1 leaves each combo box with no selection. In Habilitado, cbxTipFrete at -1
			// is not 5, so transport fields open in edit mode; cbxTipoFinalidade at -1 keeps the
			// key search locked.
			cbxTrans.SelectedIndex = -1;
			cbxUF.SelectedIndex = -1;
			cbxEmbalagem.SelectedIndex = -1;
			cbxTipoNf.SelectedIndex = -1;
			cbxTipoFinalidade.SelectedIndex = -1;
			cbxIndPresenca.SelectedIndex = -1;
			cbxTipFrete.SelectedIndex = -1;
			cbxIndFinal.SelectedIndex = -1;

			// This second pass writes "0" into numeric fields the first block set to empty text,
			// so after the method those fields hold zero rather than blank.
			edtBCICMS.Text = "0";
			edtTDesconto.Value = 0;
			edtValICMS.Text = "0";
			edtFrete.Text = "0";
			edtICMS_ST.Text = "0";
			edtSeguro.Text = "0";
			edtValICMS_ST.Text = "0";
			edtOutrasDesp.Text = "0";
			edtValIPI.Text = "0";
			edtValTotProd.Text = "0";
			edtValTotNota.Text = "0";
			edtValTotII.Text = "0";
			edtValTotPIS.Text = "0";
			edtValTotCOFINS.Text = "0";
			edtValTotCredICMS.Text = "0";
			edtValTotTributos.Text = "0";
			edtValRetPis.Text = "0";
			edtValRetCofins.Text = "0";
			edtValIRRF.Text = "0";
			edtValRetIRRF.Text = "0";
			edtValPrevSocial.Text = "0";
			edtValRetPrevSocial.Text = "0";
			edtValCSLL.Text = "0";
			edtvFCPUFDest.Text = "0";
			edtICMS_UF_Dest.Text = "0";
			edtICMS_UF_Remet.Text = "0";
			edtQtdVolume.Text = "0";
			edtPesoBruto.Text = "0";
			edtPesoLiquido.Text = "0";
			edtValorOrignal.Text = "0";
			edtValLiq.Text = "0";
			edtComissao.Text = "0";
			edtInfoComple.Text = "";
			// The product list can be null before any note is loaded, hence the check; Clear keeps
			// the same list instance rather than replacing it.
			if (s_NfeProduto.ListProduto != null) s_NfeProduto.ListProduto.Clear();
			// Null ItemsSource detaches both grids so they show no rows until data is bound again.
			GridProduto.ItemsSource = null;
			GridTitulo.ItemsSource = null;
			return true;
		}
		/// <summary>
		/// Switches the form between edit mode (SimNao true) and browse mode. Each listed control
		/// gets its colour from Util.TrocaCor and IsReadOnly set to !SimNao; the note list GridNFe
		/// is enabled only in browse mode, and the toolbar image Tags get the values for the mode.
		/// It also decides whether the referenced-key field edtPesqChave opens, from the selected
		/// purpose and the CFOP code.
		/// </summary>
		private void Habilitado(bool SimNao)
		{
			Util.TrocaCor(cbxHora, SimNao);
			Util.TrocaCor(edtCPFCNPJ, SimNao);
			Util.TrocaCor(edtCidade, SimNao);
			Util.TrocaCor(edtUF_dest, SimNao);
			Util.TrocaCor(edtCFOPCod, SimNao);
			Util.TrocaCor(edtNatOper, SimNao);
			Util.TrocaCor(edtPesqProd, SimNao);
			Util.TrocaCor(edtQtd, SimNao);
			Util.TrocaCor(edtValor, SimNao);
			Util.TrocaCor(edtDesconto, SimNao);
			Util.TrocaCor(edtTotal, SimNao);
			// With freight type index 5 the transport fields stay closed even in edit mode; any
			// other index opens them only in edit mode, and browse mode always closes them.
			if (cbxTipFrete.SelectedIndex == 5)
			{
				HabiltCamposTransport(false, SimNao);
			}
			else if (cbxTipFrete.SelectedIndex != 5 && SimNao)
			{
				HabiltCamposTransport(true, SimNao);
			}
			else
			{
				HabiltCamposTransport(false, false);
			}

			Util.TrocaCor(edtInfoComple, SimNao);
			Util.TrocaCor(edtInfoFisco, SimNao);
			Util.TrocaCor(edtEmailDest, SimNao);
			Util.TrocaCor(edtDestFone, SimNao);
			Util.TrocaCor(edtBCICMS, SimNao);
			Util.TrocaCor(edtTDesconto, SimNao);
			Util.TrocaCor(edtValICMS, SimNao);
			Util.TrocaCor(edtFrete, SimNao);
			Util.TrocaCor(edtICMS_ST, SimNao);
			Util.TrocaCor(edtSeguro, SimNao);
			Util.TrocaCor(edtValICMS_ST, SimNao);
			Util.TrocaCor(edtOutrasDesp, SimNao);
			Util.TrocaCor(edtValorICMSDeson, SimNao);
			Util.TrocaCor(edtValIPI, SimNao);
			Util.TrocaCor(edtValTotProd, SimNao);
			Util.TrocaCor(edtValTotNota, SimNao);
			Util.TrocaCor(edtValTotII, SimNao);
			Util.TrocaCor(edtValTotPIS, SimNao);
			Util.TrocaCor(edtValTotCOFINS, SimNao);
			Util.TrocaCor(edtValTotCredICMS, SimNao);
			Util.TrocaCor(edtValTotTributos, SimNao);
			Util.TrocaCor(edtValRetPis, SimNao);
			Util.TrocaCor(edtValRetCofins, SimNao);
			Util.TrocaCor(edtValIRRF, SimNao);
			Util.TrocaCor(edtValRetIRRF, SimNao);
			Util.TrocaCor(edtValPrevSocial, SimNao);
			Util.TrocaCor(edtValRetPrevSocial, SimNao);
			Util.TrocaCor(edtValCSLL, SimNao);
			Util.TrocaCor(edtvFCPUFDest, SimNao);
			Util.TrocaCor(edtICMS_UF_Dest, SimNao);
			Util.TrocaCor(edtICMS_UF_Remet, SimNao);
			Util.TrocaCor(btnCalcDesctoGeral, SimNao);
			Util.TrocaCor(btnCalcFrete, SimNao);
			Util.TrocaCor(btnCalcSeguro, SimNao);
			Util.TrocaCor(btnCalcOutrasDesp, SimNao);
			Util.TrocaCor(btnCalcQtd, SimNao);
			Util.TrocaCor(btnCalcValor, SimNao);
			Util.TrocaCor(btnCalcDesconto, SimNao);
			Util.TrocaCor(btnTotal, SimNao);
			Util.TrocaCor(btnValorICMSDeson, SimNao);
			Util.TrocaCor(cbxIndFinal, SimNao);
			Util.TrocaCor(edtValorOrignal, SimNao);
			Util.TrocaCor(edtDescTitulo, SimNao);
			Util.TrocaCor(edtValLiq, SimNao);
			Util.TrocaCor(edtComissao, SimNao);
			Util.TrocaCor(edtRepresentante, SimNao);
			Util.TrocaCor(edtCliente, SimNao);
			Util.TrocaCor(edtValIPIDevol, SimNao);

			edtEmailDest.IsReadOnly = !SimNao;
			edtDestFone.IsReadOnly = !SimNao;
			edtBCICMS.IsReadOnly = !SimNao;
			edtTDesconto.IsReadOnly = !SimNao;
			edtValICMS.IsReadOnly = !SimNao;
			edtFrete.IsReadOnly = !SimNao;
			edtICMS_ST.IsReadOnly = !SimNao;
			edtSeguro.IsReadOnly = !SimNao;
			edtValICMS_ST.IsReadOnly = !SimNao;
			edtOutrasDesp.IsReadOnly = !SimNao;
			edtValorICMSDeson.IsReadOnly = !SimNao;
			edtValIPI.IsReadOnly = !SimNao;
			edtValTotProd.IsReadOnly = !SimNao;
			edtValTotNota.IsReadOnly = !SimNao;
			edtValTotII.IsReadOnly = !SimNao;
			edtValTotPIS.IsReadOnly = !SimNao;
			edtValTotCOFINS.IsReadOnly = !SimNao;
			edtValTotCredICMS.IsReadOnly = !SimNao;
			edtValTotTributos.IsReadOnly = !SimNao;
			edtValRetPis.IsReadOnly = !SimNao;
			edtValRetCofins.IsReadOnly = !SimNao;
			edtComissao.IsReadOnly = !SimNao;
			edtValIPIDevol.IsReadOnly = !SimNao;
			edtValIRRF.IsReadOnly = !SimNao;
			edtValRetIRRF.IsReadOnly = !SimNao;
			edtValPrevSocial.IsReadOnly = !SimNao;
			edtValRetPrevSocial.IsReadOnly = !SimNao;
			cbxIndFinal.IsReadOnly = !SimNao;
			edtValorOrignal.IsReadOnly = !SimNao;
			edtDescTitulo.IsReadOnly = !SimNao;
			edtValLiq.IsReadOnly = !SimNao;
			edtValCSLL.IsReadOnly = !SimNao;
			edtNatOper.IsReadOnly = !SimNao;
			edtvFCPUFDest.IsReadOnly = !SimNao;
			edtInfoComple.IsReadOnly = !SimNao;
			edtInfoFisco.IsReadOnly = !SimNao;

			// GridNFe takes the opposite state to the fields, so while editing the user cannot
			// pick another note from it.
			GridNFe.IsEnabled = !SimNao;

			// Only the Vencimento and R$ Valor columns of the installment grid follow the mode.
			// Matching is by header text, so a renamed header would leave its column untouched.
			foreach (var column in GridTitulo.Columns)
			{
				if (column.Header.Equals("Vencimento"))
				{
					column.IsReadOnly = !SimNao;
				}
				if (column.Header.Equals("R$ Valor"))
				{
					column.IsReadOnly = !SimNao;
				}
			}

			if (cbxTipoFinalidade.SelectedIndex != -1)
			{
				// The purpose code is the text before the first '-', trimmed; "4 - x" gives "4".
				// Text with no '-' yields the whole text as the code.
				string[] array = cbxTipoFinalidade.Text.Split('-');
				string item = array[0].Trim();

				// The key field opens only in edit mode and only when the purpose code or the
				// trimmed CFOP text is one of the listed values; every other case, and any case
				// with no purpose selected, locks it.
				if (item.Equals("2") || item.Equals("4") ||
					item.Equals("1.1") || item.Equals("1.4") || item.Equals("1.5") ||
					edtCFOPCod.Text.Trim().Equals("5124") || edtCFOPCod.Text.Trim().Equals("5125") ||
					edtCFOPCod.Text.Trim().Equals("6124") || edtCFOPCod.Text.Trim().Equals("6125") ||
					edtCFOPCod.Text.Trim().Equals("5902") || edtCFOPCod.Text.Trim().Equals("6902") ||
					edtCFOPCod.Text.Trim().Equals("5903") || edtCFOPCod.Text.Trim().Equals("6903") ||
					edtCFOPCod.Text.Trim().Equals("5925") || edtCFOPCod.Text.Trim().Equals("6925") ||
					edtCFOPCod.Text.Trim().Equals("5929") || edtCFOPCod.Text.Trim().Equals("6929"))
				{
					if (SimNao)
					{
						imgAddChave.Tag = "A";
						Util.TrocaCor(edtPesqChave, true);
						edtPesqChave.IsReadOnly = false;
					}
					else
					{
						imgAddChave.Tag = "D";
						Util.TrocaCor(edtPesqChave, false);
						edtPesqChave.IsReadOnly = true;
					}
				}
				else
				{
					imgAddChave.Tag = "D";
					Util.TrocaCor(edtPesqChave, false);
					edtPesqChave.IsReadOnly = true;
				}
			}
			else
			{
				imgAddChave.Tag = "D";
				Util.TrocaCor(edtPesqChave, false);
				edtPesqChave.IsReadOnly = true;
			}

			// Runs after the block above and can only open the field: with note type index 0 and
			// purpose index 2 in edit mode it overrides a lock set above. It never locks.
			if (cbxTipoNf.SelectedIndex == 0 && cbxTipoFinalidade.SelectedIndex == 2)
			{
				if (SimNao)
				{
					imgAddChave.Tag = "A";
					Util.TrocaCor(edtPesqChave, true);
					edtPesqChave.IsReadOnly = false;
				}
			}

			if (SimNao)
			{
				GridCliente.Visibility = Visibility.Visible;
				// In insert mode the registration type is reset to "C" on each enable; in edit
				// mode tipo_cadastro keeps the value btnEditar_Click copied from the note.
				if (InsertOuEdite.Equals("I"))
				{
					tipo_cadastro = "C";
				}
			}
			else
			{
				GridCliente.Visibility = Visibility.Hidden;
			}
    
			if (SimNao)
			{
				imgAdd.Tag = "D";
				imgEditar.Tag = "D";
				imgOk.Tag = "A";
				imgCancelar.Tag = "ED";
				imgAtualizar.Tag = "D";
				imgEmail.Tag = "D";
				imgAtuaEmail.Tag = "A";
				imgEnv.Tag = "D";
				imgRetirada.Tag = "A";
				imgEntrega.Tag = "A";
				// The representative button's Tag and tooltip depend on id_representante: above 0
				// offers removal, otherwise adding. id_representante must therefore be set before
				// this call for the right option to show.
				if (id_representante > 0)
				{
					imgAddExcluirRep.Tag = "EA";
					txtTipTitulo.Text = "Excluir Reperesentante";
					txtTipMsg.Text = "Excluir o Representante desta venda.";

				}
				else
				{
					imgAddExcluirRep.Tag = "AA";
					txtTipTitulo.Text = "Adicionar Reperesentante";
					txtTipMsg.Text = "Adicionar o Representante desta venda.";
				}
			}
			else
			{
				imgAdd.Tag = "A";
				imgEditar.Tag = "A";
				imgOk.Tag = "D";
				imgCancelar.Tag = "EA";
				imgAtualizar.Tag = "A";
				imgRetirada.Tag = "D";
				imgEntrega.Tag = "D";
				imgAtuaEmail.Tag = "D";
				if (id_representante > 0)
				{
					imgAddExcluirRep.Tag = "ED";
					txtTipTitulo.Text = "Excluir Reperesentante";
					txtTipMsg.Text = "Excluir o Representante desta venda.";

				}
				else
				{
					imgAddExcluirRep.Tag = "AD";
					txtTipTitulo.Text = "Adicionar Reperesentante";
					txtTipMsg.Text = "Adicionar o Representante desta venda.";
				}
			}
		}
		/// <summary>
		/// Builds a SOAP 1.2 envelope for a service-status query in a MemoryStream and returns it
		/// as a string. The header carries cUF and the data version; the body carries consStatServ
		/// with tpAmb, the same cUF and xServ "STATUS". ambiente is written with ToString, so 1
		/// becomes "1". WriteStartDocument puts an XML declaration first.
		/// </summary>
		public string soapXmlStatusServico(string cUF, int ambiente)
		{
			// Montagem do corpo da mensagem soap.
			string str = string.Empty;
			MemoryStream memoryStream = new MemoryStream();

			using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
			{
				XmlTextWriter xmlTextWriter2 = xmlTextWriter;
				xmlTextWriter2.WriteStartDocument();
				xmlTextWriter2.WriteStartElement("soap", "Envelope", "http://www.w3.org/2003/05/soap-envelope");
				xmlTextWriter2.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
				xmlTextWriter2.WriteAttributeString("xmlns", "xsd", null, "http://www.w3.org/2001/XMLSchema");

				// Cabeçalho da mensagem
				xmlTextWriter2.WriteStartElement("soap", "Header", "http://www.w3.org/2003/05/soap-envelope");
				{
					xmlTextWriter2.WriteStartElement("nfeCabecMsg");
					xmlTextWriter2.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2");
					{
						xmlTextWriter2.WriteElementString("cUF", cUF);
						xmlTextWriter2.WriteElementString("versaoDados", "3.10");
					}
					// Fecha a tag nfeCabecMsg
					xmlTextWriter2.WriteEndElement();
				}
				// Fecha a tag do cabeçalho
				xmlTextWriter2.WriteEndElement();

				// Corpo da mensagem
				xmlTextWriter2.WriteStartElement("soap", "Body", "http://www.w3.org/2003/05/soap-envelope");
				{
					xmlTextWriter2.WriteStartElement("nfeDadosMsg");
					xmlTextWriter2.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico2");
					{
						xmlTextWriter2.WriteStartElement("consStatServ");
						xmlTextWriter2.WriteAttributeString("xmlns", "http://www.portalfiscal.inf.br/nfe");
						xmlTextWriter2.WriteAttributeString("versao", "3.10");
						{
							xmlTextWriter2.WriteElementString("tpAmb", ambiente.ToString());
							xmlTextWriter2.WriteElementString("cUF", cUF);
							xmlTextWriter2.WriteElementString("xServ", "STATUS");
						}
						// Fecha a tag consStatServ
						xmlTextWriter2.WriteEndElement();
					}
					// Fecha a tag nfeDadosMsg
					xmlTextWriter2.WriteEndElement();
				}
				// Fecha a tag do corpo da mensagem
				xmlTextWriter2.WriteEndElement();
				// Fecha o documento
				xmlTextWriter2.WriteEndDocument();
				xmlTextWriter2.Flush();
				xmlTextWriter2.Flush();

				// Writing leaves the stream position at its end, so the Seek back to 0 is needed
				// or ReadToEnd would return an empty string. The read sits inside the using block,
				// before the writer is disposed and closes the stream.
				StreamReader streamReader = new StreamReader(memoryStream, Encoding.UTF8, true);
				memoryStream.Seek(0L, SeekOrigin.Begin);
				str += streamReader.ReadToEnd();
			}
			return str;
		}
		/// <summary>
		/// Starts a new note only when no add or edit is open. It sets insert mode, clears and
		/// enables the form, and sets id_nfe and id_destinatario to 0 so no earlier note's ids
		/// remain. After the clear, only the situation and edtNatOper (from NatOp) get starting
		/// text.
		/// </summary>
		private async void btnAdd_Click(object sender, RoutedEventArgs e)
		{
			if (!Habilit)
			{

				Habilit = true;
				InsertOuEdite = "I";
				tipo_cadastro = "C";
				await LimpaCampos();
				Habilitado(true);

				TipTitulo.Text = "Novo Cadastro";
				TipDetalhe.Text = "Clique aqui para adicionar um novo cadastro.";

				TipTilCancelar.Text = "Cancelar Ação\r\n";
				TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
				imgAdd.Tag = "D";
				imgCancelar.Tag = "CA";
				imgAddProd.Tag = "A";
				imgSituacao.Tag = "D";
				id_nfe = 0;
				id_destinatario = 0;
				edtSituacao.Text = "Em Digitação";
				// ListRepresentanteDoCliente may be null before any client was chosen, hence the
				// check.
				if (s_Repre.ListRepresentanteDoCliente != null) s_Repre.ListRepresentanteDoCliente.Clear();

				edtNatOper.Text = NatOp;
			}
		}
		/// <summary>
		/// Opens the selected note for editing. It returns silently when the edit button's Tag is
		/// "D" or the selection is not a classNFeCabecalho, and refuses notes of the DANFE_NFCe
		/// model with a message. Otherwise it copies tipo_cadastro from the note, enters edit mode,
		/// enables the form and awaits DadosGridNFe to load the fields.
		/// </summary>
		private async void btnEditar_Click(object sender, RoutedEventArgs e)
		{
			if (imgEditar.Tag.Equals("D")) return;
			object selectedItem = GridNFe.SelectedItem;
			EvreVik.ViewModel.classNFeCabecalho classNFeCab = selectedItem as EvreVik.ViewModel.classNFeCabecalho;
			if (classNFeCab == null) return;

			if (!Habilit)
			{

				if (GridNFe.SelectedIndex == -1)
				{
					MessageBox.Show("Selecione um registro na tabela ao lado para poder Editar", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
					return;
				}
				else
				{
					if (classNFeCab.modelo == (int)sql_Insert.classModeloDanfe.Modelo.DANFE_NFCe)
					{
						MessageBox.Show("Não é possível editar um cupom fiscal!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
						return;
					}
				}

				tipo_cadastro = classNFeCab.tipo_cadastro;
				InsertOuEdite = "E";
				Habilit = true;
				Habilitado(true);

				await DadosGridNFe();

				// When myErros holds any items after loading, BuscaMeuCadastro is called.
				if (myErros.Items.Count > 0)
					BuscaMeuCadastro();

				TipTilCancelar.Text = "Cancelar Ação\r\n";
				TipDetalheCalcelar.Text = "Cancelar esta ação neste cadastro, as alterações feitas não serão salvas.";
				imgAdd.Tag = "D";
				imgCancelar.Tag = "CA";
				imgAddProd.Tag = "A";
				imgEditar.Tag = "D";
			}
		}
		/// <summary>
		/// Saves the open add or edit in this order: hide the key list, run Verificacoes, require
		/// the volume panel to be saved, recalculate with rTotais, then write by mode. After a
		/// successful insert, id_nfe is read back as the highest id through SelectMaxID so
		/// FinalizaInsertEdit can reselect the new row. A failed step returns while still in edit
		/// mode, so the user can correct the data and press OK again.
		/// </summary>
		private async void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (!Habilit) return;
			if (OpenListaChave.IsVisible) OpenListaChave.Visibility = Visibility.Hidden;

			if (!await Verificacoes())
				return;

			// With the volume panel open and its OK still active, saving stops and tab 1 of both
			// tab controls is selected so the volumes are saved first.
			if (PainelVolume.IsVisible && imgOkVolume.Tag.Equals("A"))
			{
				MessageBox.Show("Salve seu trabalho na aba Transporte/Info. Volume!", "SSL - Info", MessageBoxButton.OK, MessageBoxImage.Information);
				TabControlPoduto.SelectedIndex = 1;
				TabInfoTransport.SelectedIndex = 1;
				return;
			}

			await rTotais();

			switch (InsertOuEdite)
			{
				case "I":
					if (!await Gravar())
						return;
					id_nfe = await s_NfeCab.SelectMaxID(StrConn);
					break;
				case "E":
					if (!await Editar())
					{
						return;
					}
					else
					{
						// After a successful edit the user is asked whether to recalculate
						// installments, unless there are none. With exactly one installment whose
						// metodpag_nfe is "90", it finishes at once without asking.
						if (s_Duplicata.ListDuplicataNFe != null && s_Duplicata.ListDuplicataNFe.Count > 0)
						{
							if (s_Duplicata.ListDuplicataNFe.Count == 1)
							{
								foreach (var item in s_Duplicata.ListDuplicataNFe)
								{
									if (item.metodpag_nfe.Equals("90"))
									{
										FinalizaInsertEdit();
										return;
									}
								}
							}

							MessageBoxResult result = MessageBox.Show("Deseja recalcular os valores das duplicatas desse Título?", "SSL - Info", MessageBoxButton.YesNo, MessageBoxImage.Question);
							// Only Yes runs ReCALCULAR_Titulo; any other answer keeps the
							// installments as they are and continues to FinalizaInsertEdit.
							switch (result)
							{
								case MessageBoxResult.Yes:
									await ReCALCULAR_Titulo();
									break;
								case MessageBoxResult.Cancel:
									break;
							}
						}
					}
					break;
			}

			FinalizaInsertEdit();
		}
		/// <summary>
		/// Leaves edit mode and refreshes: clears InsertOuEdite and Habilit, locks the form,
		/// reloads the note headers into s_NfeCab, rebinds GridNFe, reloads fields with
		/// DadosGridNFe, then reselects the row matching the saved id and hides the volume panel.
		/// Being async void, its callers continue without waiting for the reload.
		/// </summary>
		private async void FinalizaInsertEdit()
		{
			string NNFiscal = edtNNFiscal.Text;
			InsertOuEdite = "";
			Habilit = false;
			Habilitado(false);
			// id_nfe is captured before the reload and DadosGridNFe, so the row can still be found
			// afterwards.
			int GuardaID = id_nfe;
			await s_NfeCab.ListaNFeCab(StrConn,"","");
			foreach (EvreVik.ViewModel.classNFeCabecalho item in s_NfeCab.ListNFeCab)
			{
				// When the app's tpamb is 1 and a loaded note has tpamb 2 with status T or D, the
				// item is shown as status D with number 0 and an empty key, and the table rows
				// with tpamb = 2 get a null num_nfe and chave_nfe and status D.
				if (tpamb == 1 && item.tpamb == 2 && (item.status== "T"|| item.status == "D"))
				{
					item.status = "D";
					item.num_nfe = 0;
					item.chave_nfe = "";
					await Update.ExcSql(SharedVariables.apps.StrConn, "update nfe_cabecalho set num_nfe = null, chave_nfe = NULL, status = 'D' WHERE tpamb = 2");
				}
			}
			GridNFe.ItemsSource = s_NfeCab.ListNFeCab;
			await DadosGridNFe();

			try
			{
				// When no row has id GuardaID, for example an id of 0, the loop ends with nothing
				// selected. Any exception here is written to the console, passed to
				// email.EnviaErro and shown in a message box.
				foreach (EvreVik.ViewModel.classNFeCabecalho row in GridNFe.ItemsSource)
				{
					if (row.id == GuardaID)
					{
						GridNFe.SelectedItem = row;
						GridNFe.ScrollIntoView(row);
						GridNFe.Focus();
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				email.EnviaErro("NFE - FinalizaInsertEdit()", ex.ToString());
				MessageBox.Show(ex.ToString());
			}
			// The volume panel is hidden whether or not a row was found or an error occurred.
			PainelVolume.Visibility = Visibility.Hidden;

		}
	}
}
