/*
 * Notification row per pet and owner, holding four separate DateTime fields and one string flag,
 * all copied by the constructor.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassPetRegNotific
    {
        public int id_notific { get; set; }

        public int id_clifor { get; set; }

        public int id_pet { get; set; }

        /// <summary>
        /// The four dates are non-nullable DateTime values. A caller with no date for one of them
        /// must still pass some DateTime. Only flg_not_vacina is a string.
        /// </summary>
        public DateTime dt_not_vacina { get; set; }

        public DateTime dt_not_racao { get; set; }

        public DateTime dt_not_banho { get; set; }

        public DateTime dt_not_tosa { get; set; }

        public string flg_not_vacina { get; set; }

        public ClassPetRegNotific(int id_notific, int id_clifor, int id_pet, DateTime dt_not_vacina, DateTime dt_not_racao, DateTime dt_not_banho, DateTime dt_not_tosa, string flg_not_vacina)
        {
            this.id_notific = id_notific;
            this.id_clifor = id_clifor;
            this.id_pet = id_pet;
            this.dt_not_vacina = dt_not_vacina;
            this.dt_not_racao = dt_not_racao;
            this.dt_not_banho = dt_not_banho;
            this.dt_not_tosa = dt_not_tosa;
            this.flg_not_vacina = flg_not_vacina;
        }
    }
}
