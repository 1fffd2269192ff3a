// Stand-in for the EU VIES checkVatService (outside software, not the project's code): a SOAP 1.1 endpoint that
// answers checkVat and checkVatApprox from the register file beside it (read on every request).
// Usage: mono ViesStandIn.exe <port> [register.txt]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace ViesStandIn
{
    public static class Vies
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Ns = "urn:ec.europa.eu:taxud:vies:services:checkVat:types";
        static readonly string[] Countries = "AT BE BG CY CZ DE DK EE EL ES FI FR HR HU IE IT LT LU LV MT NL PL PT RO SE SI SK XI".Split(' ');
        static readonly string[] TraderFields = { "traderName", "traderCompanyType", "traderStreet", "traderPostcode", "traderCity" };

        static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "register.txt"));
            Console.WriteLine("VIES stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string registerPath)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => { while (listener.IsListening) try { Serve(listener.GetContext(), registerPath); } catch (Exception) { } }) { IsBackground = true }.Start();
            return listener;
        }

        // Register line for CC+number, or null: [0] number, [1] valid|invalid, [2] name, [3] company type, [4] street, [5] postcode, [6] city.
        static string[] Find(string registerPath, string ccVat)
        {
            return File.ReadAllLines(registerPath).Where(l => !l.StartsWith("#")).Select(l => l.Split('|'))
                .FirstOrDefault(p => p.Length >= 7 && p[0].Trim().Equals(ccVat, StringComparison.OrdinalIgnoreCase));
        }

        static string Norm(string s) { return Regex.Replace(s.Trim().ToUpperInvariant(), @"\s+", " "); }

        static XElement E(string name, string value) { return new XElement(Ns + name, value); }

        static void Serve(HttpListenerContext ctx, string registerPath)
        {
            XElement req = XDocument.Load(ctx.Request.InputStream).Descendants(Soap + "Body").Elements().First();
            Func<string, string> arg = n => ((string)req.Elements().FirstOrDefault(e => e.Name.LocalName == n) ?? "").Trim();
            string cc = arg("countryCode").ToUpperInvariant(), vat = arg("vatNumber"), rcc = arg("requesterCountryCode"), rvat = arg("requesterVatNumber");
            string[] r = Find(registerPath, cc + vat), q = rcc + rvat == "" ? null : Find(registerPath, rcc + rvat);
            bool valid = r != null && r[1].Trim() == "valid";
            // Only these three faults are ever raised. The real service can also fault with
            // MS_UNAVAILABLE, TIMEOUT or SERVICE_UNAVAILABLE, and none of them comes from here.
            string fault = !Countries.Contains(cc) || !Regex.IsMatch(vat, @"^[0-9A-Za-z+*.]{2,12}$") ? "INVALID_INPUT"
                : req.Name.LocalName != "checkVat" && req.Name.LocalName != "checkVatApprox" ? "INVALID_REQUEST"
                : rcc + rvat != "" && (q == null || q[1].Trim() != "valid") ? "INVALID_REQUESTER_INFO" : null;
            XElement answer;
            if (fault != null)
                answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", fault));
            else
            {
                string address = valid ? r[4] + "\n" + r[5] + " " + r[6] : "---";
                answer = new XElement(Ns + (req.Name.LocalName + "Response"), E("countryCode", cc), E("vatNumber", vat),
                    E("requestDate", DateTimeOffset.Now.ToString("yyyy-MM-ddzzz")), E("valid", valid ? "true" : "false"));
                if (req.Name.LocalName == "checkVat")
                    answer.Add(E("name", valid ? r[2] : "---"), E("address", address));
                else
                {
                    answer.Add(E("traderName", valid ? r[2] : "---"), E("traderCompanyType", valid ? r[3] : "---"), E("traderAddress", address));
                    for (int i = 2; i < TraderFields.Length; i++)
                        answer.Add(E(TraderFields[i], valid ? r[2 + i] : ""));
                    // Match codes only for the trader fields the request gave: 1 = match, 2 = no match.
                    for (int i = 0; i < TraderFields.Length; i++)
                        if (valid && arg(TraderFields[i]) != "")
                            answer.Add(E(TraderFields[i] + "Match", Norm(arg(TraderFields[i])) == Norm(r[2 + i]) ? "1" : "2"));
                    if (q != null)
                        answer.Add(E("requestIdentifier", "WAPI" + Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant()));
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)).ToString(SaveOptions.DisableFormatting));
            ctx.Response.StatusCode = fault != null ? 500 : 200;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }
    }
}
