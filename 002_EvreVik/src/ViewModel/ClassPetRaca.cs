/*
 * Mirrors ClassPetEspecie one level down: id_especie takes the place of id_grupo, and preferencial
 * is again an unchecked bool set by the constructor.
 */
namespace EvreVik.ViewModel
{
    public class ClassPetRaca
    {
        public int id_raca { get; set; }

        public int id_especie { get; set; }

        public string raca { get; set; }

        public bool preferencial { get; set; }

        public ClassPetRaca(int id_raca, int id_especie, string raca, bool preferencial)
        {
            this.id_raca = id_raca;
            this.id_especie = id_especie;
            this.raca = raca;

            this.preferencial = preferencial;
        }
    }
}
