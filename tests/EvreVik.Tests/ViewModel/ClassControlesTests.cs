using ViewModel;
using Xunit;

namespace EvreVik.Tests.ViewModel
{
    [Collection("Banco")]
    public class ClassControlesTests
    {
        private readonly Banco banco;

        public ClassControlesTests(Banco banco)
        {
            this.banco = banco;
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        [Fact]
        public async System.Threading.Tasks.Task LicenceCountIsStoredOnTheVersionRow()
        {
            Assert.True(await new ClassControles().AtualizaNumeroLicencas(3));

            Assert.Equal((short)3, banco.Valor("select qtd_maq from aux_zallenix where id = 1"));
        }
    }
}
