/*
 * Wraps a single month string, set through the constructor and editable afterwards.
 */
namespace EvreVik.ViewModel
{
    public class Mes
    {
        public string mes { get; set; }

        public Mes(string mes)
        {
            this.mes = mes;
        }
    }
}
