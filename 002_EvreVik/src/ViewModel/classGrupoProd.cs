/*
 * Holds nineteen values for one record, from id_grupo to a WPF BitmapImage. The constructor sets
 * them all in declaration order, and they stay publicly settable afterwards. The class implements
 * no change notification, so a WPF binding that has already read a property will not see a later
 * assignment to it.
 */
namespace EvreVik.ViewModel
{
    public class classGrupoProd
    {
        public int id_grupo { get; set; }
        public string descricao { get; set; }
        public string mascara { get; set; }
        public string unidade_padrao { get; set; }
        public bool contem_estrutura { get; set; }
        public int mercgru_categoria { get; set; }
        public int mercgru_contabil { get; set; }
        public string classif { get; set; }
        public bool permite_venda_pdv { get; set; }
        public int autonum_qtd { get; set; }
        public bool grupo_pai { get; set; }
        public string caminho_des_prod { get; set; }
        public string ext_arquivo { get; set; }
        public string caminho_des_supri { get; set; }
        public string ext_des_supri { get; set; }
        public bool somar_calc_estoque { get; set; }
        public int num_sequencial { get; set; }
        public int ax_padrao { get; set; }
        /// <summary>
        /// A BitmapImage belongs to the thread that created it unless it is frozen. An image built
        /// off the UI thread must therefore be frozen before a binding can display it. Null is
        /// accepted.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage imagem { get; set; }
    

        /// <summary>
        /// The nineteen parameters are positional and include runs of same-typed neighbours, such
        /// as the four strings from caminho_des_prod to ext_des_supri, mercgru_categoria with
        /// mercgru_contabil, and num_sequencial with ax_padrao. A swapped pair therefore compiles
        /// silently, and named arguments make such a swap visible.
        /// </summary>
        public classGrupoProd(int id_grupo, string descricao, string mascara, string unidade_padrao, bool contem_estrutura, int mercgru_categoria, int mercgru_contabil, string classif, bool permite_venda_pdv, int autonum_qtd, bool grupo_pai, string caminho_des_prod, string ext_arquivo, string caminho_des_supri, string ext_des_supri, bool somar_calc_estoque, int num_sequencial, int ax_padrao, System.Windows.Media.Imaging.BitmapImage imagem)
        {
            this.id_grupo = id_grupo;
            this.descricao = descricao;
            this.mascara = mascara;
            this.unidade_padrao = unidade_padrao;
            this.contem_estrutura = contem_estrutura;
            this.mercgru_categoria = mercgru_categoria;
            this.mercgru_contabil = mercgru_contabil;
            this.classif = classif;
            this.permite_venda_pdv = permite_venda_pdv;
            this.autonum_qtd = autonum_qtd;
            this.grupo_pai = grupo_pai;
            this.caminho_des_prod = caminho_des_prod;
            this.ext_arquivo = ext_arquivo;
            this.caminho_des_supri = caminho_des_supri;
            this.ext_des_supri = ext_des_supri;
            this.somar_calc_estoque = somar_calc_estoque;
            this.num_sequencial = num_sequencial;
            this.ax_padrao = ax_padrao;
            this.imagem = imagem;
        }
    }
}
