/*
 * One row of a yearly projection grid: an id, a tipo text, the year as a string and twelve month
 * values from janeiro to dezembro. The constructor takes them in calendar order and copies each
 * one.
 */
namespace EvreVik.ViewModel
{
    public class classProjecaoDespRec
    {
        public int id { get; set; }
        public string tipo { get; set; }
        /// <summary>
        /// ano is kept as text and never parsed or range-checked here.
        /// </summary>
        public string ano { get; set; }
        /// <summary>
        /// Month values are double, not decimal, so sums of them follow binary floating-point
        /// rounding. A value such as 0.1 is not stored exactly.
        /// </summary>
        public double janeiro { get; set; }
        public double fevereiro { get; set; }
        public double marco { get; set; }
        public double abril { get; set; }
        public double maio { get; set; }
        public double junho { get; set; }
        public double julho { get; set; }
        public double agosto { get; set; }
        public double setembro { get; set; }
        public double outubro { get; set; }
        public double novembro { get; set; }
        public double dezembro { get; set; }

        public classProjecaoDespRec(int id, string tipo, string ano, double janeiro, double fevereiro, double marco,
            double abril, double maio, double junho, double julho, double agosto, double setembro, double outubro,
            double novembro, double dezembro)
        {
            this.id = id;
            this.tipo = tipo;
            this.ano = ano;
            this.janeiro = janeiro;
            this.fevereiro = fevereiro;
            this.marco = marco;
            this.abril = abril;
            this.maio = maio;
            this.junho = junho;
            this.julho = julho;
            this.agosto = agosto;
            this.setembro = setembro;
            this.outubro = outubro;
            this.novembro = novembro;
            this.dezembro = dezembro;
        }
    }
}
