using System;
using System.IO;
using System.Xml.Linq;
using EvreVik.Functions;
using EvreVik.NFe;
using Xunit;

namespace EvreVik.Tests.Fiscal
{
    /// <summary>
    /// Reading a supplier's authorized NF-e and the authority's replies through the program's
    /// XElement.Deserialize&lt;T&gt; (NFe/TransmiteXML.cs) into its own classes.
    /// </summary>
    public class NFeXmlLeituraTests
    {
        private static XElement Xml(string arquivo) =>
            XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", arquivo));

        [Fact]
        public void SupplierInvoiceGivesItemsTaxesTotalsAndInstalments()
        {
            nfeProc nota = Xml("nfeProc_2itens.xml").Deserialize<nfeProc>();
            var inf = nota.NFe.infNFe;

            Assert.Equal("NFe35240311222333000181550010000012341123456781", inf.Id);
            Assert.Equal("1234", inf.ide.nNF);
            Assert.Equal("1", inf.ide.serie);
            Assert.Equal("11222333000181", inf.emit.CNPJ);
            Assert.Equal(3550308, inf.emit.enderEmit.cMun);
            Assert.Equal(3, inf.emit.CRT);
            Assert.Equal("22333444000181", inf.dest.CNPJ);

            Assert.Equal(2, inf.det.Length);
            var item1 = inf.det[0];
            Assert.Equal(1, item1.nItem);
            Assert.Equal("PRD-001", item1.prod.cProd);
            Assert.Equal(100m, item1.prod.qCom);
            Assert.Equal(2.5m, item1.prod.vUnCom);
            Assert.Equal(250m, item1.prod.vProd);
            Assert.Equal("L2024A", item1.prod.rastro.nLote);
            Assert.Equal(new DateTime(2026, 1, 10), item1.prod.rastro.dVal);
            Assert.Equal(45m, item1.imposto.ICMS.ICMS00.vICMS);
            Assert.Null(item1.imposto.ICMS.ICMS10);
            Assert.Equal(12.50m, item1.imposto.IPI.IPITrib.vIPI);
            Assert.Equal(4.13m, item1.imposto.PIS.PISAliq.vPIS);
            Assert.Equal(19m, item1.imposto.COFINS.COFINSAliq.vCOFINS);

            var item2 = inf.det[1];
            Assert.Equal("PRD-002", item2.prod.cProd);
            Assert.Equal("1000100", item2.prod.CEST);
            Assert.Equal("5401", item2.prod.CFOP);
            Assert.Equal(27m, item2.imposto.ICMS.ICMS10.vICMS);
            Assert.Equal(210m, item2.imposto.ICMS.ICMS10.vBCST);
            Assert.Equal(40m, item2.imposto.ICMS.ICMS10.pMVAST);
            Assert.Equal(10.80m, item2.imposto.ICMS.ICMS10.vICMSST);
            Assert.Null(item2.imposto.IPI.IPITrib);
            Assert.Equal("53", item2.imposto.IPI.IPINT.CST);
            Assert.Equal("04", item2.imposto.PIS.PISNT.CST);

            var tot = inf.total.ICMSTot;
            Assert.Equal(400m, tot.vProd);
            Assert.Equal(72m, tot.vICMS);
            Assert.Equal(10.80m, tot.vST);
            Assert.Equal(12.50m, tot.vIPI);
            Assert.Equal(423.30m, tot.vNF);

            Assert.Equal(2, inf.cobr.dup.Length);
            Assert.Equal("002", inf.cobr.dup[1].nDup);
            Assert.Equal(new DateTime(2024, 5, 15), inf.cobr.dup[1].dVenc);
            Assert.Equal(211.65m, inf.cobr.dup[1].vDup);

            Assert.Equal(100, nota.protNFe.infProt.cStat);
            Assert.Equal("135240000012345", nota.protNFe.infProt.nProt);
        }

        [Fact]
        public void AuthorizationAndCancellationRepliesAreRead()
        {
            var prot = Xml("protNFe_autorizado.xml").Deserialize<EvreVik.NFe.ViewModel.protNFe>().infProt;
            Assert.Equal(100, prot.cStat);
            Assert.Equal("135240000012345", prot.nProt);
            Assert.Equal("Autorizado o uso da NF-e", prot.xMotivo);
            Assert.Equal("VEVTVEUtRElHRVNULVNFTS1WQUxPUj0=", prot.digVal);
            Assert.Equal(DateTimeOffset.Parse("2024-03-15T10:31:05-03:00").LocalDateTime, prot.dhRecbto);

            var evento = Xml("retEvento_cancelamento.xml").Deserialize<retEvento>().infEvento;
            Assert.Equal(135, evento.cStat);
            Assert.Equal("135240000054321", evento.nProt);
            Assert.Equal("Evento registrado e vinculado a NF-e", evento.xMotivo);
            Assert.Equal(DateTimeOffset.Parse("2024-03-16T09:00:00-03:00").LocalDateTime, evento.dhRegEvento);
        }

        [Fact]
        public void RejectionReasonKeepsItsAccents()
        {
            XNamespace nfe = "http://www.portalfiscal.inf.br/nfe";
            var resposta = new XElement(nfe + "protNFe", new XAttribute("versao", "4.00"),
                new XElement(nfe + "infProt",
                    new XElement(nfe + "cStat", "539"),
                    new XElement(nfe + "xMotivo", "Rejeição: Duplicidade de NF-e, com diferença na Chave de Acesso")));

            var lido = resposta.Deserialize<EvreVik.NFe.ViewModel.protNFe>();
            var prot = lido.infProt;

            Assert.Equal(539, prot.cStat);
            Assert.Equal("Rejeição: Duplicidade de NF-e, com diferença na Chave de Acesso", prot.xMotivo);
            // Written back through Serialize, the reason keeps its accents too.
            Assert.Equal(prot.xMotivo, lido.Serialize<EvreVik.NFe.ViewModel.protNFe>().Deserialize<EvreVik.NFe.ViewModel.protNFe>().infProt.xMotivo);
        }
    }
}
