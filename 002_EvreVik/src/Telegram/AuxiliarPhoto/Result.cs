namespace EvreVik.Telegram.AuxiliarPhoto
{
    /// <summary>
    /// The file that Telegram's getFile returns inside ClassPathFotoTelegram: file_path is the
    /// part of the download address that follows the bot's file URL.
    /// </summary>
    public class Result
    {
        public string file_path { get; set; }
    }
}
