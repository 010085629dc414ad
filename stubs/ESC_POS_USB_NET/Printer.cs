// Stand-in for the ESC/POS receipt-printer library (ESC_POS_USB_NET.Printer.Printer), written from
// 002_EvreVik's callers (PDV_Telas/ClassImprimeCupom58mm.cs, ClassesAux/ClassQRCodePix58mm.cs). The printer is
// a device, not rebuilt here: this plain stand-in takes the layout calls and does nothing with them, and
// PrintDocument sends nothing anywhere.
using ESC_POS_USB_NET.Enums;

namespace ESC_POS_USB_NET.Printer
{
    public class Printer
    {
        private readonly string printerName;
        private readonly string encoding;

        /// <param name="printerName">the Windows name of the receipt printer</param>
        /// <param name="encoding">the code page name of the text (the callers pass "IBM437")</param>
        public Printer(string printerName, string encoding)
        {
            this.printerName = printerName;
            this.encoding = encoding;
        }

        public void InitializePrint() { }

        public void SetLineHeight(byte height) { }

        public void AlignLeft() { }

        public void AlignCenter() { }

        public void CondensedMode(PrinterModeState state) { }

        public void BoldMode(PrinterModeState state) { }

        public void Font(string value, Fonts font) { }

        public void NewLines(int lines) { }

        public void Separator(char speratorChar) { }

        public void Image(System.Drawing.Image image, bool highDensity) { }

        public void QrCode(string stringCode, QrCodeSize qrCodeSize) { }

        public void FullPaperCut() { }

        /// <summary>Would send the document to the printer; the stand-in sends nothing.</summary>
        public void PrintDocument() { }
    }
}
