/*
 * Pairs an int ultimo_nsu with a DateTime data; the constructor sets both, and public setters
 * allow changes.
 */
using System;

namespace ViewModel
{
    public class ClassUltimoNSU
    {
        //ultimo_nsu, data

        public int ultimo_nsu { get; set; }
        public DateTime data { get; set; }

        public ClassUltimoNSU(int ultimo_nsu, DateTime data)
        {
            this.ultimo_nsu = ultimo_nsu;
            this.data = data;
        }
    }
}
