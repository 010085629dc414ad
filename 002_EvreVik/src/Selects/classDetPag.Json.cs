/*
 * Plain data shapes: a root holding an array of rows, each carrying five fields kept as raw
 * strings.
 */
namespace EvreVik.Selects
{
    public class RootDetPag
    {
        public RowDetPag[] rows { get; set; }
    }

    public class RowDetPag
    {
        public string metodpag_nfe { get; set; }
        public string vdup { get; set; }
        public string pdv_vlr_recebido { get; set; }
        public string indpag { get; set; }
        public string xpag { get; set; }
    }
}
