/*
 * Four-property record filled by its constructor. preferencial is a bool taken as passed, and
 * nothing here ensures that only one row per id_grupo has it set.
 */
namespace EvreVik.ViewModel
{
    public class ClassPetEspecie
    {
        public int id_especie { get; set; }

        public int id_grupo { get; set; }

        public string especie { get; set; }

        public bool preferencial { get; set; }

        public ClassPetEspecie(int id_especie, int id_grupo, string especie, bool preferencial)
        {
            this.id_especie = id_especie;
            this.id_grupo = id_grupo;
            this.especie = especie;

            this.preferencial = preferencial;
        }
    }
}
