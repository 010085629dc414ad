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

        // The program writes and filters dates as day.month.year texts; on a date error it checks
        // the style with VerificaFormatoDaData and, when it is not ISO, DMY, alters the database
        // and asks for a restart. A new database is already in that style.
        [Fact]
        public void NewDatabaseIsInTheProgramsDateStyle()
        {
            Assert.Equal("ISO, DMY", new ClassControles().VerificaFormatoDaData());
        }
    }
}
