// Stand-in for the Czech EET service (operation OdeslaniTrzby, schema http://fs.mfcr.cz/eet/schema/v3), not the real one.
// It checks the request's envelope signature, the seller's DIC against the signing certificate's CN, the PKP against the
// certificate's public key and BKP = SHA-1(PKP), and answers signed with its own certificate: a FIK derived from the BKP and
// message uuid, or eet:Chyba with EET's code, plus eet:Varovani when the sale date is far from now. Usage:
//   mono EetService.exe <port> <service.pfx> <password> [--delay <ms>]      (certificates: make-cert.sh)
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using Tools.Soap;

namespace EetService
{
    public class EetStandIn
    {
        const string Ns = "http://fs.mfcr.cz/eet/schema/v3";
        const string DateFormat = "yyyy-MM-ddTHH:mm:sszzz";
        readonly X509Certificate2 serviceCert;
        readonly HttpListener listener = new HttpListener();

        /// <summary>Wait before answering (ms), to try the client's timeout.</summary>
        public int Delay { get; set; }

        public EetStandIn(X509Certificate2 serviceCert) { this.serviceCert = serviceCert; }

        public void Start(int port) {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() => {
                while (listener.IsListening) {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        void Handle(HttpListenerContext ctx) {
            try {
                string request;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) request = reader.ReadToEnd();
                if (Delay > 0) Thread.Sleep(Delay);
                byte[] answer = new UTF8Encoding(false).GetBytes(Answer(request));
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = answer.Length;
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.Close();
            }
            catch (Exception ex) { Console.Error.WriteLine(ex.Message); try { ctx.Response.Abort(); } catch { } }
        }

        /// <summary>The signed SOAP answer to one OdeslaniTrzby request.</summary>
        public string Answer(string request) {
            var answer = new XmlDocument();
            XmlElement odpoved = answer.CreateElement("eet", "Odpoved", Ns);
            XmlElement hlavicka = Child(odpoved, "Hlavicka");
            (int kod, string text)? chyba = null;
            XmlElement hl = null, data = null;
            string bkp = null;
            try {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.LoadXml(request);
                var nsm = new XmlNamespaceManager(doc.NameTable);
                nsm.AddNamespace("eet", Ns);
                hl = doc.SelectSingleNode("//eet:Trzba/eet:Hlavicka", nsm) as XmlElement;
                data = doc.SelectSingleNode("//eet:Trzba/eet:Data", nsm) as XmlElement;
                var pkpEl = doc.SelectSingleNode("//eet:Trzba/eet:KontrolniKody/eet:pkp", nsm);
                bkp = doc.SelectSingleNode("//eet:Trzba/eet:KontrolniKody/eet:bkp", nsm)?.InnerText;
                if (hl == null || data == null || pkpEl == null || bkp == null || hl.GetAttribute("uuid_zpravy") == "")
                    chyba = (3, "XML zprava nevyhovela kontrole XML schematu");
                else {
                    hlavicka.SetAttribute("uuid_zpravy", hl.GetAttribute("uuid_zpravy"));
                    hlavicka.SetAttribute("bkp", bkp);
                    X509Certificate2 cert = SignerCertificate(doc);
                    byte[] pkp = Convert.FromBase64String(pkpEl.InnerText);
                    string token = string.Join("|", new[] { "dic_popl", "id_provoz", "id_pokl", "porad_cis", "dat_trzby", "celk_trzba" }.Select(data.GetAttribute));
                    if (cert == null)
                        chyba = (4, "Neplatny podpis SOAP zpravy");
                    else if (!string.Equals(data.GetAttribute("dic_popl"), cert.GetNameInfo(X509NameType.SimpleName, false), StringComparison.OrdinalIgnoreCase))
                        chyba = (6, "DIC poplatnika v datove zprave se neshoduje s DIC v certifikatu");
                    else if (!cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(token), pkp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        chyba = (5, "Neplatny podpisovy kod poplatnika (PKP)");
                    else if (!string.Equals(bkp, Bkp(pkp), StringComparison.OrdinalIgnoreCase))
                        chyba = (5, "Neplatny kontrolni bezpecnostni kod poplatnika (BKP)");
                    else if (hl.GetAttribute("overeni") == "true")
                        chyba = (0, "Datovou zpravu evidovane trzby v overovacim modu se podarilo zpracovat");
                }
            }
            catch (XmlException) { chyba = (3, "XML zprava nevyhovela kontrole XML schematu"); }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException) { chyba = (5, "Neplatny podpisovy kod poplatnika (PKP)"); }

            string now = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture);
            hlavicka.SetAttribute(chyba == null ? "dat_prij" : "dat_odmit", now);
            if (chyba == null)
                Child(odpoved, "Potvrzeni").SetAttribute("fik", Fik(bkp, hl.GetAttribute("uuid_zpravy")));
            else {
                XmlElement error = Child(odpoved, "Chyba", chyba.Value.text);
                error.SetAttribute("kod", chyba.Value.kod.ToString());
                if (chyba.Value.kod == 0) error.SetAttribute("test", "true");
            }
            if (chyba == null || chyba.Value.kod == 0) {
                DateTime sold;
                if (DateTime.TryParse(data.GetAttribute("dat_trzby"), CultureInfo.InvariantCulture, DateTimeStyles.None, out sold)) {
                    if (sold > DateTime.Now.AddMinutes(5))
                        Child(odpoved, "Varovani", "Datum a cas prijeti trzby je novejsi nez datum a cas prijeti zpravy").SetAttribute("kod_varov", "4");
                    else if (sold < DateTime.Now.AddDays(-2))
                        Child(odpoved, "Varovani", "Datum a cas prijeti trzby je vyrazne v minulosti").SetAttribute("kod_varov", "5");
                }
            }
            Console.WriteLine("{0} uuid={1} dic={2} porad_cis={3}: {4}", now, hl?.GetAttribute("uuid_zpravy"), data?.GetAttribute("dic_popl"),
                data?.GetAttribute("porad_cis"), odpoved.LastChild.OuterXml);

            var message = new SOAPMessage();
            message.SetMessageBody(odpoved);
            message.SetCertificate(serviceCert);
            return message.GetXml().OuterXml;
        }

        /// <summary>The certificate in the signature's KeyInfo, if the signature covers the whole envelope and is valid with it.</summary>
        static X509Certificate2 SignerCertificate(XmlDocument doc) {
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1) return null;
            try {
                var signed = new SignedXml(doc);
                signed.LoadXml((XmlElement)signatures[0]);
                X509Certificate2 cert = signed.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                bool wholeEnvelope = signed.SignedInfo.References.Cast<Reference>().All(r => r.Uri == "");
                // Passing true to CheckSignature verifies the signature with the certificate taken
                // from KeyInfo alone, without building or checking that certificate's chain. The
                // real service accepts only certificates issued by the EET certification
                // authority, so a self-made certificate passes here but not there.
                return cert != null && wholeEnvelope && signed.CheckSignature(cert, true) ? cert : null;
            }
            catch (CryptographicException) { return null; }
        }

        static string Bkp(byte[] pkp) {
            string hex;
            using (var sha1 = SHA1.Create()) hex = string.Concat(sha1.ComputeHash(pkp).Select(b => b.ToString("x2")));
            return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 8, 8)));
        }

        /// <summary>FIK (8-4-4-4-12-2 hex) derived from the sale's BKP and the message uuid.</summary>
        static string Fik(string bkp, string uuid) {
            string hex;
            using (var sha = SHA256.Create()) hex = string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(bkp.ToLowerInvariant() + "|" + uuid)).Select(b => b.ToString("x2")));
            return string.Join("-", new[] { 0, 8, 12, 16, 20, 32 }.Zip(new[] { 8, 4, 4, 4, 12, 2 }, (start, length) => hex.Substring(start, length)));
        }

        static XmlElement Child(XmlElement parent, string name, string text = null) {
            XmlElement element = parent.OwnerDocument.CreateElement("eet", name, Ns);
            if (text != null) element.InnerText = text;
            parent.AppendChild(element);
            return element;
        }
    }

    static class Program
    {
        static int Main(string[] args) {
            if (args.Length < 3) { Console.Error.WriteLine("usage: EetService <port> <service.pfx> <password> [--delay <ms>]"); return 2; }
            var service = new EetStandIn(new X509Certificate2(args[1], args[2], X509KeyStorageFlags.Exportable));
            if (args.Length > 4 && args[3] == "--delay") service.Delay = int.Parse(args[4]);
            service.Start(int.Parse(args[0]));
            Console.WriteLine("EET stand-in on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
