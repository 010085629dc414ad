/*
 * Pairs an int CFOP code with its record id, a perguntar flag and a tipo_cfop text, all four
 * stored unchanged by the constructor.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassEstoqueCFOP
    {
        public int id { get; set; }
        public int cfop { get; set; }
        public bool perguntar { get; set; }
        public string tipo_cfop { get; set; }
        public ClassEstoqueCFOP(int id, int cfop, bool perguntar, String tipo_cfop)
        {
            this.id = id;
            this.cfop = cfop;
            this.perguntar = perguntar;
            this.tipo_cfop = tipo_cfop;
        }
    }
}
