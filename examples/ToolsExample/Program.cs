// Example for the Tools library's own facilities: each subcommand calls one of them on its arguments.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml;
using Tools;
using Tools.Diagnostics;
using Tools.Sys;
using Tools.Sys.VATCheckOnline;
using Tools.Xml;

namespace ToolsExample
{
    /// <summary>
    /// Runs one subcommand against a Tools facility and prints its result. The exit code is 0 on
    /// success, 1 on any error and 2 when the usage text is shown.
    /// </summary>
    static class Program
    {
        const string Usage = @"usage: ToolsExample <command>
  vat <CCnumber> [timeoutMs]
  vat-approx <CC> <number> [name] [companyType] [street] [postcode] [city] [requesterCC] [requesterNumber]
  xml-join <a.xml> <b.xml> | xslt <doc.xml> <t.xslt>
  mail <text>                      (Trace.TraceError through the EmailTraceListener of the .config)
  event write|exist|create|delete <source> [message] | event check
  trace <sourceName>...            (TraceS.GetTrace)
  relpath <dir> <file> | process [waitSeconds] | clone <version>...";

        /// <summary>
        /// A missing position yields "" instead of throwing, so optional arguments become empty
        /// strings. Required arguments read a[i] directly, so a missing one throws and reaches the
        /// outer catch, which prints "error:" and returns 1.
        /// </summary>
        static string Arg(string[] a, int i) { return i < a.Length ? a[i] : ""; }

        static int Main(string[] a)
        {
            try
            {
                // With no arguments at all, Arg gives "", which falls to default and prints the
                // usage text.
                switch (Arg(a, 0))
                {
                    case "vat":
                        var check = new VATCheck();
                        // The timeout is 0 when not given. This inner catch reports
                        // LastVATCheckResult instead of the exception message and returns 1 before
                        // the outer catch is reached.
                        try { Console.WriteLine(check.CheckVAT(a[1], a.Length > 2 ? int.Parse(a[2]) : 0)); }
                        catch (Exception) { Console.WriteLine("error ({0}): {1}", check.LastVATCheckResult.ExceptionType, check.LastVATCheckResult); return 1; }
                        break;
                    case "vat-approx":
                        var approx = new VATCheck();
                        // Only a[1] and a[2] are required; the seven optional fields are passed as
                        // "" when absent.
                        try { Console.WriteLine(approx.CheckVATApprox(a[1], a[2], Arg(a, 3), Arg(a, 4), Arg(a, 5), Arg(a, 6), Arg(a, 7), Arg(a, 8), Arg(a, 9))); }
                        catch (Exception) { Console.WriteLine("error: " + approx.LastVATCheckApproxResult); return 1; }
                        break;
                    case "xml-join":
                        XmlDocument first = new XmlDocument(), second = new XmlDocument();
                        first.Load(a[1]);
                        second.Load(a[2]);
                        Console.WriteLine(XmlService.JoinXml(first, second).OuterXml);
                        break;
                    case "xslt":
                        Console.WriteLine(XmlService.XslTransformDocument(a[1], a[2]));
                        break;
                    case "mail":
                        // Trace.TraceError writes to every listener in Trace.Listeners; the next
                        // line names their types, which shows whether the listener from the
                        // .config was loaded.
                        Trace.TraceError(a[1]);
                        Console.WriteLine("traced to: " + string.Join(", ", Trace.Listeners.Cast<TraceListener>().Select(l => l.GetType().Name)));
                        break;
                    case "event":
                        var events = new EventStream();
                        // A bare "event" with no action throws on a[1] and ends in the outer catch
                        // with exit 1, not in the usage text.
                        switch (a[1])
                        {
                            case "write": events.WriteEvent(a[2], a.Length > 3 ? a[3] : "ToolsExample entry", EventLogEntryType.Information); Console.WriteLine("written"); break;
                            case "exist": Console.WriteLine(events.ExistSource(a[2])); break;
                            case "create": Console.WriteLine(events.CreateSource(a[2], events.DefaultLogName, true)); break;
                            case "delete": Console.WriteLine(events.DeleteSource(a[2])); break;
                            case "check": Console.WriteLine("settings: " + TraceS.CheckEventLogSettings(false, false, false, false)); break;
                            default: Console.WriteLine(Usage); return 2;
                        }
                        break;
                    case "trace":
                        // All remaining arguments are passed as source names; with none, the array
                        // is empty.
                        TraceS trace = TraceS.GetTrace(a.Skip(1).ToArray());
                        Console.WriteLine("trace source: " + trace.Name);
                        trace.TraceEvent(TraceEventType.Information, 0, "ToolsExample through " + trace.Name);
                        break;
                    case "relpath":
                        Console.WriteLine(IOService.EvaluateRelativePath(a[1], a[2]));
                        break;
                    case "process":
                        Process other = ProsessService.GetEqualProcess(Process.GetCurrentProcess());
                        Console.WriteLine(other == null ? "no other instance" : "other instance: pid " + other.Id);
                        // When no other instance is found, the current process is focused instead.
                        // The optional wait keeps this instance running; for example, "process 10"
                        // sleeps 10000 ms.
                        Console.WriteLine("focused: " + ProsessService.FocusRunningProcess(other ?? Process.GetCurrentProcess()));
                        Thread.Sleep(1000 * (a.Length > 1 ? int.Parse(a[1]) : 0));
                        break;
                    case "clone":
                        // A version string that Version.Parse rejects throws and ends in the outer
                        // catch.
                        List<Version> versions = a.Skip(1).Select(Version.Parse).ToList();
                        var copy = (List<Version>)CloningConverting.CreateDeepClone(versions);
                        // "same instance: False" for each entry shows that the deep clone created
                        // new Version objects rather than copying references.
                        for (int i = 0; i < copy.Count; i++)
                            Console.WriteLine("{0} (same instance: {1})", copy[i], ReferenceEquals(copy[i], versions[i]));
                        break;
                    default:
                        Console.WriteLine(Usage);
                        return 2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
                return 1;
            }
        }
    }
}
