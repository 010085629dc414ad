using System.Threading.Tasks;
using EvreVik.Selects;
using Xunit;

namespace EvreVik.Tests.Fiscal
{
    /// <summary>
    /// The item detail window asks SelectAuxNFe.CalcularST whether the item's CFOP carries ICMS ST,
    /// from the CFOP table zallenix.sql seeds: only the codes where the issuer is the substitute
    /// ("contribuinte substituto") do.
    /// </summary>
    [Collection("Banco")]
    public class CfopTests
    {
        public CfopTests(Banco banco)
        {
            SharedVariables.apps.StrConn = banco.StrConn;
            SharedVariables.apps.VersaoWeb = false;
        }

        [Fact]
        public async Task OnlyTheSubstituteTaxpayersCfopCarriesST()
        {
            var s = new SelectAuxNFe();
            Assert.True(await s.CalcularST(SharedVariables.apps.StrConn, "5401"));
            Assert.True(await s.CalcularST(SharedVariables.apps.StrConn, "6403"));
            Assert.False(await s.CalcularST(SharedVariables.apps.StrConn, "5405"));
            Assert.False(await s.CalcularST(SharedVariables.apps.StrConn, "5102"));
        }
    }
}
