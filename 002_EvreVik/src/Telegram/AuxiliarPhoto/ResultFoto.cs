namespace EvreVik.Telegram.AuxiliarPhoto
{
    /// <summary>
    /// The file of a getFile reply: file_path is the part of the download address after the bot
    /// token.
    /// </summary>
    public class Result
    {
        public string file_id { get; set; }
        public string file_path { get; set; }
    }
}
