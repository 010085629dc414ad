// Stand-in for the ESC/POS receipt-printer library (ESC_POS_USB_NET.Enums): the option values 002_EvreVik's
// receipt printing passes. A stand-in written from its callers.
namespace ESC_POS_USB_NET.Enums
{
    public enum Fonts
    {
        FontA,
        FontB,
        FontC,
        FontD,
        FontE,
        SpecialFontA,
        SpecialFontB
    }

    public enum PrinterModeState
    {
        On,
        Off
    }

    public enum QrCodeSize
    {
        Size2
    }
}
