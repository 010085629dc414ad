/*
 * Nests two enumerations in one class: CRT, with values 1 to 4, and tipo_comercio, whose value 99
 * for Outros sits apart from 1 to 3.
 */
namespace EvreVik.Enumeradores
{
    public class ClassEnum
    {
        public enum CRT
        {
            Simples_Nacional = 1,
            Simples_Nacional_EX = 2,
            Regime_Normal = 3,
            Simples_Nacional_MEI = 4
        }
        public enum tipo_comercio
        {
            Pet_Shop = 1,
            Bares_Restaurante_Lanchonete = 2,
            Pizzaria = 3,
            Outros = 99
        }
    }
}
