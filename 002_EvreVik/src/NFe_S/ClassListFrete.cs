namespace EvreVik.NFe_S
{
    /// <summary>
    /// One invoice item as the freight apportionment reads it: its id, item number, tax model
    /// and total.
    /// </summary>
    public class ClassListFrete
    {
        public int id { get; set; }
        public int item { get; set; }
        public int id_modelo { get; set; }
        public decimal valor_total { get; set; }
    }
}
