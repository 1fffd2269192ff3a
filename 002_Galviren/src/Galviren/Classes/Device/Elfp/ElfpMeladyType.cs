/*
 * Defines the Elfp settings: connection type, printer mechanism, sale mode, the document part a
 * text format applies to, the formatting profile and the bar code width. Their labels are fixed
 * Description strings, not localized ones, and only some members carry Browsable.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.Elfp
{
    /// <summary>
    /// Numbered 1 to 3 with no zero member, so default(ElfpConnType) matches no connection.
    /// </summary>
    [ComVisible(false)]
    public enum ElfpConnType
        : int
    {
        [Description("USB")]
        [Browsable(true)]
        USB = 1,

        [Description("RS232")]
        [Browsable(true)]
        RS232 = 2,

        [Description("TCP/IP")]
        [Browsable(true)]
        TCPIP = 3
    }

    [ComVisible(false)]
    public enum PrinterMechanicType
        : int
    {
        /// <summary>
        /// None is the zero value and the only browsable member of this enum, and its label says to
        /// detect the type automatically. DotPrinter and TermoPrinter carry no Browsable attribute.
        /// </summary>
        [Description("Zistiť automaticky")]
        [Browsable(true)]
        None = 0,

        [Description("Ihličková tlačiareň")]
        DotPrinter = 1,

        [Description("Termo tlačiareň")]
        TermoPrinter = 2
    }


    /// <summary>
    /// Fiscal is 1, so a default SaleMode of 0 is none of the three modes.
    /// </summary>
    [ComVisible(false)]
    public enum SaleMode
        : int
    {
        [Description("Fiskálny mód (normálny predaj)")]
        Fiscal = 1,

        [Description("Nefiskálny mód (textový mód)")]
        NoFiscal = 2,

        [Description("Tréningový mód")]
        Training = 3
    }

    /// <summary>
    /// Časť dokladu, pre ktorú BillItemFormat určuje formát textu; hlavička a päta majú aj
    /// číslo riadku.
    /// </summary>
    [ComVisible(false)]
    public enum FontAttributeGroup
        : int
    {
        /// <summary>
        /// The groups run 0 to 7 in declaration order with no gaps.
        /// </summary>
        [Description("Položka")]
        FP_FAG_ITEM = 0,

        [Description("Zľava")]
        FP_FAG_DISCOUNT = 1,

        [Description("Medzisúčet")]
        FP_FAG_SUBTOTAL = 2,

        [Description("Celkom")]
        FP_FAG_TOTAL = 3,

        [Description("Platidlo")]
        FP_FAG_PAYMENT = 4,

        [Description("Rekapitulácia DPH")]
        FP_FAG_VAT = 5,

        [Description("Hlavička dokladu")]
        FP_FAG_HEADER = 6,

        [Description("Päta dokladu")]
        FP_FAG_TRAILER = 7
    }

    /// <summary>
    /// Profil formátovania položiek (ConfigFPTelbetec.FormatProfileNo, predvolene 3).
    /// </summary>
    [ComVisible(false)]
    public enum FPFormatProfile
        : int
    {
        /// <summary>
        /// Each value equals its profile number, so a stored 3 casts straight to Profile3; there is
        /// no member for 0.
        /// </summary>
        [Description("Profil 1")]
        Profile1 = 1,

        [Description("Profil 2")]
        Profile2 = 2,

        [Description("Profil 3")]
        Profile3 = 3
    }

    /// <summary>
    /// Šírka čiarového kódu; Auto necháva šírku na aplikácii.
    /// </summary>
    [ComVisible(false)]
    public enum BarCodeWidthType
        : int
    {
        /// <summary>
        /// Auto is 0 and the widths start at 2, with no member for 1, so casting 1 gives an unnamed
        /// value; every other value equals its labelled width.
        /// </summary>
        [Description("Automaticky")]
        Auto = 0,

        [Description("2")]
        Width2 = 2,

        [Description("3")]
        Width3 = 3,

        [Description("4")]
        Width4 = 4,

        [Description("5")]
        Width5 = 5,

        [Description("6")]
        Width6 = 6
    }
}
