/*
 * Defines pdv_caixas as a typed record with id, number, uid and description. RowPDVCAIXA holds the
 * same four fields as strings, wrapped in RootPDVCAIXA's rows array.
 */
namespace EvreVik.ViewModel
{
    public class pdv_caixas
    {
        public int id { set; get; }
        public int num_caixa { set; get; }
        public string uid_caixa { set; get; }
        public string descricao { set; get; }
        public pdv_caixas(
            int id,
            int num_caixa,
            string uid_caixa,
            string descricao)
        {
            this.id = id;
            this.num_caixa = num_caixa;
            this.uid_caixa = uid_caixa;
            this.descricao = descricao;
        }
    }
    /// <summary>
    /// Only holds the rows array; nothing here converts RowPDVCAIXA strings into pdv_caixas values.
    /// </summary>
    public class RootPDVCAIXA
    {
        public RowPDVCAIXA[] rows { set; get; }
    }

    public class RowPDVCAIXA
    {
        public string id { set; get; }
        public string num_caixa { set; get; }
        public string uid_caixa { set; get; }
        public string descricao { set; get; }

    }

}
