/*
 * Holds num_sequencial, autonum_qtd and mascara as ints and a string, while RootSequencialPasta
 * wraps an array of RowSequencialPasta that keeps the same three names as strings needing parsing.
 */
namespace ViewModel
{
    public class classSequencialPasta
    {
        public int num_sequencial { get; set; }
        public int autonum_qtd { get; set; }
        public string mascara { get; set; }

        public classSequencialPasta(int num_sequencial, int autonum_qtd, string mascara)
        {
            this.num_sequencial = num_sequencial;
            this.autonum_qtd = autonum_qtd;
            this.mascara = mascara;
        }
    }

    public class RootSequencialPasta
    {
        public RowSequencialPasta[] rows { get; set; }
    }

    public class RowSequencialPasta
    {
        public string num_sequencial { get; set; }
        public string autonum_qtd { get; set; }
        public string mascara { get; set; }
    }
}
