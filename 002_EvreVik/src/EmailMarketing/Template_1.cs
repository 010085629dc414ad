using System.Globalization;
using System.Net;

namespace EvreVik.EmailMarketing
{
    /// <summary>
    /// The e-mail marketing layout, built piece by piece in this order: CabecalhoHTML,
    /// AreaLogoMarca, MensagemInformativaInicial, DuasImagemLadoLado once per pair of products,
    /// Rodape. Rodape holds the #LINK_HTML# placeholder that the window replaces with the link to
    /// the page online. Text is HTML-encoded; prices are shown in reais.
    /// </summary>
    public class Template_1
    {
        static readonly CultureInfo cultura = CultureInfo.GetCultureInfo("pt-BR");

        static string H(string s)
        {
            return WebUtility.HtmlEncode(s ?? "");
        }

        public string CabecalhoHTML(string Titulo)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + H(Titulo) + "</title></head>" +
                   "<body style=\"margin:0;padding:0;background:#f2f2f2;font-family:Arial,Helvetica,sans-serif;\">" +
                   "<table width=\"600\" align=\"center\" cellpadding=\"0\" cellspacing=\"0\" style=\"background:#ffffff;\">";
        }

        public string AreaLogoMarca(string LinkLogo, string RazaoSocial)
        {
            string logo = string.IsNullOrEmpty(LinkLogo) ? "" : "<img src=\"" + H(LinkLogo) + "\" alt=\"" + H(RazaoSocial) + "\" style=\"max-width:200px;max-height:100px;\"><br>";
            return "<tr><td align=\"center\" style=\"padding:20px;\">" + logo +
                   "<span style=\"font-size:18px;font-weight:bold;\">" + H(RazaoSocial) + "</span></td></tr>";
        }

        public string MensagemInformativaInicial(string Titulo, string Descritivo)
        {
            return "<tr><td align=\"center\" style=\"padding:10px 20px;\">" +
                   "<h1 style=\"font-size:24px;margin:0 0 10px 0;\">" + H(Titulo) + "</h1>" +
                   "<p style=\"font-size:14px;margin:0;\">" + H(Descritivo) + "</p></td></tr>";
        }

        public string DuasImagemLadoLado(string Link1, string Link2, string NomeProd1, string NomeProd2,
            decimal ValorNormal1, decimal ValorNormal2, decimal ValorPromo1, decimal ValorPromo2)
        {
            return "<tr><td><table width=\"100%\" cellpadding=\"10\" cellspacing=\"0\"><tr>" +
                   Produto(Link1, NomeProd1, ValorNormal1, ValorPromo1) +
                   Produto(Link2, NomeProd2, ValorNormal2, ValorPromo2) +
                   "</tr></table></td></tr>";
        }

        private string Produto(string Link, string Nome, decimal ValorNormal, decimal ValorPromo)
        {
            string img = string.IsNullOrEmpty(Link) ? "" : "<img src=\"" + H(Link) + "\" alt=\"" + H(Nome) + "\" style=\"width:260px;\"><br>";
            return "<td width=\"50%\" align=\"center\" valign=\"top\">" + img +
                   "<p style=\"font-size:14px;margin:5px 0;\">" + H(Nome) + "</p>" +
                   "<p style=\"font-size:12px;margin:0;color:#888888;text-decoration:line-through;\">" + H(string.Format(cultura, "{0:C2}", ValorNormal)) + "</p>" +
                   "<p style=\"font-size:18px;margin:0;color:#c00000;font-weight:bold;\">" + H(string.Format(cultura, "{0:C2}", ValorPromo)) + "</p></td>";
        }

        public string Rodape(string Nota)
        {
            return "<tr><td align=\"center\" style=\"padding:20px;font-size:11px;color:#666666;\">" +
                   "<a href=\"#LINK_HTML#\">Ver este e-mail no navegador</a><br><br>" + H(Nota) +
                   "</td></tr></table></body></html>";
        }
    }
}
