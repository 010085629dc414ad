/*
 * Holds one observation entry for the pet given by id_pet. It carries the entry's date, four text
 * sections (consulta, queixa_cli, exame_clinico, tratamento) and a usuarios string.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetListObservacao
    {
        public int id { get; set; }
        public int id_pet { get; set; }
        public DateTime data { get; set; }
        public string consulta { get; set; }
        public string queixa_cli { get; set; }
        public string exame_clinico { get; set; }
        public string tratamento { get; set; }
        public string usuarios { get; set; }

        /// <summary>
        /// Copies all eight arguments unchanged. The four text sections are adjacent string
        /// parameters, so their order must match.
        /// </summary>
        public ClassPetListObservacao(int id, int id_pet, DateTime data, string consulta, string queixa_cli, string exame_clinico, string tratamento, string usuarios)
        {
            this.id = id;
            this.id_pet = id_pet;
            this.data = data;
            this.consulta = consulta;
            this.queixa_cli = queixa_cli;
            this.exame_clinico = exame_clinico;
            this.tratamento = tratamento;
            this.usuarios = usuarios;
        }

    }
}
