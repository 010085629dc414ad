using System.Windows;
using SharedVariables;

namespace EvreVik
{  
    public partial class ImportNFe : Window
    {
      
    }
}
