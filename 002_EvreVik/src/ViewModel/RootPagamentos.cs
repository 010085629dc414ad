/*
 * Matches a payload with a rows array of payments in which every field, even vdup and
 * data_vencimento, is kept as a string.
 */
namespace EvreVik.ViewModel
{
    public class RootPagamentos
    {
        public RowPagamentos[] rows { get; set; }
    }

    public class RowPagamentos
    {
        public string id { get; set; }
        public string ndup { get; set; }
        public string metodpag_nfe { get; set; }
        public string vdup { get; set; }
        public string data_vencimento { get; set; }
        public string id_banco_contas { get; set; }
    }
}
