using System;
using System.Globalization;

namespace EvreVik
{
    /// <summary>
    /// Formats numbers read from the database as text for the product form (cad_produto.11).
    /// </summary>
    public static class ManipuladorString
    {
        /// <summary>
        /// Returns Valor as a number in the current culture with two decimals (DuasCasas true:
        /// prices, rates, weights) or three (false: quantities and stock). The text is read in the
        /// current culture first (as a DataRow prints its numbers) and then in the invariant one;
        /// empty or non-numeric text gives zero in the same format.
        /// </summary>
        public static string RetFormatNumber(string Valor, bool DuasCasas)
        {
            string formato = DuasCasas ? "0.00" : "0.000";
            decimal numero;

            if (!decimal.TryParse(Valor, NumberStyles.Number, CultureInfo.CurrentCulture, out numero) &&
                !decimal.TryParse(Valor, NumberStyles.Number, CultureInfo.InvariantCulture, out numero))
                numero = 0;

            return numero.ToString(formato, CultureInfo.CurrentCulture);
        }
    }
}
