using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Tools.Sys;
using Tools.Sys.VATCheckOnline;
using Tools.Xml;
using Xunit;

namespace Tests
{
    public class ToolsJobsTests
    {
        // Tools takes the VIES URL and the SMTP settings from the .config, so those jobs run in an AppDomain with its own .config.
        public class Jobs : MarshalByRefObject
        {
            /// <summary>
            /// Exceptions are turned into text such as "None WebException Timeout" (ExceptionType,
            /// exception class, WebException status, which is empty for other exceptions), so the
            /// caller compares a plain string.
            /// </summary>
            public string Vat(string number, int ms) {
                var check = new VATCheck();
                try { return check.CheckVAT(number, ms).ToString(); }
                catch (Exception) { var r = check.LastVATCheckResult; return r.ExceptionType + " " + r.Exception.GetType().Name + " " + (r.Exception as WebException)?.Status; }
            }
            public string Approx(string name, string city) => new VATCheck().CheckVATApprox("SK", "2020123456", name, "", "", "", city, "CZ", "12345678").ToString();
            public void TraceError(string text) => System.Diagnostics.Trace.TraceError(text);
            public void TraceError(string format, string arg) => System.Diagnostics.Trace.TraceError(format, arg);
        }

        static int FreePort() {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static Jobs InDomain(string viesUrl, int smtpPort) {
            // Once a SOAP client exists, Mono reads the .config again as <base dir>/<entry assembly, else System.Web.dll>.config.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "System.Web.dll.config");
            // The trace listener mails every TraceError through the SMTP settings in this same
            // file, here on loopback at smtpPort.
            File.WriteAllText(config, $@"<configuration><appSettings><add key='{Tools.Sys.VATCheckOnline.checkVATService.checkVatService.UrlAppSettingKey}' value='{viesUrl}'/></appSettings>
<system.net><mailSettings><smtp><network host='127.0.0.1' port='{smtpPort}'/></smtp></mailSettings></system.net>
<system.diagnostics><trace><listeners><add name='mail' type='Tools.Diagnostics.EmailTraceListener, Tools' initializeData=""ToAddress='support@example.test' SubjectPrefix='[ToolsJobs]' UseWebConfigSMTP='true'""/></listeners></trace></system.diagnostics></configuration>");
            var domain = AppDomain.CreateDomain("jobs", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // Jobs derives from MarshalByRefObject, so this returns a proxy and its calls run
            // inside the new domain with its own config.
            return (Jobs)domain.CreateInstanceAndUnwrap(typeof(Jobs).Assembly.FullName, typeof(Jobs).FullName);
        }

        static readonly string viesUrl = StartVies();

        static string StartVies() {
            int port = FreePort();
            ViesStandIn.Vies.Start(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "register.txt"));
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public void VatCheck_ValidInvalidAndFormatError() {
            // These checks send no mail, so the SMTP port does not matter here.
            Jobs jobs = InDomain(viesUrl, 1);
            Assert.StartsWith("SK2020123456 is valid, Kelp Systems s.r.o.", jobs.Vat("SK2020123456", 5000));
            Assert.Equal("SK0000000000 is invalid", jobs.Vat("SK0000000000", 5000));
            // A malformed number comes back through the catch path as a FormatException.
            Assert.StartsWith("FormatException ", jobs.Vat("XX12", 5000));
        }

        [Fact]
        public void VatCheck_ServiceNotAnswering_TimesOut() {
            // This listener accepts the connection but never answers, so the 2000 ms limit runs
            // out and the check gives ExceptionType None with a WebException Timeout.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            Assert.Equal("None WebException Timeout", InDomain("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/", 1).Vat("SK2020123456", 2000));
            silent.Stop();
        }

        [Fact]
        public void VatCheckApprox_GivesMatchCodes() {
            // The name differs from the register only in case and a doubled space, and it still
            // gives a name match code.
            string result = InDomain(viesUrl, 1).Approx("KELP  systems s.r.o.", "Prešov");
            Assert.Contains("TraderNameMatch=Item1", result);
            Assert.Contains("TraderCityMatch=Item2", result);
            // No street is passed, so no street match is reported.
            Assert.Contains("TraderStreetMatchSpecified=False", result);
        }

        [Fact]
        public void XmlService_JoinsAndTransforms() {
            XmlDocument first = new XmlDocument(), second = new XmlDocument();
            first.LoadXml("<a><i>1</i></a>");
            second.LoadXml("<b><i>2</i><i>3</i></b>");
            // JoinXml appends the children of the second root to the first root; the second root
            // element itself is dropped.
            XmlService.JoinXml(first, second);
            Assert.Equal("<a><i>1</i><i>2</i><i>3</i></a>", first.OuterXml);
            string xsl = Path.GetTempFileName();
            File.WriteAllText(xsl, "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform'><xsl:template match='/'><sum><xsl:value-of select='sum(//i)'/></sum></xsl:template></xsl:stylesheet>");
            // The stylesheet sums every i element: 1 + 2 + 3 = 6.
            Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><sum>6</sum>", XmlService.XslTransformDocument(first, xsl));
        }

        [Fact]
        public void EmailTraceListener_TraceErrorBecomesOneMail() {
            int port = FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            var sink = SmtpSink.Sink.Start(port, folder);
            // The VIES URL is unused; only TraceError runs, and the listener should send exactly
            // one mail to the sink.
            InDomain("http://127.0.0.1:1/", port).TraceError("disk full");
            sink.Stop();
            string mail = File.ReadAllText(Directory.GetFiles(folder).Single());
            Assert.Contains("Subject: [ToolsJobs] Error disk full", mail);
            // The body starts after the first blank line that ends the headers, and it is base64
            // of UTF-8 text.
            string body = mail.Substring(mail.IndexOf("\r\n\r\n") + 4);
            Assert.StartsWith("disk full", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
        }

        [Fact]
        public void EmailTraceListener_FormattedTraceErrorMailsItsText() {
            int port = FreePort();
            string folder = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
            var sink = SmtpSink.Sink.Start(port, folder);
            // The formatted overload must mail the formatted text, "disk C: full", not the format
            // string.
            InDomain("http://127.0.0.1:1/", port).TraceError("disk {0} full", "C:");
            sink.Stop();
            string mail = File.ReadAllText(Directory.GetFiles(folder).Single());
            Assert.Contains("Subject: [ToolsJobs] Error disk C: full", mail);
            string body = mail.Substring(mail.IndexOf("\r\n\r\n") + 4);
            Assert.StartsWith("disk C: full", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
        }

        [Fact]
        public void IOService_EvaluatesRelativePath() {
            string root = Path.GetTempPath();
            // From root/UpDir/MainDir to root/Data/File.jpg the path goes up two folders:
            // ../../Data/File.jpg.
            Assert.Equal(Path.Combine("..", "..", "Data", "File.jpg"), IOService.EvaluateRelativePath(Path.Combine(root, "UpDir", "MainDir"), Path.Combine(root, "Data", "File.jpg")));
            // "a" and "A" count as the same folder, and a path below the base comes back with a
            // leading "./".
            Assert.Equal("." + Path.DirectorySeparatorChar + Path.Combine("b", "c.txt"), IOService.EvaluateRelativePath(Path.Combine(root, "a"), Path.Combine(root, "A", "b", "c.txt")));
        }
    }
}
