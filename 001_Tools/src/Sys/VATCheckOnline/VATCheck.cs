/*
 * Validates VAT numbers online through the checkVatService client, either plainly or with
 * approximate matching of trader details. CheckVAT splits a combined number and passes it to
 * CheckVATInCountry, while CheckVATApprox calls the service directly. Each method stores its
 * outcome in LastVATCheckResult or LastVATCheckApproxResult before returning. On failure it stores
 * a record with IsException and the exception, then rethrows, so callers can read the outcome even
 * after catching. Every call overwrites these two properties of the instance.
 */
using System;
using Tools.Sys.VATCheckOnline.checkVATService;
using System.Runtime.InteropServices;

namespace Tools.Sys.VATCheckOnline
{
    public class VATCheck
    {
        /// <summary>
        /// Outcome of the latest CheckVAT or CheckVATInCountry call, whether it succeeded or
        /// failed.
        /// </summary>
        VATCheckResult lastVATCheckResult;
        /// <summary>
        /// Outcome of the latest CheckVATApprox call.
        /// </summary>
        VATCheckApproxResult lastVATCheckApproxResult;

        public VATCheckResult LastVATCheckResult
        {
            get { return lastVATCheckResult; }
            set { lastVATCheckResult = value; }
        }

        public VATCheckApproxResult LastVATCheckApproxResult
        {
            get { return lastVATCheckApproxResult; }
            set { lastVATCheckApproxResult = value; }
        }

        /// <summary>
        /// Glej http://ec.europa.eu/taxation_customs/vies/faqvies.do#item_11
        /// </summary>
        /// <param name="vatNumberWithCountryCode">Stevilka ddv z id drzave brez presledkov v obliki SI1234567</param>
        [ComVisible(true)]
        public VATCheckResult CheckVAT(string vatNumberWithCountryCode, int maxWaitTimeMs)
        {
            try
            {
                // A null or empty input is raised as ArgumentNullException, which
                // VATCheckResult.ExceptionType treats as a format error.
                if (string.IsNullOrEmpty(vatNumberWithCountryCode))
                {
                    throw new ArgumentNullException("vatNumberWithCountryCode", "Invalid format. VAT number can not be empty.");
                }
                // Needs two country letters plus at least two more characters. For example,
                // "SI1234567" passes and is split below into "SI" and "1234567".
                if (vatNumberWithCountryCode.Length < 4)
                {
                    throw new FormatException("Invalid format. VAT is short.");
                }
                //http://ec.europa.eu/taxation_customs/tin/tinByCountry.html?locale=en
                //http://ec.europa.eu/taxation_customs/tin/items/specifications_en_principles.htm
                return CheckVATInCountry(vatNumberWithCountryCode.Substring(0, 2), vatNumberWithCountryCode.Substring(2), maxWaitTimeMs);
            }
            catch (Exception ex)
            {
                // This replaces the record CheckVATInCountry stored in its own catch, so after a
                // failure the kept record holds only the exception, not the code and number.
                LastVATCheckResult = new VATCheckResult()
                {
                    IsException = true,
                    Exception = ex,
                };
                throw ex;
            }
        }


        /// <summary>
        /// Glej http://ec.europa.eu/taxation_customs/vies/faqvies.do#item_11
        /// </summary>
        /// <param name="countryCode">2-crkna koda drzave</param>
        /// <param name="vatNumber">Stevilka ddv brez id-kode drzave in brez presledkov</param>
        [ComVisible(true)]
        public VATCheckResult CheckVATInCountry(string countryCode, string vatNumber, int maxWaitTimeMs)
        {
            try
            {
                if (string.IsNullOrEmpty(countryCode))
                {
                    throw new ArgumentNullException("countryCode", "Invalid format. Country code can not be empty.");
                }

                if (string.IsNullOrEmpty(vatNumber))
                {
                    throw new ArgumentNullException("vatNumber", "Invalid format. VAT number can not be empty.");
                }

                // The country code is upper-cased and both values are trimmed before the call, so
                // " si" becomes "SI".
                countryCode = countryCode.ToUpper();
                countryCode = countryCode.Trim();
                vatNumber = vatNumber.Trim();

                string traderName = "";
                string traderStreet = "";
                Boolean valid;

                checkVatService service = new checkVatService();
                // A zero or negative wait falls back to 20000 ms, that is 20 seconds. The client's
                // Timeout takes milliseconds.
                if (maxWaitTimeMs <= 0)
                    maxWaitTimeMs = 20000;
                service.Timeout = maxWaitTimeMs;
                // Code and number are passed by ref, so the stored result holds them as they stand
                // after the call, together with the trader name and street the service returns.
                service.checkVat(ref countryCode, ref vatNumber, out valid, out traderName, out traderStreet);

                LastVATCheckResult = new VATCheckResult()
                {
                    Address = traderStreet,
                    CountryCode = countryCode,
                    Name = traderName,
                    IsValid = valid,
                    VATNumber = vatNumber,
                };

                return LastVATCheckResult;
            }
            catch (Exception ex)
            {
                // The catch sees the parameters only as far as they were normalised before the
                // failure, so the record may hold trimmed or untrimmed values.
                LastVATCheckResult = new VATCheckResult()
                {
                    CountryCode = countryCode,
                    VATNumber = vatNumber,
                    IsException = true,
                    Exception = ex
                };
                throw ex;
            }
        }

        /// <summary>
        /// Glej http://ec.europa.eu/taxation_customs/vies/faqvies.do#item_11
        /// </summary>
        /// <param name="countryCode">2-crkna koda drzave</param>
        /// <param name="vatNumber">Stevilka ddv brez id-kode drzave in brez presledkov</param>
        public VATCheckApproxResult CheckVATApprox(string countryCode, string vatNumber, string traderName, string traderCompanyType, string traderStreet, string traderPostcode, string traderCity, string requesterCountryCode, string requesterVatNumber)
        {
            try
            {
                // Each match code from the service comes with a Specified flag that tells whether
                // the response contained that element. Both are copied into the result.
                matchCode traderNameMatchTmp, trackStreetMatchTmp, traderCityMatchTmp, traderCompanyTypeMatchTmp, traderPostcodeMatchTmp;
                bool traderNameMatchSpecifiedTmp, traderStreetMatchSpecifiedTmp, traderCityMatchSpecifiedTmp, traderCompanyTypeMatchSpecifiedTmp, traderPostcodeMatchSpecifiedTmp;
                string requestIdentifierTmp = "";
                string traderAddress = "";
     
                Boolean valid;

                // Unlike CheckVATInCountry, this method checks no input and sets no timeout. The
                // client's own default applies, and empty values go to the service as given.
                checkVatService service = new checkVatService();

                // Trader fields are passed by ref and may change during the call. The requester
                // code and number are sent as input only.
                service.checkVatApprox(ref countryCode, ref vatNumber, ref traderName, ref traderCompanyType, ref traderStreet, ref traderPostcode, ref traderCity,
                                        requesterCountryCode, requesterVatNumber,
                                        out valid, out traderAddress,
                                            out traderNameMatchTmp, out traderNameMatchSpecifiedTmp,
                                            out traderCompanyTypeMatchTmp, out traderCompanyTypeMatchSpecifiedTmp,
                                            out trackStreetMatchTmp, out traderStreetMatchSpecifiedTmp,
                                            out traderPostcodeMatchTmp, out traderPostcodeMatchSpecifiedTmp,
                                            out traderCityMatchTmp, out traderCityMatchSpecifiedTmp,
                                            out requestIdentifierTmp    
                                        );

                LastVATCheckApproxResult = new VATCheckApproxResult()
                {
                    CountryCode = countryCode,
                    Exception = null,
                    IsException = false,
                    IsValid = valid,
                    RequesterCountryCode = requesterCountryCode,
                    RequesterVATNumber = requesterVatNumber,
                    RequestIdentifier = requestIdentifierTmp,
                    TraderAddress = traderAddress,
                    TraderCity = traderCity,
                    TraderCityMatch = traderCityMatchTmp,
                    TraderCityMatchSpecified = traderCityMatchSpecifiedTmp,
                    TraderCompanyType = traderCompanyType,
                    TraderCompanyTypeMatch = traderCompanyTypeMatchTmp,
                    TraderCompanyTypeMatchSpecified = traderCompanyTypeMatchSpecifiedTmp,
                    TraderName = traderName,
                    TraderNameMatch = traderNameMatchTmp,
                    TraderNameMatchSpecified = traderNameMatchSpecifiedTmp,
                    TraderPostcode = traderPostcode,
                    TraderPostcodeMatch = traderPostcodeMatchTmp,
                    TraderPostcodeMatchSpecified = traderPostcodeMatchSpecifiedTmp,
                    TraderStreet = traderStreet,
                    TraderStreetMatch = trackStreetMatchTmp,
                    TraderStreetMatchSpecified = traderStreetMatchSpecifiedTmp,
                    VATNumber = vatNumber
                };

                return LastVATCheckApproxResult;
            }
            catch (Exception ex)
            {
                // Keeps the submitted values, so the failure record shows what was sent to the
                // service.
                LastVATCheckApproxResult = new VATCheckApproxResult()
                {
                    CountryCode = countryCode,
                    Exception = ex,
                    IsException = true,
                    RequesterCountryCode = requesterCountryCode,
                    RequesterVATNumber = requesterVatNumber,
                    TraderCity = traderCity,
                    TraderCompanyType = traderCompanyType,
                    TraderName = traderName,
                    TraderPostcode = traderPostcode,
                    TraderStreet = traderStreet,
                    VATNumber = vatNumber
                };
                throw ex;
            }
        }
    }
}
