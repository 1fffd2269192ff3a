/*
 * Resolves a host to IP addresses, turning an IP literal directly into an address and asking DNS
 * for anything else. With useBackup, each successful lookup is written to a tab-separated backup
 * file and a failed one is answered from that file. PublicResolver offers one shared instance,
 * whose file access is serialized by fileLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Tools.Net.Dns
{
    /// <summary>
    /// Preklad mena servera na IP adresy. Uspesne preklady sa ukladaju do zalozneho suboru
    /// (riadok: meno a adresy oddelene tabulatorom), z ktoreho sa citaju, ked DNS nie je dostupne.
    /// </summary>
    public class DnsResolver
    {
        private static readonly DnsResolver publicResolver = new DnsResolver();
        public static DnsResolver PublicResolver
        {
            get { return publicResolver; }
        }

        private readonly object fileLock = new object();

        public string BackupFileName { get; set; } = "DnsBackup.txt";
        /// <summary>
        /// The default folder is a Tools directory under the local application data folder;
        /// SaveBackup creates it when it is missing.
        /// </summary>
        public DirectoryInfo BackupLocation { get; set; } = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Tools"));

        private string BackupFilePath
        {
            get { return Path.Combine(BackupLocation.FullName, BackupFileName); }
        }

        /// <summary>
        /// Adresa, ak je text IP adresa; inak null.
        /// </summary>
        public IPAddress ConvertToIPAddress(string address)
        {
            IPAddress ip;
            // Blank text gives null without parsing; other text is trimmed first, so a literal
            // with spaces around it still parses.
            return !string.IsNullOrWhiteSpace(address) && IPAddress.TryParse(address.Trim(), out ip) ? ip : null;
        }

        /// <summary>
        /// Prelozi meno cez DNS. Pri uspechu (addressError = false) ulozi adresy do zalozneho suboru, ak useBackup;
        /// pri neuspechu (addressError = true) vrati adresy zo zalozneho suboru, ak useBackup, inak prazdny zoznam.
        /// </summary>
        public List<IPAddress> ResolveDns(string host, bool useBackup, ref bool addressError)
        {
            IPAddress ip = ConvertToIPAddress(host);
            // An IP literal returns at once with addressError cleared, touching neither DNS nor
            // the backup file.
            if (ip != null)
            {
                addressError = false;
                return new List<IPAddress>() { ip };
            }
            try
            {
                List<IPAddress> ips = System.Net.Dns.GetHostAddresses(host).ToList();
                // An empty answer counts as a failure just like an exception, so both fall through
                // to the backup.
                if (ips.Count > 0)
                {
                    addressError = false;
                    if (useBackup)
                        SaveBackup(host, ips);
                    return ips;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("DnsResolver: {0}: {1}", host, ex.Message);
            }
            addressError = true;
            return useBackup ? LoadBackup(host) : new List<IPAddress>();
        }

        private Dictionary<string, string> ReadBackupFile()
        {
            // Hosts compare case-insensitively, so "Server" and "server" share one entry; a line
            // without a tab or starting with one is skipped, and the last line for a host wins.
            Dictionary<string, string> lines = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (File.Exists(BackupFilePath))
                foreach (string line in File.ReadAllLines(BackupFilePath))
                {
                    int i = line.IndexOf('\t');
                    if (i > 0)
                        lines[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return lines;
        }

        private void SaveBackup(string host, List<IPAddress> ips)
        {
            try
            {
                // The read and rewrite run under fileLock so two saves on this instance can't drop
                // each other's host. The whole file is rewritten: a new lookup of host A with two
                // addresses replaces A's line with A and both addresses, tab-separated, and keeps
                // the other hosts.
                lock (fileLock)
                {
                    Dictionary<string, string> lines = ReadBackupFile();
                    lines[host] = string.Join("\t", ips.Select(x => x.ToString()));
                    BackupLocation.Create();
                    File.WriteAllLines(BackupFilePath, lines.Select(x => x.Key + "\t" + x.Value));
                }
            }
            catch (Exception ex)
            {
                // Write errors are only traced, so a failed save doesn't affect the DNS result
                // returned.
                System.Diagnostics.Trace.TraceWarning("DnsResolver: zápis '{0}': {1}", BackupFilePath, ex.Message);
            }
        }

        private List<IPAddress> LoadBackup(string host)
        {
            List<IPAddress> result = new List<IPAddress>();
            try
            {
                string value;
                lock (fileLock)
                    if (ReadBackupFile().TryGetValue(host, out value))
                        foreach (string s in value.Split('\t'))
                        {
                            // Entries that don't parse are skipped, and a missing file, unknown
                            // host or read error gives an empty list.
                            IPAddress ip = ConvertToIPAddress(s);
                            if (ip != null)
                                result.Add(ip);
                        }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("DnsResolver: čítanie '{0}': {1}", BackupFilePath, ex.Message);
            }
            return result;
        }
    }
}
