/*
 * Holds an ok flag and a single result, shaped like a Telegram API reply.
 */
namespace EvreVik.Telegram.AuxiliarPhoto
{
    public class ClassPathFotoTelegram
    {
        public bool ok { get; set; }
        public Result result { get; set; }
    }
}
