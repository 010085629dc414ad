/*
 * Signs an XML document with an X.509 certificate taken from the current user's or the local
 * machine's personal store, and writes the signed XML to a file. The signature is an enveloped
 * XML-DSig signature over one uniquely named element. Assinar does all the work and returns a
 * status code, leaving a message in msgResultado and the loaded document in XMLDoc. The three
 * properties only read that shared state, so they reflect the most recent call. Codes are 0 for
 * success, 1 for a certificate access error, 2 when no matching certificate is found, 3 for
 * unparsable XML, 4 and 5 for a missing or repeated tag, and 7 for a signing or writing failure.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace EvreVik.NFe
{

    /// <summary>
    /// Classe para assinatura digital do arquivo XML
    /// Requisito necessario para envio de notas, atraves da nova versao do sefaz.net
    /// </summary>
    /// <returns>retorno inteiro, se for 0 certificado ok, caso contrario pega a mensagem</returns>
    public class AssinaturaDigital
    {
        #region Atributos

        private string msgResultado; //Resultado de mensagem de saida para recebimento do classe
        /// <summary>
        /// Replaced only once a certificate has been found, so after codes 1 or 2 it still holds
        /// the previous call's document, or null.
        /// </summary>
        private XmlDocument XMLDoc;

        #endregion


		/// <summary>
		/// RefUri is a tag name, not a URI: it selects the element to sign and, through a fixed
		/// list below, the element that receives the signature. The certificate argument is used
		/// only for its Subject string; the key actually used comes from the store copy with that
		/// subject.
		/// </summary>
		public int Assinar(string XMLString, string RefUri, X509Certificate2 X509Cert, string CHAVE, string Caminho)
		{
			int Retorno = 0;
			msgResultado = "Assinatura realizada com sucesso";

			try
			{
				string CertX509 = "";

				// With a null certificate the subject stays empty, and the store searches below
				// compare against an empty subject.
				if (X509Cert != null)
				{
					CertX509 = X509Cert.Subject.ToString();
				}

				X509Certificate2 X509Cert2 = new X509Certificate2();
				X509Store Store = null;

				X509Store Store1 = new X509Store(StoreName.My, StoreLocation.CurrentUser);
				X509Store Store2 = new X509Store(StoreName.My, StoreLocation.LocalMachine);

				Store1.Open(OpenFlags.OpenExistingOnly);
				Store2.Open(OpenFlags.OpenExistingOnly);

				foreach (X509Certificate2 y in Store1.Certificates)
				{
					if (y.Subject.Equals(CertX509))
					{
						Store = Store1;
						break;
					}
				}

				// The machine store is searched after the user store and overrides it, so when
				// both hold the subject the local-machine store is used. If neither does, Store
				// stays null and the exception on the next line ends up as code 1.
				foreach (X509Certificate2 y in Store2.Certificates)
				{
					if (y.Subject.Equals(CertX509))
					{
						Store = Store2;
						break;
					}
				}

				X509Certificate2Collection collection = Store.Certificates;
				X509Certificate2Collection collection1 = collection.Find(X509FindType.FindBySubjectDistinguishedName, CertX509, false);

				if (collection1.Count == 0)
				{
					Retorno = 2;
					msgResultado = "Problemas no certificado digital";
				}
				else
				{
					X509Cert2 = collection1[0];
					string x = X509Cert2.GetKeyAlgorithm().ToString();

					XMLDoc = new XmlDocument();
					// Whitespace-only nodes are dropped on load, which changes the canonical text
					// that gets digested.
					XMLDoc.PreserveWhitespace = false;

					try
					{

						// The Replace calls strip the two-character text sequences backslash-n,
						// backslash-t and backslash-r, not real line breaks.
						XMLDoc.LoadXml(XMLString.Replace("\\n", "").Replace("\\t", "").Replace("\\r", ""));

						int node = XMLDoc.GetElementsByTagName(RefUri).Count;

						if (node == 0)
						{
							Retorno = 4;
							msgResultado = "A tag de assinatura " + RefUri.Trim() + " inexiste";
						}
						else
						{
							if (node > 1)
							{
								Retorno = 5;
								msgResultado = "A tag de assinatura " + RefUri.Trim() + " não é unica";
							}
							else
							{
								try
								{
									SignedXml signedXml = new SignedXml(XMLDoc);
									signedXml.SigningKey = X509Cert2.PrivateKey;

									Reference reference = new Reference();

									// An empty URI references the whole document. If the element
									// carries an Id attribute, the reference becomes a fragment
									// instead: Id="NFe123" gives "#NFe123".
									reference.Uri = String.Empty;

									XmlAttributeCollection _Uri = XMLDoc.GetElementsByTagName(RefUri).Item(0).Attributes;
									foreach (XmlAttribute _atributo in _Uri)
									{
										if (_atributo.Name == "Id")
											reference.Uri = "#" + _atributo.InnerText;
									}
									// The enveloped transform keeps the Signature element out of
									// the digest, which matters because the signature is appended
									// into this same document below.
									XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
									reference.AddTransform(env);

                                    XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                                    reference.AddTransform(c14);
                                    
                                    signedXml.AddReference(reference);

                                    KeyInfo keyInfo = new KeyInfo();
									// The condition reduces to RefUri being infNFSe,
									// pedidoNFSePDF, pedidoStatusLote, pedCancelaNFSe or
									// pedidoNFSe. Those tags get X509Data with both the
									// certificate and its subject name; every other tag gets the
									// certificate alone.
									if (!(!RefUri.Equals("infNFSe") &&
										!RefUri.Equals("pedidoNFSePDF") &&
										!RefUri.Equals("pedidoStatusLote") &&
										!RefUri.Equals("pedCancelaNFSe")) ||
										RefUri.Equals("pedidoNFSe"))
									{
										KeyInfoX509Data keyInfoData = new KeyInfoX509Data();

										keyInfoData.AddCertificate(X509Cert2);
										keyInfoData.AddSubjectName(X509Cert2.SubjectName.Name);

										keyInfo.AddClause(keyInfoData);
									}
									else
									{
										keyInfo.AddClause(new KeyInfoX509Data(X509Cert2));
									}

									signedXml.KeyInfo = keyInfo;

									// The signature is computed before it is inserted, so the
									// digest is taken over the document without it.
									signedXml.ComputeSignature();
									XmlElement xmlDigitalSignature = signedXml.GetXml();

									// infNFSe places the signature in envioLote, infEvento in
									// evento, and infNFe in NFe. The other listed tags place it in
									// the element of the same name. For any other RefUri nothing
									// is appended, no file is written and 7 is returned.
									if (RefUri.Equals("infNFSe"))
									{
										XmlNodeList nList = XMLDoc.GetElementsByTagName("envioLote");
										XMLDoc.PreserveWhitespace = false;
										nList[0].AppendChild(xmlDigitalSignature);
									}
									else
									{
										if (RefUri.Equals("pedidoNFSePDF"))
										{
											XmlNodeList nList = XMLDoc.GetElementsByTagName("pedidoNFSePDF");
											XMLDoc.PreserveWhitespace = false;
											nList[0].AppendChild(xmlDigitalSignature);
										}
										else
										{
											if (RefUri.Equals("pedidoLoteNFSe"))
											{
												XmlNodeList nList = XMLDoc.GetElementsByTagName("pedidoLoteNFSe");
												XMLDoc.PreserveWhitespace = false;
												nList[0].AppendChild(xmlDigitalSignature);
											}
											else
											{
												if (RefUri.Equals("pedidoStatusLote"))
												{
													XmlNodeList nList = XMLDoc.GetElementsByTagName("pedidoStatusLote");
													XMLDoc.PreserveWhitespace = false;
													nList[0].AppendChild(xmlDigitalSignature);
												}
												else
												{
													if (RefUri.Equals("pedCancelaNFSe"))
													{
														XmlNodeList nList = XMLDoc.GetElementsByTagName("pedCancelaNFSe");
														XMLDoc.PreserveWhitespace = false;
														nList[0].AppendChild(xmlDigitalSignature);
													}
													else
													{
														if (RefUri.Equals("pedidoNFSe"))
														{
															XmlNodeList nList = XMLDoc.GetElementsByTagName("pedidoNFSe");
															XMLDoc.PreserveWhitespace = false;
															nList[0].AppendChild(xmlDigitalSignature);
														}
														else
														{
															if (RefUri.Equals("infEvento"))
															{
																XmlNodeList nList = XMLDoc.GetElementsByTagName("evento");
																XMLDoc.PreserveWhitespace = false;
																nList[0].AppendChild(xmlDigitalSignature);
															}
															else
															{
																if (RefUri.Equals("infNFe"))
																{
																	XmlNodeList nList = XMLDoc.GetElementsByTagName("NFe");
																	XMLDoc.PreserveWhitespace = false;
																	nList[0].AppendChild(xmlDigitalSignature);
																}
																else
																{
																	throw new Exception("A tag de assinatura " + RefUri.Trim() + " não é suportada");
																}
															}
														}
													}
												}
											}
										}
									}

                                    // The file is written only after a signature was appended.
                                    // File.CreateText overwrites an existing file at Caminho, and
                                    // any IO error here is reported as code 7.
                                    StreamWriter SW_SW = File.CreateText(Caminho);
                                    SW_SW.Write(XMLDoc.InnerXml);
                                    SW_SW.Close();

                                }
                                catch (Exception ex)
								{
									Retorno = 7;
									msgResultado = "Erro: Ao assinar o documento - " + ex.Message;
								}
							}
						}
					}
					catch (Exception ex)
					{
						// This catch sees only LoadXml and the tag counts, because failures inside
						// the signing block are already caught as code 7.
						Retorno = 3;
						msgResultado = "Erro: XML mal formado - " + ex.Message;
					}
				}
			}
			catch (Exception ex)
			{
				Retorno = 1;
				// Reached for store-opening errors and for a null Store when no store matched the
				// subject.
				msgResultado = "Erro: Problema ao acessar o certificado digital" + ex.Message;
			}

			return Retorno;
		}


		/// <summary>
		/// Exposes the shared document, which carries the appended signature only when the last
		/// Assinar returned 0.
		/// </summary>
		public XmlDocument XMLDocAssinado
        {
            get { return XMLDoc; }
        }


        /// <summary>
        /// Serializes the shared XMLDoc, so it holds nothing to read before Assinar has loaded a
        /// document.
        /// </summary>
        public string XMLStringAssinado
        {
            get { return XMLDoc.OuterXml; }
        }


        public string mensagemResultado
        {
            get { return msgResultado; }
        }

    }

 }
