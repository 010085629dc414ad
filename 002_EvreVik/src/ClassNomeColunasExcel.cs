/*
 * Plain record of an integer id, a name and a type string, all three filled in by its single
 * constructor.
 */
namespace EvreVik
{
    public class ClassNomeColunasExcel
    {
        public int id { get; set; }
        public string name { get; set; }

        public string tipo { get; set; }

        public ClassNomeColunasExcel(int id, string name, string tipo)
        {
            this.id = id;
            this.name = name;
            this.tipo = tipo;
        }
    }
}
