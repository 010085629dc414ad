using System.Windows.Threading;

namespace EvreVik
{
    public partial class cad_produto
    {
        /// <summary>
        /// The timer the web version uses to restore the product about two seconds after the
        /// window is built (cad_produto.Inicializa.cs). It stood in cad_produto.xaml.cs among the
        /// repeated control fields, which stay out of the build; it is the one member of that file
        /// that cad_produto.Layout.cs does not declare.
        /// </summary>
        private DispatcherTimer delayRestaurar;
    }
}
