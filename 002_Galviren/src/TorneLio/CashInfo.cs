/*
 * Describes a cash register from a flat list of integers. The constructor stores the list and logs
 * one informational line summarising the device, and each property decodes its value on demand
 * from a fixed position in that list. The second accessor argument matches the gap to the next
 * field; for example, Name starts at 3 with 10 and runs up to PrinterType at 13. Positions 0 to 31
 * hold the string fields, 32 to 51 and 60 to 63 hold two-wide integers, and 52 to 59 hold two
 * four-wide values read as doubles. The ComponentModel attributes decide how each property appears
 * in a property grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.ComponentModel.Design;
using Classes = Galviren.Classes;

namespace TorneLio
{
    [System.Runtime.InteropServices.ProgId("Kelp.Galviren.TorneLioRegister.CashInfo")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("dd62dcee-3c32-4769-97e3-b675d91e6fb0")]
    public class CashInfo : FlagBase
    {
        public CashInfo(List<int> data)
        {
            // A null list becomes an empty one, so the stored Data is not null right after
            // construction and the lambdas over data below have a list to enumerate.
            data = (data == null) ? new List<int>() : data;

            // Data must be assigned before the try block, because the log message reads Name,
            // PrinterType, the firmware text and the counts through getters that decode from Data.
            this.Data = data;
            try
            {
                Dictionary<string, object> properties = new Dictionary<string, object>();

                // Raw values are added only in debug mode, passed to Join with a '-' separator;
                // otherwise no key=value pairs are formatted into the message.
                if (Classes.GlobalGalviren.IsDebugMode)
                {
                    properties.Add("RawData", Classes.GlobalGalviren.Join(data.Select(x => x.ToString()).ToList(), "-"));
                }

                // The outer format puts the device summary ({1}) ahead of the key=value pairs
                // ({0}), which are separated by '; '.
                Classes.GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, string.Format("Pokladňa {1} {0}",
                    Classes.GlobalGalviren.Join(properties.Select(y => string.Format("{0}={1}", y.Key, y.Value)).ToList(), "; "),
                    string.Format("{0} {1}, FW v{2}, počet PLU/DPH/DPT: {4}/{5}/{6}", this.Name, this.PrinterType, this.FirmwareVersionStr, this.ProtocolVersion, this.CountPlu, this.CountDph, this.CountDpt)
                    ), false);
            }
            catch (Exception e)
            {
                // This catches any exception thrown while building or sending the message,
                // including one from a getter decoding Data, so construction still completes. The
                // raw values are passed along joined with '-', whether or not debug mode is on.
                Classes.GlobalGalviren.HandleException(e, false, Classes.GlobalGalviren.Join(data.Select(x => x.ToString()).ToList(), "-"));
            }

        }

        [System.ComponentModel.DisplayName("")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(false)]
        public string CountryCode
        {
            get { return this.GetString(0, 3); }
        }

        [System.ComponentModel.DisplayName("Názov")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public string Name
        {
            get { return this.GetString(3, 10); }
        }

        [System.ComponentModel.DisplayName("Typ tlačiarne")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public string PrinterType
        {
            get { return this.GetString(13, 3); }
        }

        [System.ComponentModel.DisplayName("Displaj")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("Typ displeja 'účtujúceho/zákazníka' (napríklad: 'A/S', pričom 'A' znamená alfanumerický, 'S' segmentový)")]
        [System.ComponentModel.Browsable(true)]
        public string DisplayType
        {
            get { return this.GetString(16, 4); }
        }

        [System.ComponentModel.DisplayName("Fiškalicácia")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public string IsFiscal
        {
            // This returns the raw twelve-position text as a string, not a bool.
            get { return this.GetString(20, 12); }
        }

        [System.ComponentModel.DisplayName("Verzia FW")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(false)]
        public int FimwareVersion
        {
            // This is the raw numeric firmware version and is hidden in grids; FirmwareVersionStr
            // shows it formatted.
            get { return this.GetInt(32, 2); }
        }

        [System.ComponentModel.DisplayName("Versia FW")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public string FirmwareVersionStr
        {
            get
            {
                string s = this.FimwareVersion.ToString();
                // A four-digit version gets a dot after its first digit, so 1234 becomes "1.234".
                // Any other length is returned unchanged: 987 stays "987" and 12345 stays "12345".
                return s.Length == 4 ? s[0].ToString() + "." + s.Substring(1) : s;
            }
        }

        [System.ComponentModel.DisplayName("Versia protokolu")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int ProtocolVersion
        {
            get { return this.GetInt(34, 2); }
        }

        [System.ComponentModel.DisplayName("Versia série FW")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(false)]
        public int FimwareVersionSerial
        {
            // It sits at position 60, after the journal sizes, so it is declared out of position
            // order; it is also hidden in grids.
            get { return this.GetInt(60, 2); }
        }

        [System.ComponentModel.DisplayName("Počet pokladníkov")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int CountCashier
        {
            get { return this.GetInt(36, 2); }
        }

        [System.ComponentModel.DisplayName("Počet PLU")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int CountPlu
        {
            get { return this.GetInt(38, 2); }
        }

        [System.ComponentModel.DisplayName("Počet DPT")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int CountDpt
        {
            get { return this.GetInt(40, 2); }
        }

        [System.ComponentModel.DisplayName("Počet DPH")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int CountDph
        {
            get { return this.GetInt(42, 2); }
        }

        [System.ComponentModel.DisplayName("Dĺžka názvu PLU")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int LengthPluName
        {
            get { return this.GetInt(44, 2); }
        }

        [System.ComponentModel.DisplayName("Dĺžka názvu DPT")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int LengthDptName
        {
            get { return this.GetInt(46, 2); }
        }

        [System.ComponentModel.DisplayName("Dĺžka čiarového kódu")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public int LengthBarCode
        {
            // The raw value is halved and rounded up: 13 gives ceil(6.5) = 7 and 12 gives 6.
            // Converting to decimal first keeps the .5 that integer division would drop.
            get { return Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(this.GetInt(48, 2)) / 2)); }
        }

        [System.ComponentModel.DisplayName("Podpora el. žurnálu")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public bool Journal
        {
            // Only a raw value of exactly 1 reads as true; 0, 2 or any other value reads as false.
            get { return this.GetInt(50, 2) == 1; }
        }

        [System.ComponentModel.DisplayName("Veľkosť žurnálu (B)")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public double JournalMemorySize
        {
            // This is read through the static clsComm.GetDouble over positions 52 to 55 instead of
            // the inherited accessors, so its decoding follows that helper rather than GetInt.
            get { return clsComm.GetDouble(this.Data, 52, 4); }
        }

        [System.ComponentModel.DisplayName("Veľkosť voľného žurnálu (B)")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("")]
        [System.ComponentModel.Browsable(true)]
        public double FreeJournalMemorySize
        {
            // It uses the same four-wide decoding as JournalMemorySize, from the next positions,
            // 56 to 59.
            get { return clsComm.GetDouble(this.Data, 56, 4); }
        }

        [System.ComponentModel.DisplayName("N Typ")]
        [OrderProperty(500)]
        [System.ComponentModel.ReadOnly(true)]
        [System.ComponentModel.Description("Numerické označenie typu pokladne.")]
        [System.ComponentModel.Browsable(true)]
        public int CashTypeId
        {
            // This is the highest position read by any property here, so the full layout spans 64
            // values.
            get { return this.GetInt(62, 2); }
        }

    }
}
