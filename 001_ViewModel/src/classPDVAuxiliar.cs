/*
 * Defines small data holders for point-of-sale and stock screens; each typed class copies its
 * constructor arguments into the same-named properties in order. RootSucata wraps an array of
 * RowSucata, whose nine properties have the same names as classSucataDescarte but are all strings.
 * None of these classes checks or converts its input, so parsing and null handling belong to the
 * code that builds them.
 */
using System;
using System.Windows.Media.Imaging;

namespace ViewModel
{
    /// <summary>
    /// Pairs a product's id, code and short description with a WPF BitmapImage; the image object is
    /// held by reference as passed in, not copied.
    /// </summary>
    public class PdvProdPreferencial
    {
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string desc_reduzida { get; set; }
        public BitmapImage foto { get; set; }

        public PdvProdPreferencial(int id_prod, string codigo, string desc_reduzida, BitmapImage foto)
        {
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.desc_reduzida = desc_reduzida;
            this.foto = foto;
        }
    }

    /// <summary>
    /// The amount is kept as a string in valor, and the moment is split into a DateTime data and a
    /// separate hora string, so a reader needing the full time must combine both.
    /// </summary>
    public class ClassRetTef
    {
        public int id { get; set; }
        public int id_nfe { get; set; }
        public int id_duplicata { get; set; }
        public string descricao { get; set; }
        public string valor { get; set; }
        public DateTime data { get; set; }
        public string hora { get; set; }
        public bool cancelado { get; set; }


        public ClassRetTef(int id, int id_nfe, int id_duplicata, string descricao, string valor, DateTime data, string hora, bool cancelado)
        {
            this.id = id;
            this.id_nfe = id_nfe;
            this.id_duplicata = id_duplicata;
            this.descricao = descricao;
            this.valor = valor;
            this.data = data;
            this.hora = hora;
            this.cancelado = cancelado;
        }
    }

    public class classSetor
    {
        public int id_setor { get; set; }
        public string setor { get; set; }

        public classSetor(int id_setor, string setor)
        {
            this.id_setor = id_setor;
            this.setor = setor;
        }
    }

    /// <summary>
    /// Typed discard record: qtd is a decimal so fractional quantities fit, while id_user and
    /// ax_padrao are ints.
    /// </summary>
    public class classSucataDescarte
    {
        public int id { get; set; }
        public int id_prod { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public decimal qtd { get; set; }
        public string unid_uso { get; set; }
        public int id_user { get; set; }
        public DateTime data { get; set; }
        public int ax_padrao { get; set; }

        public classSucataDescarte(int id, int id_prod, string codigo, string descricao, decimal qtd, string unid_uso, int id_user, DateTime data, int ax_padrao)
        {
            this.id = id;
            this.id_prod = id_prod;
            this.codigo = codigo;
            this.descricao = descricao;
            this.qtd = qtd;
            this.unid_uso = unid_uso;
            this.id_user = id_user;
            this.data = data;
            this.ax_padrao = ax_padrao;
        }
    }

    /// <summary>
    /// rows stays null until something assigns it, so readers should check it before looping.
    /// </summary>
    public class RootSucata
    {
        public RowSucata[] rows { get; set; }
    }

    /// <summary>
    /// To build a classSucataDescarte from this row, qtd must be parsed to decimal, data to
    /// DateTime and id, id_prod, id_user and ax_padrao to int.
    /// </summary>
    public class RowSucata
    {

        public string id { get; set; }
        public string id_prod { get; set; }
        public string qtd { get; set; }
        public string id_user { get; set; }
        public string data { get; set; }
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string unid_uso { get; set; }
        public string ax_padrao { get; set; }
    }

}
