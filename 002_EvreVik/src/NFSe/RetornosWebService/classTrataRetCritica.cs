using System.IO;
using System.Xml.Serialization;

namespace EvreVik.NFSe.RetornosWebService {
    /// <summary>
    /// Turns the text returned by obterCriticaLote into a resultadoLote. A reply that is not a
    /// resultadoLote document makes Deserialize throw.
    /// </summary>
    public class classTrataRetCritica {
        public resultadoLote RetornoCritica(string RetEnvio) {
            XmlRootAttribute xRoot = new XmlRootAttribute();
            xRoot.ElementName = "resultadoLote";
            xRoot.IsNullable = true;

            XmlSerializer serializer = new XmlSerializer(typeof(resultadoLote), xRoot);
            using (StringReader reader = new StringReader(RetEnvio)) {
                return (resultadoLote)serializer.Deserialize(reader);
            }
        }
    }
}
