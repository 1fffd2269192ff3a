/*
 * Attribute that records a receipt printer's settings: whether it is a thermal printer, line
 * lengths for fonts A and B, the cut and logo sequences, the footer line-feed count, the text
 * conversion type and the protocol. The seven-argument constructor defaults the protocol to Epson
 * and passes everything to the eight-argument one. The two drawer-open sequences are not
 * constructor arguments. They can only be set as named properties, and if left unset they fall
 * back to defaults that depend on the protocol.
 */
using Galviren;

namespace Galviren.Classes
{
    /// <summary>
    /// AllowMultiple lets one target carry several of these attributes. Inherited = false means
    /// derived members do not pick it up.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.AttributeUsage(System.AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    internal sealed class CashPrinterTypeAttribute : System.Attribute
    {
        /// <summary>
        /// These stay null unless set as named properties, which makes the drawer getters return
        /// their defaults.
        /// </summary>
        private string openDrawerSequencePin42;
        private string openDrawerSequencePin45;

        /// <summary>
        /// Create a CashPrinterType Attribute for an Enum value.
        /// </summary>
        public CashPrinterTypeAttribute(bool isTermoPrinter,
                                        int fontALineLength,
                                        int fontBLineLength,
                                        string cutSequence,
                                        int footerEnterCount,
                                        CashPrinterTextConvertType textConvertType,
                                        string logoSequence)
            : this(isTermoPrinter,
                    fontALineLength,
                    fontBLineLength,
                    cutSequence,
                    footerEnterCount,
                    textConvertType,
                    PrinterProtocol.Epson,
                    logoSequence)
        { }

        /// <summary>
        /// Every value is stored as given, with no range or null checks, so a null sequence or a
        /// negative length passes through unchanged.
        /// </summary>
        public CashPrinterTypeAttribute(bool isTermoPrinter,
                                        int fontALineLength,
                                        int fontBLineLength,
                                        string cutSequence,
                                        int footerEnterCount,
                                        CashPrinterTextConvertType textConvertType,
                                        PrinterProtocol printerProtocol,
                                        string logoSequence)
        {
            TermoPrinter = isTermoPrinter;
            FontALineLength = fontALineLength;
            FontBLineLength = fontBLineLength;
            CutSequence = cutSequence;
            FooterEnterCount = footerEnterCount;
            TextConvertType = textConvertType;
            PrinterProtocol = printerProtocol;
            LogoSequence = logoSequence;
        }

        public bool TermoPrinter { get; set; }
        public int FontALineLength { get; set; }
        public int FontBLineLength { get; set; }
        public string CutSequence { get; set; }
        public string LogoSequence { get; set; }
        public int FooterEnterCount { get; set; }
        public CashPrinterTextConvertType TextConvertType { get; set; }
        /// <summary>
        /// The drawer getters read this property each time, so changing it after construction
        /// changes the default sequences they return.
        /// </summary>
        public PrinterProtocol PrinterProtocol { get; set; }
        public string OpenDrawerSequencePin42
        {
            get
            {
                // A null or empty stored value both mean "use the default", so assigning an empty
                // string cannot produce an empty sequence. Any non-Epson protocol gets "26".
                if (string.IsNullOrEmpty(openDrawerSequencePin42))
                {
                    if (PrinterProtocol != PrinterProtocol.Epson)
                        return "26";
                    else
                        return "27, 112, 0, 20, 150";
                }
                else
                {
                    return openDrawerSequencePin42;
                }
            }
            set
            {
                openDrawerSequencePin42 = value;
            }
        }
        public string OpenDrawerSequencePin45
        {
            get
            {
                // This is the same fallback as the pin 42 property. The Epson default differs only
                // in its third value, which is 1 here instead of 0.
                if (string.IsNullOrEmpty(openDrawerSequencePin45))
                {
                    if (PrinterProtocol != PrinterProtocol.Epson)
                        return "26";
                    else
                        return "27, 112, 1, 20, 150";
                }
                else
                {
                    return openDrawerSequencePin45;
                }
            }
            set
            {
                openDrawerSequencePin45 = value;
            }
        }
    }
}
