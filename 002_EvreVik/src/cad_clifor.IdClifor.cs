namespace EvreVik
{
    public partial class cad_clifor
    {
        /// <summary>
        /// The id of the record on screen (-1 for the own company). It stood in cad_clifor.xaml.cs
        /// among the hand copies of the control fields, which stay out of the build now that
        /// cad_clifor.xaml generates them; this is the one member of that file that is not
        /// generated.
        /// </summary>
        int id_clifor = 0;
    }
}
