using Xunit;

namespace EvreVik.Tests.ViewModel
{
    public class SharedVariablesTests
    {
        /// <summary>
        /// The start calls methods on these before any branch has set them: ConfiguraçoesBanco's
        /// constructor (TipoVersao.Equals, when the database window opens before the licence
        /// check), BuscaConfigSQLite with no preferred connection (myCNPJ.Equals), BuscaLicenca and
        /// OcultaTelaPorRamoAtividade (RamoAtividade.Equals) and the maker's web-service calls
        /// (UrlWebService.ToString). A null there throws and ends the start.
        /// </summary>
        [Fact]
        public void StringSettingsTheStartCallsMethodsOnAreNeverNull()
        {
            foreach (string valor in new[] { SharedVariables.apps.TipoVersao, SharedVariables.apps.myCNPJ,
                                             SharedVariables.apps.RamoAtividade, SharedVariables.apps.UrlWebService })
            {
                Assert.NotNull(valor);
            }
        }
    }
}
