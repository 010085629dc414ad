/*
 * Wraps a single byte array of logo data in a settable property that the constructor fills.
 */
namespace EvreVik
{
    public class ClassLogo
    {
        public byte[] logo { get; set; }

        public ClassLogo(byte[] logo)
        {
            this.logo = logo;
        }
    }
}
