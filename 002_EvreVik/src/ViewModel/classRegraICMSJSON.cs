/*
 * Describes the JSON shape of the rule table: a root with a rows array, each row holding id,
 * campo, descricao and twenty numbered columns as strings.
 */
namespace EvreVik.ViewModel
{
    public class RootRegraICMS
    {
        public RowRegraICMS[] rows { get; set; }
    }

    public class RowRegraICMS
    {
        public string id { get; set; }
        public string campo { get; set; }
        public string descricao { get; set; }
        public string _00 {get; set; }
        public string _10 {get; set; }
        public string _20 {get; set; }
        public string _30 {get; set; }
        public string _40 {get; set; }
        public string _41 {get; set; }
        public string _50 {get; set; }
        public string _51 {get; set; }
        public string _60 {get; set; }
        public string _70 {get; set; }
        public string _90 { get; set; }
        /// <summary>
        /// The columns from _101 onward have no counterpart in classRegraICMS, so they are lost if
        /// a row is copied into that class.
        /// </summary>
        public string _101 { get; set; }
        public string _102 { get; set; }
        public string _103 { get; set; }
        public string _201 { get; set; }
        public string _202 { get; set; }
        public string _203 { get; set; }
        public string _400 { get; set; }
        public string _500 { get; set; }
        public string _900 { get; set; }
    }
}
