/*
 * Carries one exported document: its model number, the key that names its file, its XML bytes and,
 * when present, its cancellation XML bytes.
 */
namespace EvreVik.Selects
{
    public class ClassXMLs
    {
        public int modelo { get; set; }
        public string chave { get; set; }
        public byte[] xml_nota { get; set; }
        public byte[] xml_cancel { get; set; }

        public ClassXMLs(int modelo, string chave, byte[] xml_nota, byte[] xml_cancel)
        {
            this.modelo = modelo;
            this.chave = chave;
            this.xml_nota = xml_nota;
            this.xml_cancel = xml_cancel;
        }
    }
}
