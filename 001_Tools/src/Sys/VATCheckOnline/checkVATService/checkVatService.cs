/*
 * Typed SOAP client for the EU VIES VAT-number service, built on SoapHttpClientProtocol. The
 * constructor takes the endpoint from appSettings or falls back to DefaultUrl. Each operation
 * passes its input values to Invoke, which sends them as document/literal wrapped elements in the
 * types namespace. It then copies the returned array back into its ref and out parameters. In that
 * array, index 0 is the return value (requestDate), followed by every ref and out parameter in
 * declaration order. Parameters that are input only get no slot.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Tools.Sys.VATCheckOnline.checkVATService
{
    /// <summary>
    /// Klient sluzby EU VIES checkVatService (tvar proxy z wsdl.exe). Adresu mozno zmenit v app.config
    /// (appSettings kluc UrlAppSettingKey) alebo vlastnostou Url.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "checkVatBinding", Namespace = "urn:ec.europa.eu:taxud:vies:services:checkVat")]
    public partial class checkVatService : SoapHttpClientProtocol
    {
        /// <summary>
        /// This key is read once in the constructor; a missing or empty value means DefaultUrl.
        /// </summary>
        public const string UrlAppSettingKey = "Tools.Sys.VATCheckOnline.checkVATService.Url";
        public const string DefaultUrl = "https://ec.europa.eu/taxation_customs/vies/services/checkVatService";
        private const string TypesNamespace = "urn:ec.europa.eu:taxud:vies:services:checkVat:types";

        public checkVatService()
        {
            string urlSetting = ConfigurationManager.AppSettings[UrlAppSettingKey];
            Url = string.IsNullOrEmpty(urlSetting) ? DefaultUrl : urlSetting;
        }

        /// <summary>
        /// The SOAPAction is empty and the style is wrapped, so the request element is named after
        /// the method and lives in TypesNamespace.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = TypesNamespace, ResponseNamespace = TypesNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("requestDate", DataType = "date")]
        public DateTime checkVat(ref string countryCode, ref string vatNumber, out bool valid,
            [XmlElement(IsNullable = true)] out string name, [XmlElement(IsNullable = true)] out string address)
        {
            // Results index 1 to 5 are the echoed countryCode and vatNumber, then valid, name and
            // address.
            object[] results = Invoke("checkVat", new object[] { countryCode, vatNumber });
            countryCode = (string)results[1];
            vatNumber = (string)results[2];
            valid = (bool)results[3];
            // name and address are nillable, so either may come back null.
            name = (string)results[4];
            address = (string)results[5];
            return (DateTime)results[0];
        }

        [SoapDocumentMethod("", RequestNamespace = TypesNamespace, ResponseNamespace = TypesNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("requestDate", DataType = "date")]
        public DateTime checkVatApprox(ref string countryCode, ref string vatNumber, [XmlElement(IsNullable = true)] ref string traderName,
            [XmlElement(IsNullable = true)] ref string traderCompanyType, ref string traderStreet, ref string traderPostcode, ref string traderCity,
            string requesterCountryCode, string requesterVatNumber, out bool valid, out string traderAddress,
            out matchCode traderNameMatch, [XmlIgnore] out bool traderNameMatchSpecified,
            out matchCode traderCompanyTypeMatch, [XmlIgnore] out bool traderCompanyTypeMatchSpecified,
            out matchCode traderStreetMatch, [XmlIgnore] out bool traderStreetMatchSpecified,
            out matchCode traderPostcodeMatch, [XmlIgnore] out bool traderPostcodeMatchSpecified,
            out matchCode traderCityMatch, [XmlIgnore] out bool traderCityMatchSpecified,
            out string requestIdentifier)
        {
            // Only the nine in and ref values are sent. requesterCountryCode and
            // requesterVatNumber are input only and take no slot in results, which is why valid is
            // at index 8.
            object[] results = Invoke("checkVatApprox", new object[] {
                countryCode, vatNumber, traderName, traderCompanyType, traderStreet, traderPostcode, traderCity, requesterCountryCode, requesterVatNumber });
            countryCode = (string)results[1];
            vatNumber = (string)results[2];
            traderName = (string)results[3];
            traderCompanyType = (string)results[4];
            traderStreet = (string)results[5];
            traderPostcode = (string)results[6];
            traderCity = (string)results[7];
            valid = (bool)results[8];
            traderAddress = (string)results[9];
            traderNameMatch = (matchCode)results[10];
            // Each Specified flag tells whether the match element before it was present in the
            // reply. When it is false, the matchCode value is only the enum default and carries no
            // information.
            traderNameMatchSpecified = (bool)results[11];
            traderCompanyTypeMatch = (matchCode)results[12];
            traderCompanyTypeMatchSpecified = (bool)results[13];
            traderStreetMatch = (matchCode)results[14];
            traderStreetMatchSpecified = (bool)results[15];
            traderPostcodeMatch = (matchCode)results[16];
            traderPostcodeMatchSpecified = (bool)results[17];
            traderCityMatch = (matchCode)results[18];
            traderCityMatchSpecified = (bool)results[19];
            requestIdentifier = (string)results[20];
            return (DateTime)results[0];
        }
    }

    /// <summary>
    /// Zhoda udaju obchodnika: 1 - zhoduje sa, 2 - nezhoduje sa, 3 - nespracovane.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:ec.europa.eu:taxud:vies:services:checkVat:types")]
    public enum matchCode
    {
        /// <summary>
        /// XmlEnum maps the wire text to the member, so Item1 is read and written as 1; renaming
        /// members does not change the XML.
        /// </summary>
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3
    }
}
