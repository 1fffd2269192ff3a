/*
 * Holds one payment request or result and converts it to and from a payData XML element.
 * Get(XElement) reads only the request attributes. GetOdpoved also reads the result, card,
 * terminal and error attributes, so it is the reader that matches everything Get(PayData) writes.
 * ToString builds a one-line summary from localized descriptions of the mode and result, the
 * amount and any error details.
 */
using System;
using System.Xml.Linq;
using System.Runtime.InteropServices;
using Galviren.Classes;
using Galviren.Core;

namespace Galviren
{
    [ComVisibleAttribute(false)]
    public class PayData
    {
        public readonly PayMode PayMode;
        public string uid;
        public readonly decimal suma;
        public string referencia;
        public DateTime dat_vykonane;
        /// <summary>
        /// Defaults to DeclineLocal, so instances built by the constructor or Get(XElement) report
        /// that result until it is set.
        /// </summary>
        public PayResult odpoved = PayResult.DeclineLocal;
        public bool? podpis_kontrola;
        public string karta_cislo;
        public string karta_exp;
        public string karta_znacka;
        public string autorizacny_kod;
        public string terminal;
        public bool? pin;
        public string text;

        /// <summary>
        /// ErrorType drives both ToString and serialization. Null and 0 mean no error, 1 is shown
        /// as an error, and 2 is shown as a warning after the payment summary.
        /// </summary>
        public string ErrorMessage;
        public int? ErrorType;
        public int? ErrorNo;

        public override string ToString()
        {
            string s = "";
            // The payment summary is built only for ErrorType null, 0 or 2. A negative ErrorType
            // runs neither branch and yields an empty string.
            if (!ErrorType.HasValue || ErrorType == 2 || ErrorType == 0)
                s += PayMode.GetAtt(new LocalizedDescriptionAttribute("")).Description + " " + suma + " " + odpoved.GetAtt(new LocalizedDescriptionAttribute("")).Description;
            // Example: with ErrorType 2, ErrorMessage "timeout" and ErrorNo 5, the result is the
            // summary, the localized Warrning text, ": timeout", then the localized No text and ":
            // 5". An ErrorNo of 0 or less is omitted.
            if (ErrorType > 0)
                s += (s.Length > 0 ? " " : "") + (ErrorType == 1 ? Country.GetStringOrEmpty("Error") : "") + (ErrorType == 2 ? Country.GetStringOrEmpty("Warrning") : "") +
                    (ErrorMessage != null ? ": " + ErrorMessage : "") + (ErrorNo.HasValue && ErrorNo > 0 ? " " + Country.GetStringOrEmpty("No") + ": " + ErrorNo.ToString() : "");
            return s;
        }

        public FontAttribute Font;

        /// <summary>
        /// karta_znacka has no parameter and stays null until assigned.
        /// </summary>
        public PayData(PayMode payMode, FontAttribute font,
            string uid, decimal suma, string referencia, DateTime dat_vykonane, bool? podpis_kontrola = null, string karta_cislo = null, string karta_exp = null, string autorizacny_kod = null,
            string terminal = null, string text = null, string errorMessage = null, int? errorType = null, int? errorNo = null)
        {
            PayMode = payMode;
            this.Font = font;
            this.uid = uid;
            this.suma = suma;
            this.referencia = referencia;
            this.dat_vykonane = dat_vykonane;
            this.podpis_kontrola = podpis_kontrola;
            this.karta_cislo = karta_cislo;
            this.karta_exp = karta_exp;
            this.autorizacny_kod = autorizacny_kod;
            this.terminal = terminal;
            this.text = text;
            this.ErrorMessage = errorMessage;
            this.ErrorType = errorType;
            this.ErrorNo = errorNo;
        }

        public void GenText()
        {
            this.text = "";
        }

        /// <summary>
        /// Single shared instance whose fields, apart from PayMode and suma, are writable, so any
        /// change made through it is seen by every user of Empty.
        /// </summary>
        public static readonly PayData Empty = new PayData(PayMode.Debit, FontAttribute.DefaultFontAtt, "", 0, "", DateTime.MinValue, null, null, null, null, null, null, null, null);
        public static PayData Get(XElement e)
        {
            // pay_mod is mandatory, because calling .Value on a missing value throws
            // InvalidOperationException. Missing x-font, suma and dat_vykonane fall back to 0, 0
            // and DateTime.MinValue.
            var t = new PayData((PayMode)e.AttributeValueInt("pay_mod").Value, (FontAttribute)(e.AttributeValueInt("x-font") ?? 0),
                e.AttributeValue("uid", true), e.AttributeValueDecimal("suma") ?? 0, e.AttributeValue("referencia", false), e.AttributeValueDate("dat_vykonane") ?? DateTime.MinValue);
            return t;
        }

        public static PayData GetOdpoved(XElement e)
        {
            var t = new PayData((PayMode)e.AttributeValueInt("pay_mod").Value, (FontAttribute)(e.AttributeValueInt("x-font") ?? 0), 
                e.AttributeValue("uid", true), e.AttributeValueDecimal("suma") ?? 0, e.AttributeValue("referencia", false), e.AttributeValueDate("dat_vykonane") ?? DateTime.MinValue);

            // odpoved is mandatory here just like pay_mod, so a missing attribute throws instead
            // of keeping DeclineLocal.
            t.odpoved = (PayResult)e.AttributeValueInt("odpoved").Value;
            t.podpis_kontrola = e.AttributeValueBool("podpis_kontrola");
            t.karta_cislo = e.AttributeValue("karta_cislo", true);
            t.karta_exp = e.AttributeValue("karta_exp", true);
            t.karta_znacka = e.AttributeValue("karta_znacka", true);
            t.autorizacny_kod = e.AttributeValue("autorizacny_kod", true);
            t.terminal = e.AttributeValue("terminal", true);
            t.text = e.AttributeValue("text", true);

            t.ErrorType = e.AttributeValueInt("x-error");
            t.ErrorNo = e.AttributeValueInt("x-error-no");
            t.ErrorMessage = e.AttributeValue("x-error-msg", true);

            return t;
        }

        public static XElement Get(PayData e)
        {
            var x = new XElement("payData");
            x = x.AddAttr("pay_mod", (int)e.PayMode);
            x = x.AddAttr("x-font", (int)e.Font);
            x = x.AddAttr("uid", e.uid);
            x = x.AddAttr("suma", e.suma);
            x = x.AddAttr("referencia", e.referencia);
            // Written to whole seconds with no time zone, so fractions of a second and the
            // DateTime kind are not kept.
            x = x.AddAttr("dat_vykonane", e.dat_vykonane.ToString("yyyy-MM-ddTHH:mm:ss"));
            x = x.AddAttr("odpoved", (int)e.odpoved);
            x = x.AddAttr("podpis_kontrola", e.podpis_kontrola);
            x = x.AddAttr("karta_cislo", e.karta_cislo);
            x = x.AddAttr("karta_exp", e.karta_exp);
            x = x.AddAttr("karta_znacka", e.karta_znacka);
            x = x.AddAttr("autorizacny_kod", e.autorizacny_kod);
            x = x.AddAttr("terminal", e.terminal);
            x = x.AddAttr("text", e.text);

            // Error attributes are written only for a nonzero ErrorType, so ErrorType 0 leaves no
            // x-error attribute. ErrorNo and the message are added only when nonzero or non-empty.
            if (e.ErrorType.HasValue && e.ErrorType != 0)
            {
                x = x.AddAttr("x-error", e.ErrorType);
                if (e.ErrorNo.HasValue && e.ErrorNo != 0)
                    x = x.AddAttr("x-error-no", e.ErrorNo);
                if (!string.IsNullOrEmpty(e.ErrorMessage))
                    x = x.AddAttr("x-error-msg", e.ErrorMessage);
            }

            return x;
        }
    }
}
