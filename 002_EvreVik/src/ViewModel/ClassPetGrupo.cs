/*
 * Minimal pair of an int id_grupo and a string descricao, both set by the constructor and settable
 * afterwards.
 */
namespace EvreVik.ViewModel
{
    public class ClassPetGrupo
    {
        public int id_grupo { get; set; }

        public string descricao { get; set; }

        public ClassPetGrupo(int id_grupo, string descricao)
        {
            this.id_grupo = id_grupo;
            this.descricao = descricao;
        }
    }
}
