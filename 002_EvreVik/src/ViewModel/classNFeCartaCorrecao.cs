/*
 * classNFeCartaCorrecao holds one record: its id, the id_nfe it belongs to, the xcorrecao text,
 * the dhreg_evento time, nprot, the xml bytes and chave. RootCartaCorrecao wraps RowCartaCorrecao
 * rows that carry the same seven fields as strings. Building the typed object means parsing the
 * ids and the time and turning the xml text into a byte array.
 */
using System;
using System.CodeDom;

namespace EvreVik.ViewModel
{
    public class classNFeCartaCorrecao
    {

        public int  id { get; set; }
        public int id_nfe { get; set; }
        public string xcorrecao { get; set; }
        public DateTime dhreg_evento { get; set; }

        public String nprot { get; set; }

        /// <summary>
        /// The constructor stores the array reference, not a copy, so later changes to the caller's
        /// array show through this property.
        /// </summary>
        public byte[] xml { get; set;}
        public string chave { get; set; }

     public classNFeCartaCorrecao(   int id,  int id_nfe,  string xcorrecao, DateTime dhreg_evento, String nprot, byte[] xml, string chave)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.xcorrecao = xcorrecao;
            this.dhreg_evento = dhreg_evento;
            this.nprot = nprot;
            this.xml = xml;
            this.chave = chave;
        }
    }

    public class RootCartaCorrecao
    {
        public RowCartaCorrecao[] rows { get; set; }

    }

    public class RowCartaCorrecao
    {
        public string id { get; set; }
        public string id_nfe { get; set; }
        public string xcorrecao { get; set; }
        public string dhreg_evento { get; set; }

        public String nprot { get; set; }

        /// <summary>
        /// xml is a string in the row but byte[] on the typed class, so an encoding step is needed
        /// between them.
        /// </summary>
        public string xml { get; set; }
        public string chave { get; set; }
    }
}
