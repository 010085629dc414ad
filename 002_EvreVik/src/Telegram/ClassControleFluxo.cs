namespace EvreVik.Telegram
{
    /// <summary>
    /// Where a Telegram chat is in the bot's menu: usuario_id is the chat id, onde_estou the step
    /// name, parametro the product or customer id carried between steps.
    /// </summary>
    public class ClassControleFluxo
    {
        public string id { get; set; }
        public int id_user_Falcon { get; set; }
        public long usuario_id { get; set; }
        public string onde_estou { get; set; }
        public string parametro { get; set; }

        public ClassControleFluxo(string id, int id_user_falcon, long usuario_id, string onde_estou, string parametro)
        {
            this.id = id;
            this.id_user_Falcon = id_user_falcon;
            this.usuario_id = usuario_id;
            this.onde_estou = onde_estou;
            this.parametro = parametro;
        }
    }
}
