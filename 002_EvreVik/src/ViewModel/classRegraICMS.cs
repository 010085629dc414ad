/*
 * Holds one rule row as a field name, a description and one string per numbered column, with the
 * constructor copying each argument unchanged. The leading underscores are required because a C#
 * identifier cannot start with a digit.
 */
namespace EvreVik.ViewModel
{
    public class classRegraICMS
    {
        public int id { get; set; }
        public string campo { get; set; }
        public string descricao { get; set; }
        public string _00 { get; set; }
        public string _10 { get; set; }
        public string _20 { get; set; }
        public string _30 { get; set; }
        public string _40 { get; set; }
        public string _41 { get; set; }
        public string _50 { get; set; }
        public string _51 { get; set; }
        public string _60 { get; set; }
        public string _70 { get; set; }
        public string _90 { get; set; }


        /// <summary>
        /// Only the eleven columns from _00 to _90 are taken. RowRegraICMS also carries _101
        /// through _900, which this class has nowhere to keep.
        /// </summary>
        public classRegraICMS(int id, string campo, string descricao, string _00, string _10, string _20, string _30, string _40, string _41, string _50, string _51, string _60, string _70, string _90)
        {
            this.id = id;
            this.campo = campo;
            this.descricao = descricao;
            this._00 = _00;
            this._10 = _10;
            this._20 = _20;
            this._30 = _30;
            this._40 = _40;
            this._41 = _41;
            this._50 = _50;
            this._51 = _51;
            this._60 = _60;
            this._70 = _70;
            this._90 = _90;
        }
    }
}
