using System.Linq;
using System.Xml.Linq;

namespace EvreVik.NFSe.RetornosWebService {
    /// <summary>
    /// Takes the PDF out of the text returned by obterNotasEmPDF: the reply carries the document
    /// as Base64 text, which for a PDF always starts with "JVBER" (the encoding of "%PDF").
    /// A reply that holds no such text gives an empty string.
    /// </summary>
    public class classRetornoPDF {
        public string RetornoStringPDF(string RetEnvio) {
            string texto = (RetEnvio ?? "").Trim();
            if (texto.StartsWith("JVBER"))
                return texto;

            return XDocument.Parse(texto).Descendants()
                .Where(e => !e.HasElements)
                .Select(e => e.Value.Trim())
                .FirstOrDefault(v => v.StartsWith("JVBER")) ?? "";
        }
    }
}
