using EvreVik.PDV_Telas;

namespace EvreVik.Produtos
{
    /// <summary>
    /// Prints the payment receipt of a sale on the chosen printer: the receipt layout
    /// (rlCupomRecibo) of the note id_nfe, through classeImprimeRecibo.
    /// </summary>
    public class ClassImprimeComprovante
    {
        public void Comprovante(string id_nfe, string NomeImpressora, string TipoPapel, int id_impressora)
        {
            classeImprimeRecibo recibo = new classeImprimeRecibo();
            recibo.CupomFiscal(id_nfe, NomeImpressora, TipoPapel, id_impressora, true);
        }
    }
}
