// Stand-in for the BarcodeLib barcode library (BarcodeLib.Barcode, BarcodeLib.TYPE), written from
// 002_EvreVik's callers (DanfeView.xaml.cs, NFe/ClassCriaDanfeNFe.cs, PreparaPDF.cs,
// Relatorios/rlMainDanfeEventosNFe.xaml.cs). The stand-in draws nothing itself: it hands the text on to
// ZXing.Net and returns ZXing's real barcode image.
// CODE128 is drawn as Code 128. LOGMARS (MIL-STD-1189) is Code 39 with a modulo-43 check character appended,
// so it is drawn by ZXing's Code 39 writer from the text plus that check character.
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE128,
        LOGMARS
    }

    public class Barcode
    {
        private const string Code39Characters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%";

        private string rawData;
        private TYPE encodedType;

        public Barcode(string data, TYPE iType)
        {
            rawData = data;
            encodedType = iType;
        }

        /// <summary>Draws data as a barcode of the given type, Width x Height pixels (wider where the bars need it).</summary>
        public Image Encode(TYPE iType, string stringToEncode, int width, int height)
        {
            rawData = stringToEncode;
            encodedType = iType;

            var writer = new BarcodeWriter
            {
                Format = iType == TYPE.LOGMARS ? BarcodeFormat.CODE_39 : BarcodeFormat.CODE_128,
                Options = new EncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 0,
                    PureBarcode = true
                }
            };
            string contents = iType == TYPE.LOGMARS ? stringToEncode + Mod43CheckCharacter(stringToEncode) : stringToEncode;
            return writer.Write(contents);
        }

        private static char Mod43CheckCharacter(string data)
        {
            int sum = 0;
            foreach (char c in data)
            {
                int value = Code39Characters.IndexOf(c);
                if (value < 0)
                    throw new ArgumentException("LOGMARS cannot encode the character '" + c + "'.");
                sum += value;
            }
            return Code39Characters[sum % 43];
        }
    }
}
