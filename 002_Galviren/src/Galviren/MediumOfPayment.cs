/*
 * Payment media. Each real medium carries an XmlTag with a text name and a number, plus a
 * localized description key. None has neither, sits at 999 among the others, and value 4 is
 * unused.
 */
using Galviren.Core;

namespace Galviren
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum MediumOfPayment
    {
        [XmlTag("hotovost", 9999)]
        [LocalizedDescription("PaymentCash")]
        Cash = 0,

        [XmlTag("sek", 20)]
        [LocalizedDescription("PaymentCheque")]
        Cheque = 1,

        [XmlTag("kredit", 30)]
        [LocalizedDescription("PaymentBankCard")]
        CreditCard = 2,

        None = 999,

        [XmlTag("stravneListky", 10)]
        [LocalizedDescription("PaymentEatTicket")]
        EatTicket = 3,

        [XmlTag("splatky", 50)]
        [LocalizedDescription("PaymentInstalments")]
        Partial = 5,

        [XmlTag("vydavok", 99999)]
        [LocalizedDescription("PaymentCashBack")]
        CashBack = 6
    }
}
