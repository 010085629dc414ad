/*
 * Represents one installment of an NF-e with its identifiers, dates, amount and payment settings.
 * The sixteen constructor arguments follow the property order and are stored as given. Five ints
 * come first, and two DateTimes follow ndup, so swapping two neighbours of the same type compiles
 * without complaint.
 */
using System;

namespace EvreVik.ViewModel
{
    public class ClassDuplicataNFe
    {
        public int id { get; set; }
        public int id_clifor { get; set; }
        public int id_nf { get; set; }
        public int num_nfe { get; set; }
        public int num_serie_nf { get; set; }
        public string ndup { get; set; }
        public DateTime data_lancamento { get; set; }
        public DateTime dvenc { get; set; }

        public decimal vdup { get; set; }
        /// <summary>
        /// The payment method is held twice, as the int metodpag and as the string metodpag_nfe,
        /// and this class does not keep the two in agreement.
        /// </summary>
        public int metodpag { get; set; }

        public string cod_banco { get; set; }
        public int id_carteira { get; set; }
        public int id_prazoPag { get; set; }
        public string metodpag_nfe { get; set; }
        /// <summary>
        /// nfe_pode_gerar_boleto is a plain flag copied from the caller and is not derived from the
        /// other fields.
        /// </summary>
        public bool nfe_pode_gerar_boleto { get; set; }

        public string obs { get; set; }
        public ClassDuplicataNFe(int id, int id_clifor, int id_nf, int num_nfe, int num_serie_nf, string ndup, DateTime data_lancamento, DateTime dvenc, decimal vdup, int metodpag, string cod_banco, int id_carteira, int id_prazoPag, string metodpag_nfe, bool nfe_pode_gerar_boleto, string obs)
        {
            this.id = id;
            this.id_clifor = id_clifor;
            this.id_nf = id_nf;
            this.num_nfe = num_nfe;
            this.num_serie_nf = num_serie_nf;
            this.ndup = ndup;
            this.data_lancamento = data_lancamento;
            this.dvenc = dvenc;
            this.vdup = vdup;
            this.metodpag = metodpag;
            this.cod_banco = cod_banco;
            
            this.id_carteira = id_carteira;
            this.id_prazoPag = id_prazoPag;
            this.metodpag_nfe = metodpag_nfe;
            this.nfe_pode_gerar_boleto = nfe_pode_gerar_boleto;
            this.obs = obs;
        }
    }
}
