using System.Windows;
using NFe_Core.XSD_2_0;
using SharedVariables;
using NFe_View.Classes;

namespace EvreVik
{  
    public partial class ImportNFe : Window
    {
      
    }
}
