using System;
using Xunit;

namespace EvreVik.Tests.Fiscal
{
    [Collection("Banco")]
    public class XMLContadorTests
    {
        private readonly Banco banco;

        public XMLContadorTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        // A month whose second issued note has no stored XML can't be exported whole: the read
        // gives null, so the export stops instead of zipping the first note alone as if complete.
        [Fact]
        public void IssuedXmlReadGivesNullWhenANoteOfTheMonthHasNoXml()
        {
            foreach (string xml in new[] { "'<NFe/>'::bytea", "NULL" })
            {
                int id_nf = Convert.ToInt32(banco.Valor("insert into nfe_cabecalho (modelo, chave_nfe) values (55, 'CONTADOR" + xml.Length + "') returning id"));
                banco.Executar("insert into nfe_xml_saida (data_emisao, id_nf, xml) values ('2031-03-10', " + id_nf + ", " + xml + ")");
            }

            Assert.Null(new EvreVik.Selects.SelectXMLContador().SelectByteXMLSaida(banco.StrConn, "03", "2031"));
        }
    }
}
