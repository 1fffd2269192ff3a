/*
 * Holds the outcome of an approximate VAT check as a COM-visible class with an automatic dual
 * interface. It carries the submitted trader and requester fields, the validity flag, and the
 * address and request identifier from the service. Each of five trader fields also gets a match
 * code with a Specified flag. After a successful call VATCheck fills every property; after a
 * failure it fills only the submitted values plus IsException and Exception. ToString turns either
 * case into readable text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Sys.VATCheckOnline.checkVATService;
using System.Runtime.InteropServices;

namespace Tools.Sys.VATCheckOnline
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Kelp.ToolsF.VATCheckApproxResult")]
    public class VATCheckApproxResult
    {
        public string CountryCode { get; set; }
        public string VATNumber { get; set; }
        /// <summary>
        /// Joins code and number with no separator, so "SI" and "1234567" give "SI1234567". A null
        /// part becomes empty.
        /// </summary>
        public string VATNumberWithCountryCode
        {
            get { return string.Format("{0}{1}", CountryCode, VATNumber); }
        }
        public string TraderName { get; set; }
        public string TraderCompanyType { get; set; }
        public string TraderStreet { get; set; }
        public string TraderPostcode { get; set; }
        public string TraderCity { get; set; }
        public string RequesterCountryCode { get; set; }
        public string RequesterVATNumber { get; set; }
        public Boolean IsValid { get; set; }
        public string TraderAddress { get; set; }
        public matchCode TraderNameMatch { get; set; }
        public Boolean TraderNameMatchSpecified { get; set; }
        public matchCode TraderCompanyTypeMatch { get; set; }
        public Boolean TraderCompanyTypeMatchSpecified { get; set; }
        public matchCode TraderStreetMatch { get; set; }
        public Boolean TraderStreetMatchSpecified { get; set; }
        public matchCode TraderPostcodeMatch { get; set; }
        public Boolean TraderPostcodeMatchSpecified { get; set; }
        public matchCode TraderCityMatch { get; set; }
        public Boolean TraderCityMatchSpecified { get; set; }
        public string RequestIdentifier { get; set; }
        public Boolean IsException { get; set; }
        /// <summary>
        /// The exception object is hidden from COM clients, which read ExceptionMessage instead.
        /// </summary>
        [ComVisible(false)]
        public Exception Exception { get; set; }
        /// <summary>
        /// Reads Exception.Message, so Exception must be set. When VATCheck sets IsException to
        /// true, it sets Exception too.
        /// </summary>
        public string ExceptionMessage { get { return Exception.Message; } }

        public override string ToString()
        {
            var s = new List<string>();
            s.Add(string.Format("CountryCode={0}", CountryCode));
            s.Add(string.Format("RequesterCountryCode={0}", RequesterCountryCode));
            s.Add(string.Format("RequesterVATNumber={0}", RequesterVATNumber));
            s.Add(string.Format("RequestIdentifier={0}", RequestIdentifier));
            s.Add(string.Format("TraderAddress={0}", TraderAddress));
            s.Add(string.Format("TraderCity={0}", TraderCity));
            s.Add(string.Format("TraderCityMatch={0}", TraderCityMatch));
            s.Add(string.Format("TraderCityMatchSpecified={0}", TraderCityMatchSpecified));
            s.Add(string.Format("TraderCompanyType={0}", TraderCompanyType));
            s.Add(string.Format("TraderCompanyTypeMatch={0}", TraderCompanyTypeMatch));
            s.Add(string.Format("TraderCompanyTypeMatchSpecified={0}", TraderCompanyTypeMatchSpecified));
            s.Add(string.Format("TraderName={0}", TraderName));
            s.Add(string.Format("TraderNameMatch={0}", TraderNameMatch));
            s.Add(string.Format("TraderNameMatchSpecified={0}", TraderNameMatchSpecified));
            s.Add(string.Format("TraderPostcode={0}", TraderPostcode));
            s.Add(string.Format("TraderPostcodeMatch={0}", TraderPostcodeMatch));
            s.Add(string.Format("TraderPostcodeMatchSpecified={0}", TraderPostcodeMatchSpecified));
            s.Add(string.Format("TraderStreet={0}", TraderStreet));
            s.Add(string.Format("TraderStreetMatch={0}", TraderStreetMatch));
            s.Add(string.Format("TraderStreetMatchSpecified={0}", TraderStreetMatchSpecified));
            s.Add(string.Format("VATNumber={0}", VATNumber));
            s.Add(string.Format("VATNumberWithCountryCode={0}", VATNumberWithCountryCode));

            // Lines are joined with CRLF, and the listing is used only when no exception was
            // recorded.
            string ss = string.Join("\r\n", s.ToArray());
            // Without an exception, the text is a valid or invalid heading followed by the field
            // lines, for example "SI1234567 is valid". With an exception, it shows only the
            // combined number and the exception message.
            if (IsException == false)
            {
                if (IsValid == false)
                    return string.Format("{0} is invalid \r\n{1}", VATNumberWithCountryCode, ss);
                return string.Format("{0} is valid \r\n{1}", VATNumberWithCountryCode, ss);
            }
            return string.Format("{0} - {1}", VATNumberWithCountryCode, ExceptionMessage);
        }
    }
}
