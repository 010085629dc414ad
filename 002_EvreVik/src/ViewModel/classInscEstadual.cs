/*
 * Holds insc_estadual entries per id_clifor and uf. classInscEstadual is the typed form, while
 * RootInscEstadual and RowInscEstadual mirror a reply whose rows array carries every field as a
 * string.
 */
namespace EvreVik.ViewModel
{
    public class classInscEstadual
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public string insc_estadual { get; set; }
        public string uf { get; set; }

        public classInscEstadual(int id, int id_clifor, string insc_estadual, string uf)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.insc_estadual = insc_estadual;
            this.uf = uf;
        }
    }

    public class RootInscEstadual
    {
        public RowInscEstadual[] rows { get; set; }
    }

    /// <summary>
    /// id and id_clifor arrive as strings here and must be parsed before they can fill
    /// classInscEstadual's int fields.
    /// </summary>
    public class RowInscEstadual
    {
        public string id { get; set; }
        public string id_clifor { get; set; }
        public string insc_estadual { get; set; }
        public string uf { get; set; }
    }
}
