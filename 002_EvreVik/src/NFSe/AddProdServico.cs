/*
 * Each instance creates an SSL mail sender, select helpers for tax rules, central taxes, products,
 * NFe data and IPI CST codes, and a reference to the running App.
 */
using EvreVik;
using EvreVik.Email;
using EvreVik.Selects;

namespace EvreVik.NFSe
{
    public class AddProdServico
    {
        EnviaEmailSSL email = new EnviaEmailSSL();
        SelectRegraTribICMS s_RegraTrib = new SelectRegraTribICMS();
        SelectCentral_Imposto s_CentralImposto = new SelectCentral_Imposto();
        SelectProduto s_produto = new SelectProduto();
        SelectAuxNFe s_AuxNFe = new SelectAuxNFe();
        SelectCST_IPI s_CST_IPI = new SelectCST_IPI();
        App app = System.Windows.Application.Current as App;
        public AddProdServico()
        {

        }

    }
}
