namespace EvreVik.Telegram
{
    /// <summary>
    /// A message of a getUpdates reply. Property names match the JSON keys Telegram sends.
    /// </summary>
    public class Message
    {
        public long message_id { get; set; }
        public Chat chat { get; set; }
        /// <summary>
        /// Unix time in seconds, compared with apps.ultimo_unix_time_cli.
        /// </summary>
        public int date { get; set; }
        /// <summary>
        /// Null when the message carries no text (a photo, for example).
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// One entry per size of the same photo, smallest first; null when there is no photo.
        /// </summary>
        public PhotoSize[] photo { get; set; }
    }

    public class Chat
    {
        public long id { get; set; }
        public string first_name { get; set; }
    }

    public class PhotoSize
    {
        public string file_id { get; set; }
    }
}
