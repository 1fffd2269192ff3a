/*
 * Drives a fiscal cash register over a serial line with a tab-separated text protocol. Each
 * request is a command name, "REQ" and its parameters, ended by a line feed. Each reply line is
 * split on tabs, its third field is the status code and the fields after it are data. Most Low*
 * methods pair one SendCommand with one Receive* call, and the public ICash operations wrap them
 * in Connect, try and a finally Disconnect, so the port is closed after every operation. Table
 * records are read and written by field name through a header that the device is given with
 * SETHEAD. The last header sent and the unit, department and VAT tables are kept in fields and
 * shared between calls, and non-zero status codes become FPException with a resource text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using System.Diagnostics;
using System.Windows.Forms;
using Tools.Windows.Forms;
using Tools.ComponentModel.Design;
using Galviren.Properties;
using System.Runtime.InteropServices;

namespace TorneLio.Euro50
{
    /// <summary>
    /// Trieda reprezentujúca fiškálnu pokladnicu Euro-50.
    /// </summary>
    [ComVisible(false)]
    public class Euro50Cash : ICash
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="config"></param>
        public Euro50Cash(ConfigRegTelbetec config)
        {
            // A null config is replaced by a default instance, so the Config.Port read that builds
            // the port name below cannot fail on null.
            if (config == null)
            {
                config = new ConfigRegTelbetec();
            }
            this.config = config;

            //inicializácia sériného portu
            this.SerialPort = new GalvirenSerialPort("COM" + this.Config.Port, 115200, Parity.None, 8, StopBits.One);
            // Each reply line must arrive within 4000 ms. LowMakeReport raises this to 10000 ms
            // while a report prints and then restores it.
            this.SerialPort.ReadTimeout = 4000;
            // ReadLine in ComReceiveParams stops at this terminator, which matches the line feed
            // that SendCommand appends to each request.
            this.SerialPort.NewLine = "\n";
            // Code page 1250 is also used by ConvertToInt for outgoing bytes, so text in both
            // directions uses the same encoding.
            this.SerialPort.Encoding = Encoding.GetEncoding(1250);

            //zmazanie bufferu prijímača
            try
            {
                // ComClearButffer opens the port, discards pending input and closes it again. Any
                // failure is swallowed, so construction succeeds even when the port is missing or
                // busy.
                this.ComClearButffer();
            }
            catch (Exception)
            {
            }
            finally
            {
                // The finally closes the port whether or not the discard worked, so the object
                // starts with the port closed and the first command opens it through
                // ComSendSequence.
                this.SerialPort.ClosePort(false);
            }
        }

        #endregion

        #region Private Members

        private GalvirenSerialPort serialPort;
        private ConfigRegTelbetec config;
        /// <summary>
        /// Becomes true only after a CONNECT reply is read without error and false in
        /// LowDisconnect. Connect, Disconnect and ComSendSequence use it to decide whether CONNECT
        /// or DISCONNECT must be sent.
        /// </summary>
        private bool connected;

        /// <summary>
        /// Cached GETDEVINFO result. It is filled lazily by DeviceInfoData and replaced by every
        /// LowGetDeviceInfo call, and it drives the protocol-version checks that choose between
        /// command variants.
        /// </summary>
        private DeviceInfo deviceInfoData;

        /// <summary>
        /// Table whose header was last sent with SETHEAD, or None when nothing is cached.
        /// LowGetHeader and LowDisconnect reset it so that the next LowSetHeader must send again.
        /// </summary>
        private Table lastHeaderTableType;
        /// <summary>
        /// Copy of the field list last sent with SETHEAD for lastHeaderTableType. Record reads and
        /// writes reuse it instead of asking the device for the header again.
        /// </summary>
        private List<string> lastHeaderList;
        /// <summary>
        /// Field count of the header set by the last write path in LowSetRecord. A write reuses the
        /// cached header only while this equals the cached list's count, i.e. while the header was
        /// filtered for writing.
        /// </summary>
        private int lastHeaderLengthForSet;
        /// <summary>
        /// Field count of the full header set by the last read in LowGetRecord. A read reuses the
        /// cached header only while this still equals the cached list's count, because a filtered
        /// write header would not match the record's values.
        /// </summary>
        private int lastHeaderLengthForGet;

        /// <summary>
        /// Cached result of LowGetUnits. It is reused until a caller passes noCached true.
        /// </summary>
        private List<Unit> units;
        /// <summary>
        /// Cached result of LowGetDPT. It is reused until a caller passes noCached true.
        /// </summary>
        private List<Dpt> dpts;
        /// <summary>
        /// Cached tax groups read by LowGetVatTable. LowGetVat and LowGetPLU search this list, so
        /// it must match the device's current tax setup.
        /// </summary>
        private List<VatEntry> vatTable;

        /// <summary>
        /// Set once a clock check in TestDevice or SendBill has passed. After that neither method
        /// compares the device clock again for the life of this instance.
        /// </summary>
        private bool datetimeControledOnce;

        private int testDeviceMethodCounter;

        #endregion

        #region Exceptions

        /// <summary>
        /// Raised by ThrowEx when a reply carries a non-zero status. FPErrorCode keeps the trimmed
        /// code text so callers such as LowConnect can react to one specific code.
        /// </summary>
        [Serializable]
        [ComVisible(false)]
        public class FPException : Exception
        {
            private string fpErrorCode;
            private string fpErrorIdent;

            public FPException()
            {
            }

            public FPException(string message) : base(message)
            {
            }

            public FPException(string message, Exception inner)
                : base(message, inner)
            {
            }

            /// <summary>
            /// Serialization constructor required for a [Serializable] exception type. Only the
            /// base Exception data is restored through it.
            /// </summary>
            protected FPException(
              System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            /// <summary>
            /// The status code from the reply's third field, set by ThrowEx after trimming. An
            /// empty code is stored as "-1".
            /// </summary>
            public string FPErrorCode
            {
                get
                {
                    return fpErrorCode;
                }
                set
                {
                    fpErrorCode = value;
                }
            }

            public string FPErrorIdent
            {
                get
                {
                    return fpErrorIdent;
                }
                set
                {
                    fpErrorIdent = value;
                }
            }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// Values parsed from the six data fields of a GETDEVINFO reply. ProtocolVersionObj makes
        /// the protocol version comparable with the version constants below.
        /// </summary>
        [ComVisible(false)]
        public class DeviceInfo
        {
            /// <summary>
            /// Protocol thresholds that are compared with ProtocolVersionObj. The other methods
            /// select command variants by these, e.g. below Version1_01_01 fiscal numbers are read
            /// from FINREPORT_DAY.
            /// </summary>
            public static Version Version1_01 = new Version(1, 1, 0, 0);
            public static Version Version1_01_01 = new Version(1, 1, 1, 0);
            public static Version Version1_02_00 = new Version(1, 2, 0, 0);

            public string DeviceType { get; set; }
            public string CountryID { get; set; }
            public string FirmwareVersion { get; set; }
            public string ProtocolVersion { get; set; }
            public bool IsFiscal { get; set; }
            public string SerialNumber { get; set; }

            private Version pvObj;

            public Version ProtocolVersionObj
            {
                get
                {
                    if (string.IsNullOrEmpty(ProtocolVersion))
                    {
                        return new Version(0, 0, 0, 0);
                    }
                    if (pvObj == null)
                    {
                        pvObj = new Version(ProtocolVersion + ".0.0");
                    }
                    return pvObj;
                }
            }
        }
        /// <summary>
        /// The char values are sent as single characters by LowSendPayment through the (char) cast.
        /// </summary>
        [ComVisible(false)]
        private enum CurrencyType
        {
            National = 'N',
            Foreign = 'F'
        }
        /// <summary>
        /// The member name, obtained through ToString, is sent as the first MAKEREPORT parameter,
        /// so renaming a member changes the command.
        /// </summary>
        [ComVisible(false)]
        private enum ReportType
        {
            None,

            FISCAL_Z,
            CASHIER_Z,
            DPT_Z,
            PLU_Z,
            DRAWER_Z
        }
        /// <summary>
        /// Each member's name is sent as the table parameter of GETHEAD, SETHEAD, GETREC, SETREC,
        /// RESETREC, CLEAR and GETCOUNT, so the names must match the device's table names exactly.
        /// </summary>
        [ComVisible(false)]
        private enum Table
        {
            None,

            PLU,
            DPT,
            OPERATOR,
            TAXGROUP,
            MEASUREUNIT,
            SURDISC,
            CURRENCY,
            PRICECONFIG,
            CASHSETTING,
            TAXSETTING,
            DEVICES,
            DATETIME,
            SYSTEMPARAM,
            TEXTLOGO,
            GRAPHLOGOSET,
            GRAPHLOGO,
            JOURNALSET,
            TRANSLOGSET,
            FINREPORT_DAY,
            DRAWERREPORT,
            JOURNAL,
            TRANSLOG,
            FM_HEADER,
            FM_UNIQUENUM,
            FM_TAXRATE,
            FM_REPORT,
            FM_MRS,
            FM_DIGEST,
            FM_DSPDISC,
            FM_PRNDISC,
            FM_FMDISC,
            FM_SRVCMSG,
        }
        /// <summary>
        /// Sent as a single character in the PAYMENT command. GetModeOfPaymentText maps the
        /// application's payment media onto these three.
        /// </summary>
        [ComVisible(false)]
        private enum TenderType
        {
            Cash = 'C',
            Card = 'R',
            Check = 'E'
        }
        /// <summary>
        /// Built by casting the integer TAXGROUP_TYPE field, so the member order is significant: 0
        /// is TAXFREE, 1 is VAT and 2 is INCOICE.
        /// </summary>
        [ComVisible(false)]
        private enum VatEntryType
        {
            TAXFREE,
            VAT,
            INCOICE
        }

        [ComVisible(false)]
        private class Unit
        {
            public string Text { get; set; }
            public int RecNo { get; set; }
        }
        [ComVisible(false)]
        private class Dpt
        {
            public string Text { get; set; }
            public int RecNo { get; set; }

            public decimal? DaySaledQuantity { get; set; }
            public decimal? DaySaledPrice { get; set; }
            public decimal? MonthSaledQuantity { get; set; }
            public decimal? MonthSaledPrice { get; set; }
        }
        /// <summary>
        /// One tax group record. VatId is its record number on the device, and VatVal is null when
        /// the record has no readable rate.
        /// </summary>
        [ComVisible(false)]
        private class VatEntry
        {
            public decimal? VatVal { get; set; }
            public int VatId { get; set; }
            public VatEntryType VatType { get; set; }
        }
        [ComVisible(false)]
        private class PriceConfig
        {
            public int RoundDecimals { get; set; }
            public int RoundType { get; set; }
            public int RoundPlace { get; set; }
        }
        [ComVisible(false)]
        private class DiscountItem
        {
            public decimal DiscountCash { get; set; }
            public VatEntry DiscountDph { get; set; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The port built in the constructor. Send and receive paths use it, and PortOpen throws
        /// when it is null.
        /// </summary>
        public GalvirenSerialPort SerialPort
        {
            get { return serialPort; }
            set { serialPort = value; }
        }
        public ConfigRegTelbetec Config
        {
            get
            {
                return config;
            }
            set
            {
                config = value;
            }
        }
        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
            }
        }
        /// <summary>
        /// The first read sends GETDEVINFO, which connects if needed through SendCommand. Later
        /// reads return the cached value until LowGetDeviceInfo replaces it.
        /// </summary>
        public DeviceInfo DeviceInfoData
        {
            get
            {
                if (deviceInfoData == null)
                {
                    deviceInfoData = this.LowGetDeviceInfo();
                }
                return deviceInfoData;
            }
            set
            {
                deviceInfoData = value;
            }
        }

        /// <summary>
        /// PLU capacity taken from CashOptions for Model. SendPLUWithQuantity filters by it and
        /// ReadSaledPLUCollection reads records 1 to this count.
        /// </summary>
        public int CountPLU
        {
            get
            {
                return (int)CashOptions.GetCountPLU(this.Model, false);
            }
        }

        /// <summary>
        /// Model pokladnice; od neho sa odvodzujú kapacity (PLU, DPT, dĺžka názvu).
        /// </summary>
        protected virtual CashType Model { get { return CashType.EuroF50Cash; } }

        /// <summary>
        /// Builds a new CashOptions from a configuration that carries only Model, so each access
        /// reflects the model and none of the other settings.
        /// </summary>
        private CashOptions ModelOptions { get { return new CashOptions(new ConfigRegTelbetec { CashType = this.Model }); } }

        #endregion

        #region Commands

        /// <summary>
        /// Sends CONNECT with the connection check off, because ComSendSequence would otherwise
        /// call Connect and re-enter this method. If the reply fails with the one status code
        /// tested below, CONNECT is sent a second time; any other FPException is rethrown.
        /// </summary>
        private void LowConnect()
        {
            this.SendCommand(false, "CONNECT");
            try
            {
                this.ReceiveBool();
            }
            catch (FPException fpex)
            {
                if (fpex.FPErrorCode != "-2147024886")
                {
                    throw fpex;
                }
                else
                {
                    this.SendCommand(false, "CONNECT");
                    this.ReceiveBool();
                }
            }
            // Connected is set only after an acknowledged CONNECT, so a failing handshake leaves
            // it false and the next command tries again.
            this.Connected = true;
        }
        /// <summary>
        /// Clears the connection flag and the header cache before the reply is read, so that even
        /// if DISCONNECT fails the next session sends SETHEAD again instead of relying on a header
        /// the device may have dropped.
        /// </summary>
        private void LowDisconnect()
        {
            this.SendCommand("DISCONNECT");
            this.Connected = false;

            this.lastHeaderList = null;
            this.lastHeaderTableType = Table.None;

            this.ReceiveBool();    
        }
        /// <summary>
        /// GETDEVSTATE returns no data that is used. The call only checks that the status is "0",
        /// and any error is thrown as FPException by the receive path.
        /// </summary>
        private void LowGetDeviceState()
        {
            this.SendCommand("GETDEVSTATE");
            this.ReceiveBool();
        }
        /// <summary>
        /// Requires at least six data fields after the three-field reply prefix, otherwise
        /// ReceivePars throws. The fifth value equal to "F" marks a fiscal device.
        /// </summary>
        private DeviceInfo LowGetDeviceInfo()
        {
            this.SendCommand("GETDEVINFO");

            string[] par = this.ReceivePars(6);

            DeviceInfo di = new DeviceInfo();

            di.DeviceType = par[0];
            di.CountryID = par[1];
            di.FirmwareVersion = par[2];
            di.ProtocolVersion = par[3];
            di.IsFiscal = par[4] == "F";
            di.SerialNumber = par[5];

            // Refreshes the DeviceInfoData cache, so the version checks elsewhere use the latest
            // reply.
            this.DeviceInfoData = di;
            return di;
        }
        private int LowGetRowsCount(Table table)
        {
            this.SendCommand("GETCOUNT", table.ToString());
            // A missing or non-numeric count becomes 0 through ToInt's default.
            int result = this.ReceivePar1().ToInt(0).Value;
            return result;
        }
        private List<string> LowGetHeader(Table table)
        {
            // Invalidates the header cache before asking, so the LowSetHeader call that follows
            // cannot skip SETHEAD just because the cached list has the same count.
            this.lastHeaderTableType = Table.None;

            this.SendCommand("GETHEAD", table.ToString());
            List<string> result = this.ReceiveAllPars();
            return result;
        }
        /// <summary>
        /// Tells the device which fields, in which order, the next SETREC and GETREC will use. A
        /// null header does nothing.
        /// </summary>
        private void LowSetHeader(Table table, List<string> header)
        {
            if (header == null)
            {
                return;
            }

            header = header.CloneList(); // odstránenie referencií, pre správne dohladanie rozdielnosti zoznamov

            // The skip compares only the table and the field count, not the field names, so two
            // different lists of equal length on the same table count as the same header.
            if (this.lastHeaderTableType == table &&
                this.lastHeaderList != null &&
                this.lastHeaderList.Count == header.Count)
            {
                return;
            }

            // Builds SETHEAD, REQ, table name, then the fields; e.g. for PLU with fields PLU_NAME
            // and PLU_PRICE the frame is SETHEAD, REQ, PLU, PLU_NAME, PLU_PRICE.
            List<string> par = header.CloneList();
            par.Insert(0, table.ToString());
            this.SendCommand("SETHEAD", par.ToArray());
            this.ReceiveBool();

            this.lastHeaderTableType = table;
            // The cache stores the copy made above, so later changes to the caller's list do not
            // alter what is taken as already sent.
            this.lastHeaderList = header;
        }
        /// <summary>
        /// Writes one record from named values. The header is cut to the fields present in
        /// dataList, so only supplied fields are sent and the rest of the record is left as the
        /// device's SETREC handles omitted fields.
        /// </summary>
        private void LowSetRecord(Table table, int recordId, StringParameterList dataList)
        {
            List<string> header = new List<string>();
            // The cached header is reused only when it was set for a write on the same table. A
            // header left by a read has all fields and would send empty values for the fields not
            // supplied.
            if (this.lastHeaderTableType == table && this.lastHeaderLengthForSet == this.lastHeaderList.Count)
            {
                header = this.lastHeaderList;
            }
            else
            {
                // zistíme si hlavičku
                header = this.LowGetHeader(table);
                // vymasujeme položky, ktoré nedodáme
                header.RemoveAll(x => !dataList.ContainsKey(x, true));
                this.LowSetHeader(table, header);
                // Records the filtered count, so the next write on this table with the cached
                // header skips GETHEAD and SETHEAD.
                this.lastHeaderLengthForSet = header.Count;
            }

            // Values follow the header's order, because SETREC is positional. A field in the
            // header with no value in dataList is sent as an empty string.
            List<string> dataListOrdered = new List<string>();
            foreach (string field in header)
            {
                dataListOrdered.Add(dataList.GetValue(field, typeof(string), "").ToString());
            }

            this.LowSetRecord(table, recordId, dataListOrdered);
        }
        /// <summary>
        /// Frame layout: SETREC, REQ, table, record number, then the values in header order. The
        /// caller must have sent the matching header first.
        /// </summary>
        private void LowSetRecord(Table table, int recordId, List<string> data)
        {
            List<string> par = data.CloneList();
            par.Insert(0, recordId.ToString());
            par.Insert(0, table.ToString());
            this.SendCommand("SETREC", par.ToArray());
            this.ReceiveBool();
        }
        /// <summary>
        /// Resets count records starting at recordId. LowSetPLU and DeletePLU use it with count 1
        /// to delete a single PLU.
        /// </summary>
        private void LowResetRecord(Table table, int recordId, int count)
        {
            this.SendCommand("RESETREC", table.ToString(), recordId, count);
            this.ReceiveBool();
        }
        /// <summary>
        /// Reads one record and returns it keyed by field name. The full header is set first, so
        /// the reply values line up with the header names by position.
        /// </summary>
        private StringParameterList LowGetRecord(Table table, int recordId)
        {
            List<string> header = new List<string>();
            // Reuse requires that the last header for this table was the full one set by a read; a
            // filtered write header would leave fields out.
            if (this.lastHeaderTableType == table && this.lastHeaderLengthForGet == this.lastHeaderList.Count)
            {
                header = this.lastHeaderList;
            }
            else
            {
                header = this.LowGetHeader(table);
                this.LowSetHeader(table, header);
                this.lastHeaderLengthForGet = header.Count;
            }

            this.SendCommand("GETREC", table.ToString(), recordId);
            List<string> pars = this.ReceiveAllPars();

            // A reply whose value count differs from the header count cannot be paired by
            // position, so it is rejected with both counts in the message.
            if (pars.Count != header.Count)
            {
                throw new MessageException(string.Format(Resources.TorneLioError01, pars.Count, header.Count), new MessageException(string.Format("Očakávaná hlavička: {1}, prijaté dáta {2}", pars.Count, string.Join(", ", header.ToArray()), string.Join(", ", pars.ToArray()))));
            }

            StringParameterList parameters = new StringParameterList();
            int i = 0;
            // The i-th value is stored under the i-th header name; e.g. header DATE, TIME with
            // reply values a and b gives DATE=a and TIME=b.
            foreach (string par in pars)
            {
                parameters.Add(header[i], par, false);
                i++;
            }

            return parameters;
        }
        private void LowClear(Table table)
        {
            this.SendCommand("CLEAR", table.ToString());
            this.ReceiveBool();
        }
        /// <summary>
        /// The report type name goes first, followed by the caller's parameters. The read timeout
        /// is raised to 10 s only for the reply, since printing a report takes longer, and the
        /// finally restores it even when the reply fails.
        /// </summary>
        private void LowMakeReport(ReportType reportType, params string[] parameters)
        {
            List<string> par = parameters.ToList().CloneList();
            par.Insert(0, reportType.ToString());

            this.SendCommand("MAKEREPORT", par
                .Select(x => (object)x)
                .ToArray());

            int rt = this.SerialPort.ReadTimeout;
            this.SerialPort.ReadTimeout = 10000;
            try
            {
                this.ReceiveBool();
            }
            finally
            {
                this.SerialPort.ReadTimeout = rt;
            }
        }

        /// <summary>
        /// Record 1 of DATETIME holds DATE as ddMMyy and TIME as HHmm. Their concatenation is a
        /// ten-character string parsed with ddMMyyHHmm, and an unparsable value gives null.
        /// </summary>
        private DateTime? LowGetDateTime()
        {
            StringParameterList parameters = this.LowGetRecord(Table.DATETIME, 1);
            DateTime? result = GlobalGalviren.ConvertToDateTime(parameters.GetValue("DATE") + parameters.GetValue("TIME"), "ddMMyyHHmm");
            return result;
        }
        /// <summary>
        /// Only day, month, two-digit year, hour and minute are written, so seconds are dropped and
        /// the device clock is set to the start of the minute.
        /// </summary>
        private void LowSetDateTime(DateTime time)
        {
            StringParameterList parameters = new StringParameterList();
            parameters.Add("DATE", time.ToString("ddMMyy"), false);
            parameters.Add("TIME", time.ToString("HHmm"), false);
            this.LowSetRecord(Table.DATETIME, 1, parameters);
        }

        /// <summary>
        /// Reads unit records 1 to 8 of MEASUREUNIT, one GETREC each, with progress shown. A close
        /// request from the progress form throws inside the loop, leaving the cache unchanged.
        /// </summary>
        private List<Unit> LowGetUnits(bool noCached)
        {
            if (noCached)
            {
                this.units = null;
            }
            if (this.units != null)
            {
                return this.units;
            }

            List<Unit> list = new List<Unit>();

            Progress.ProgressForm.ProgressText = Resources.UnitsReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = 8;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= 8; i++)
            {
                Progress.CheckReguestToCloseAndThrowException();

                Progress.ProgressForm.ProgressValue = i;

                StringParameterList parameters = this.LowGetRecord(Table.MEASUREUNIT, i);
                Unit unit = new Unit();
                unit.RecNo = i;
                unit.Text = parameters.GetValue("MEASUREUNIT_NAME", typeof(string), "").ToString();
                list.Add(unit);
            }
            this.units = list;

            return this.units;
        }
        /// <summary>
        /// Reads department records 1 to 20. Missing sales fields stay null rather than zero, so
        /// the caller can tell "not reported" from zero.
        /// </summary>
        private List<Dpt> LowGetDPT(bool noCached)
        {
            if (noCached)
            {
                this.dpts = null;
            }
            if (this.dpts != null)
            {
                return this.dpts;
            }

            List<Dpt> list = new List<Dpt>();

            Progress.ProgressForm.ProgressText = Resources.DPTReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = 20;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= 20; i++)
            {
                Progress.CheckReguestToCloseAndThrowException();

                Progress.ProgressForm.ProgressValue = i;

                StringParameterList parameters = this.LowGetRecord(Table.DPT, i);
                Dpt dpt = new Dpt();
                dpt.RecNo = i;
                dpt.Text = parameters.GetValue("DPT_NAME", typeof(string), "").ToString();
                dpt.DaySaledQuantity = (decimal?)parameters.GetValue("DPT_DQUANTITY", typeof(decimal), null);
                dpt.DaySaledPrice = (decimal?)parameters.GetValue("DPT_DAMOUNT", typeof(decimal), null);
                dpt.MonthSaledQuantity = (decimal?)parameters.GetValue("DPT_MQUANTITY", typeof(decimal), null);
                dpt.MonthSaledPrice = (decimal?)parameters.GetValue("DPT_MAMOUNT", typeof(decimal), null);
                list.Add(dpt);
            }
            this.dpts = list;

            return this.dpts;
        }
        private List<VatEntry> LowGetVatTable(bool noCached)
        {
            if (noCached)
            {
                this.vatTable = null;
            }
            if (vatTable != null)
            {
                return vatTable;
            }

            List<VatEntry> list = new List<VatEntry>();

            int countCect = this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_02_00 ? 4 : 7;

            Progress.ProgressForm.ProgressText = Resources.DPHReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = countCect;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= countCect; i++)
            {
                Progress.CheckReguestToCloseAndThrowException();

                Progress.ProgressForm.ProgressValue = i;

                list.Add(this.LowGetVatEntry(i));
            }
            this.vatTable = list;

            return this.vatTable;

        }
        /// <summary>
        /// A missing TAXGROUP_TYPE defaults to 0, which casts to TAXFREE, and a missing rate leaves
        /// VatVal null.
        /// </summary>
        private VatEntry LowGetVatEntry(int recNo)
        {
            StringParameterList parameters = this.LowGetRecord(Table.TAXGROUP, recNo);
            return new VatEntry()
            {
                VatId = recNo,
                VatType = (VatEntryType)(int)parameters.GetValue("TAXGROUP_TYPE", typeof(int), 0),
                VatVal = (decimal?)parameters.GetValue("TAXGROUP_RATE", typeof(decimal), null)
            };
        }
        /// <summary>
        /// Reads one PLU record. The tax field holds a group number that is turned into a rate
        /// through the cached VAT table; no matching group gives rate 0.
        /// </summary>
        private PLU LowGetPLU(int recId)
        {
            StringParameterList parameters = this.LowGetRecord(Table.PLU, recId);

            PLU plu = new PLU(this.Model);
            plu.Price = (decimal)parameters.GetValue("PLU_PRICE", typeof(decimal), 0);
            plu.Name = parameters.GetValue("PLU_NAME", typeof(string), "").ToString();
            plu.BarCode = parameters.GetValue("PLU_BARCODE", typeof(string), "").ToString();
            plu.DPH = this.LowGetVatTable(false).Where(x => x.VatId == parameters.GetValueInt("PLU_TAXRATE", 0)).Select(x => x.VatVal).FirstOrDefault().GetValueOrDefault();
            // The department value read from the device is reduced by 1 before it is stored in
            // Flag.DPT.
            plu.Flag.DPT = parameters.GetValueInt("PLU_DPT", 0).Value - 1;
            plu.Flag.UnitItem = parameters.GetValueInt("PLU_UNIT", 0).Value;
            plu.Flag.JoinPLU = parameters.GetValueInt("PLU_LINK", 0).Value;
            plu.PluNumber = recId;
            // PLU_OTHERPRICE 0 becomes sale kind 2 and any other value becomes 3. LowSetPLU maps
            // sale kind 2 back to 0 and every other non-zero kind to 1.
            plu.Flag.SaleKind = parameters.GetValueInt("PLU_OTHERPRICE", 0).Value == 0 ? 2 : 3;
            plu.Flag.DescriptivePLU = parameters.GetValueInt("PLU_DESCRIPTOR", 0).Value == 1;
            plu.Flag.ReturnableContainer = parameters.GetValueInt("PLU_CONTAINER", 0).Value == 1;
            plu.TotalQuantity = (decimal)parameters.GetValue("PLU_QUANTITY", typeof(decimal), 0);
            plu.TotalSum = (decimal)parameters.GetValue("PLU_AMOUNT", typeof(decimal), 0);

            return plu;
        }
        private void LowSetPLU(PLU plu)
        {
            try
            {
                // Sale kind 0 means "remove": the record is reset instead of written.
                if (plu.Flag.SaleKind == 0)
                {
                    // zmazanie PLU
                    this.LowResetRecord(Table.PLU, plu.PluNumber, 1);
                }
                else
                {
                    StringParameterList parameters = new StringParameterList();
                    // The price uses its current-culture text with comma turned into dot, so a
                    // price of 1,50 is sent as 1.50.
                    parameters.Add("PLU_PRICE", plu.Price.ToString().Replace(',', '.'), false);
                    // Names are cut to the model name length (24 on Euro 50 Cash) and barcodes to 18 before sending.
                    int nameLength = this.ModelOptions.LengthName;
                    parameters.Add("PLU_NAME", plu.Name.Length > nameLength ? plu.Name.Substring(0, nameLength) : plu.Name, false);
                    string bc = plu.BarCode.Length > 18 ? plu.BarCode.Substring(0, 18) : plu.BarCode;
                    // An empty barcode is sent as thirteen zeros.
                    parameters.Add("PLU_BARCODE", string.IsNullOrEmpty(bc) ? "0000000000000" : bc, false);
                    // LowGetVat throws when the PLU's rate has no matching tax group on the
                    // device, so such a PLU is rejected before SETREC.
                    parameters.Add("PLU_TAXRATE", this.LowGetVat(plu.DPH, null).VatId.ToString(), false);
                    parameters.Add("PLU_DPT", plu.Flag.DPT.ToString(), false);
                    parameters.Add("PLU_UNIT", plu.Flag.UnitItem.ToString(), false);
                    parameters.Add("PLU_LINK", plu.Flag.JoinPLU.ToString(), false);
                    parameters.Add("PLU_OTHERPRICE", (plu.Flag.SaleKind == 2 ? 0 : 1).ToString(), false);
                    parameters.Add("PLU_DESCRIPTOR", (plu.Flag.DescriptivePLU ? 1 : 0).ToString(), false);
                    parameters.Add("PLU_CONTAINER", (plu.Flag.ReturnableContainer ? 1 : 0).ToString(), false);

                    this.LowSetRecord(Table.PLU, plu.PluNumber, parameters);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the PLU number and name in the message, keeping the
                // original exception as inner exception.
                throw new MessageException(string.Format("PLU {2} '{1}': {0}", ex.Message, plu.Name, plu.PluNumber), ex);
            }
        }
        /// <summary>
        /// Record 1 of PRICECONFIG; each missing field defaults to 0.
        /// </summary>
        private PriceConfig LowGetPriceConfig()
        {
            StringParameterList parameters = this.LowGetRecord(Table.PRICECONFIG, 1);

            PriceConfig pc = new PriceConfig();
            pc.RoundDecimals = parameters.GetValueInt("UNITPRICE_SCALE", 0).Value;
            pc.RoundType = parameters.GetValueInt("PRICE_ROUNDTYPE", 0).Value;
            pc.RoundPlace = parameters.GetValueInt("PRICE_ROUNDPLACE", 0).Value;

            return pc;
        }
        public void LowSetPriceConfig(int roundDecimals, int roundType, int roundPlace)
        {
            StringParameterList parameters = new StringParameterList();
            parameters.Add("UNITPRICE_SCALE", roundDecimals.ToString(), false);
            parameters.Add("PRICE_ROUNDTYPE", roundType.ToString(), false);
            parameters.Add("PRICE_ROUNDPLACE", roundPlace.ToString(), false);

            // Writes all three fields, so the write header for PRICECONFIG holds exactly these
            // names.
            this.LowSetRecord(Table.PRICECONFIG, 1, parameters);
        }

        private void LowSendPayment(decimal? amount, TenderType tenderType, CurrencyType currType, string cardNumber)
        {
            // A null amount is sent as an empty field, since SendCommand turns null into an empty
            // string. Decimal amounts have comma replaced by dot.
            this.SendCommand("PAYMENT", amount, (char)tenderType, (char)currType, cardNumber);
            this.ReceiveBool();
        }
        private void LowSendVoidReceipt()
        {
            this.SendCommand("VOIDRECEIPT");
            this.ReceiveBool();
        }

        /// <summary>
        /// Registers one invoice line with its number and amount on the open receipt. SendBill
        /// sends the item name as the number.
        /// </summary>
        private void LowRegisterInvoice(string invoiceNum, decimal invoicePrice)
        {
            this.SendCommand("REGISTERINVOICE", invoiceNum, invoicePrice);
            this.ReceiveBool();
        }
        /// <summary>
        /// Returns an invoice line. SendBill calls this for items with non-positive quantity,
        /// passing the price with its sign flipped.
        /// </summary>
        private void LowReturnInvoice(string invoiceNum, decimal invoicePrice)
        {
            this.SendCommand("RETURNINVOICE", invoiceNum, invoicePrice);
            this.ReceiveBool();
        }

        private void LowOpenDrawer()
        {
            this.SendCommand("OPENDRAWER");
            this.ReceiveBool();
        }

        private int LowGetLastBillNo()
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
            {
                // čas a údaje do/od
                // 1	GENERAL
                // 2	REPORT_NO	Číslo uzávierky
                // 3	DATE_FROM	Dátum od
                // 4	TIME_FROM	Čas od
                // 5	DATE_TO	Dátum do
                // 6	TIME_TO	Čas do
                // DPH
                // 7	VAT_A	Aktuálna sadzba VAT A
                // 8	VAT_B	Aktuálna sadzba VAT B
                // 9	VAT_C	Aktuálna sadzba VAT C
                // 10	VAT_D	Aktuálna sadzba VAT D
                // Sumáre
                // 11	GRAND_TOTAL	Celková tržba
                // 12	CREDIT_TOTAL	Vrátená hotovosť
                // 13	CASH_TOTAL	Príjmy
                // 14	SALE	Predaj
                // 15	TAX_REFUND	Vrátenie DPH
                // 16	FOOD_STAMP	Potravinové lístky
                // 17	OTHER_TENDER	Iný druh platby
                // 18	DAILY_N_RESTART	Počet uzávierok
                // 19	DOC_NO	Dokladové číslo
                StringParameterList data = this.LowGetRecord(Table.FINREPORT_DAY, 19);
                return data.GetValueInt("REPORT_VALUE", 0).Value;
            }
            else
            {
                // On newer protocols the second GETFISCALINFO value is the document number. A
                // failure is reported through HandleException and 0 is returned, so a finished
                // receipt is not reported as failed only because its number could not be read.
                try
                {
                    this.SendCommand("GETFISCALINFO");
                    return this.ReceivePar2().ToInt(0).Value;
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false, (string)Resources.NewDocumentNumberUnknown);
                    return 0;
                }
            }
        }
        /// <summary>
        /// Gets the number of the last zero report que was printed.
        /// </summary>
        /// <returns></returns>
        private int LowGetLastReportNo()
        {
            // Older protocols read REPORT_VALUE of FINREPORT_DAY record 1 and newer ones take the
            // first GETFISCALINFO value. Unlike LowGetLastBillNo, errors propagate here; DayReport
            // catches them.
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
            {

                StringParameterList data = this.LowGetRecord(Table.FINREPORT_DAY, 1);
                return data.GetValueInt("REPORT_VALUE", 0).Value;
            }
            else
            {
                this.SendCommand("GETFISCALINFO");
                return this.ReceivePar1().ToInt(0).Value;
            }
        }

        /// <summary>
        /// DUPLICATE is rejected for protocols below 1.1.1.0. The reply's data is read and
        /// discarded; only its status matters.
        /// </summary>
        private void LowDuplicate()
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
            {
                throw new MessageException(Resources.NotSupportedCommand);
            }

            this.SendCommand("DUPLICATE");
            this.ReceiveAllPars();
        }

        #endregion

        #region Operations

        /// <summary>
        /// Sends CONNECT only when not already connected, so nested operations do not repeat the
        /// handshake.
        /// </summary>
        private void Connect()
        {
            if (this.Connected)
            {
                return;
            }
            this.LowConnect();
        }
        /// <summary>
        /// The port is closed in the finally even when not connected or when the DISCONNECT reply
        /// fails, so every operation ends with the port closed.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (!this.Connected)
                {
                    return;
                }
                this.LowDisconnect();
            }
            finally
            {
                this.PortOpen = false;
            }
        }

        /// <summary>
        /// Vráti DPH zo zoznamu. Ak neexistuje spustí sa exception!!!
        /// </summary>
        /// <param name="vat"></param>
        /// <returns></returns>
        private VatEntry LowGetVat(decimal vat, VatEntryType? vatType)
        {
            // Invoice items take the first INCOICE group, whatever rate was asked for. When there
            // is none the exception names the requested rate.
            if (vatType.HasValue && vatType.Value == VatEntryType.INCOICE)
            {
                foreach (VatEntry vatEntry in this.LowGetVatTable(false).Where(x => x != null && x.VatType == VatEntryType.INCOICE))
                {
                    return vatEntry;
                }
                throw new MessageException(string.Format(Resources.InvoiceDPHIsMissing, vat));
            }

            // First pass: a zero rate matches a TAXFREE group, and a non-zero rate matches a VAT
            // group with the same value; decimal equality makes 20 match 20.00. Example with
            // groups 1 VAT 20, 2 VAT 10, 3 TAXFREE: rate 10 gives group 2, rate 0 gives group 3,
            // rate 5 reaches the exception.
            foreach (VatEntry vatEntry in this.LowGetVatTable(false).Where(x => x != null &&
                                                                                (
                                                                                    (vat == decimal.Zero && x.VatType == VatEntryType.TAXFREE)
                                                                                    ||
                                                                                    (
                                                                                        x.VatVal.HasValue &&
                                                                                        x.VatType != VatEntryType.INCOICE
                                                                                        &&
                                                                                        (vat != decimal.Zero || x.VatType == VatEntryType.TAXFREE)
                                                                                        &&
                                                                                        vat == x.VatVal.Value
                                                                                        &&
                                                                                        x.VatType == VatEntryType.VAT
                                                                                    )
                                                                                )))
            {
                return vatEntry;
            }
            // Second pass, only for rate zero: when there is no TAXFREE group, a VAT group whose
            // rate is 0 is accepted.
            if (vat == decimal.Zero)
            {
                foreach (VatEntry vatEntry in this.LowGetVatTable(false).Where(x => x != null &&
                                                                                    x.VatVal.HasValue &&
                                                                                    x.VatType != VatEntryType.INCOICE
                                                                                    &&
                                                                                    (
                                                                                        vat == x.VatVal.Value
                                                                                        &&
                                                                                        x.VatType == VatEntryType.VAT
                                                                                    )))
                {
                    return vatEntry;
                }
            }
            throw new MessageException(string.Format(Resources.DPHIsMissing, vat));
        }

        /// <summary>
        /// PRINT: ak je 1, tak vytlačí report
        /// FROM_NO ATOI / BLANK. Beginning of the report range. ATOI is not required attribute. If not specified PLU counter are reset.
        /// TO_NO ATOI / BLANK. End of the report range. ATOI is not required attribute. If not specified PLU counter are reset.
        /// </summary>
        private void LowMakePLUReport(bool print, int fromRecId, int toRecId)
        {
            // Sends PLU_Z with the print flag ("1" or "0") and the record range as text.
            this.LowMakeReport(ReportType.PLU_Z, new string[] { (print ? "1" : "0"), fromRecId.ToString(), toRecId.ToString() });
        }

        #endregion

        #region Sending

        /// <summary>
        /// The default overload connects first when needed. Only LowConnect uses the other overload
        /// with the check off.
        /// </summary>
        private bool SendCommand(string cmd, params object[] args)
        {
            return this.SendCommand(true, cmd, args);
        }
        /// <summary>
        /// Builds and sends one request frame. For example, a read of PLU record 5 becomes GETREC,
        /// REQ, PLU and 5 joined by tabs and ended by a line feed.
        /// </summary>
        private bool SendCommand(bool controlConnect, string cmd, params object[] args)
        {
            // emisia textu:
            //<CommandName><tab>REQ[<tab><Param1>][<tab><Param2>][<tab><ParamN>]<lf>

            if (args == null)
            {
                // Null arguments are treated as no arguments, giving a frame with only the command
                // and REQ.
                args = new object[] { };
            }

            cmd = string.Format("{0}{1}{2}", cmd, '\u0009', "REQ");
            foreach (object par in args)
            {
                // null becomes an empty field. bool becomes "1" or "0", and decimal and decimal?
                // values have comma replaced by dot whatever the current culture.
                string value = par == null ? "" : par.ToString();

                if (par != null && par.GetType() == typeof(bool))
                {
                    value = ((bool)par) ? "1" : "0";
                }
                else if (par != null && par.GetType() == typeof(decimal))
                {
                    value = value.Replace(",", ".");
                }
                else if (par != null && par.GetType() == typeof(decimal?))
                {
                    value = value.Replace(",", ".");
                }


                cmd = string.Format("{0}{1}{2}", cmd, '\u0009', value);
            }

            // Line feeds inside values are replaced by spaces, because the device ends a frame at
            // the first line feed; the terminator is appended only after that.
            cmd = cmd.Replace("\n", " ");
            cmd = string.Format("{0}{1}", cmd, '\u000A');

            return this.ComSendSequence(this.ConvertToInt(cmd), controlConnect);
            
        }

        private bool ComSendSequence(byte[] send)
        {
            return this.ComSendSequence(send, true);
        }
        /// <summary>
        /// Connects first when asked, then opens the port if it is closed. Returns false when the
        /// port still reports closed after the open attempt, and true after the bytes are written.
        /// </summary>
        private bool ComSendSequence(byte[] send, bool controlConnect)
        {
            if (controlConnect && !this.Connected)
            {
                this.Connect();
            }
            if (!this.PortOpen)
            {
                this.PortOpen = true;
                if (!this.PortOpen)
                {
                    return false;
                }
            }

            this.SerialPort.Write(send, 0, send.Length);
            return true;
        }
        private void ComSendText(string text, int charsInLine)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Empty lines are dropped by the split, so consecutive line feeds in the text produce
            // no blank output lines.
            string[] lines = text.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                for (int i = 0; i < line.Length; i += charsInLine)
                {
                    string tl = line.PadRight(i * charsInLine + charsInLine, ' ').Substring(i, charsInLine).TrimEnd(new char[] { ' ' });
                    this.ComSendString(tl);
                    this.ComSendNewLine();
                }
            }
            return;
        }
        /// <summary>
        /// Unlike SendCommand frames, which end with a bare line feed, text lines sent here end
        /// with CR LF.
        /// </summary>
        private void ComSendLine(string line)
        {
            this.ComSendString(line);
            this.ComSendNewLine();
        }
        private void ComSendString(string val)
        {
            byte[] b = this.ConvertToInt(val);
            this.serialPort.Write(b, 0, b.Length);
        }
        /// <summary>
        /// Writes the two bytes CR and LF straight to the port without the connection or port-open
        /// checks of ComSendSequence.
        /// </summary>
        private void ComSendNewLine()
        {
            this.serialPort.Write(new byte[] { 0x0D, 0x0A }, 0, 2);
        }
        /// <summary>
        /// Encodes with code page 1250, the same encoding the port uses for ReadLine, so request
        /// and reply text agree.
        /// </summary>
        private byte[] ConvertToInt(string val)
        {
            return (Encoding.GetEncoding(1250)).GetBytes(val);
        }

        #endregion

        #region Receiving

        /// <summary>
        /// Reads one reply and only checks its status. A non-zero status throws through ThrowEx, so
        /// the true result carries no extra information.
        /// </summary>
        private bool ReceiveBool()
        {
            this.ReceiveParams();
            return true;
        }
        /// <summary>
        /// Return second result of receiving
        /// </summary>
        /// <returns></returns>
        private string ReceivePar2()
        {
            return this.ReceivePar(2);
        }
        private string ReceivePar1()
        {
            return this.ReceivePar(1);
        }
        /// <summary>
        /// Reads parNo values and returns the last one; e.g. ReceivePar2 asks for two values and
        /// returns the one at reply index 4.
        /// </summary>
        private string ReceivePar(int parNo)
        {
            return this.ReceivePars(parNo)[parNo - 1];
        }
        /// <summary>
        /// Načítanie všetkých parametrov z volania
        /// </summary>
        /// <returns></returns>
        private List<string> ReceiveAllPars()
        {
            bool isException = false;
            string[] pars = this.ReceiveParams(true, out isException);
            int count = pars.Count();
            List<string> resultList = new List<string>();
            for (int i = 3; i < count; i++)
            {
                resultList.Add(pars[i]);
            }
            return resultList;
        }
        /// <summary>
        /// The reply must have at least count + 3 fields, otherwise MessageException lists what
        /// arrived. Extra fields past the requested count are ignored.
        /// </summary>
        private string[] ReceivePars(int count)
        {
            bool isException = false;
            string[] pars = this.ReceiveParams(true, out isException);
            if (pars.Length < count + 3)
            {
                throw new MessageException(string.Format(Resources.TorneLioError02, count + 3, string.Join(",", pars)));
            }

            string[] result = new string[count];

            for (int i = 3; i < count + 3; i++)
            {
                result[i - 3] = pars[i];
            }
            return result;
        }

        private string[] ReceiveParams()
        {
            bool isException = false;
            return this.ReceiveParams(true, out isException);
        }
        /// <summary>
        /// Reads one reply line and validates it. No line or fewer than three fields throws
        /// MessageException, and status "0" returns the fields. Any other status either returns the
        /// fields with isException set, when throwEx is false, or is turned into FPException by
        /// ThrowEx.
        /// </summary>
        private string[] ReceiveParams(bool throwEx, out bool isException)
        {
            isException = false;

            string[] items = this.ComReceiveParams();

            if (items == null)
            {
                throw new MessageException(Resources.TorneLioError03);
            }
            if (items.Length < 3)
            {
                throw new MessageException(string.Format(Resources.TorneLioError04, string.Join(",", items)));
            }
            // The status is compared as exact text, so a code with surrounding spaces is handled
            // as an error and ThrowEx trims it.
            if (items[2] == "0")
                return items;

            if (!throwEx)
            {
                isException = true;
                return items;
            }

            isException = true;

            string command = items[0];
            string code = items[2];

            this.ThrowEx(code, items, command);

            return null;
        }
        private void ThrowEx(string code, string[] items, string command)
        {
            // An empty status code is replaced by "-1", which falls to the default message.
            if (string.IsNullOrEmpty(code))
            {
                code = "-1";
            }

            code = code.Trim();

            string errorText = "";
            // Each known status code selects its resource text; any code not listed gets
            // TorneLioError300.
            switch (code)
            {
                case "327682": errorText = Resources.TorneLioError101; break;
                case "393227": errorText = Resources.TorneLioError102; break;
                case "-2147352571": errorText = Resources.TorneLioError103; break;
                case "-2147221498": errorText = Resources.TorneLioError104; break;
                case "-2147221495": errorText = Resources.TorneLioError105; break;
                case "-2147221493": errorText = Resources.TorneLioError106; break;

                case "-2147221490": errorText = Resources.TorneLioError107; break;
                case "-2147221489": errorText = Resources.TorneLioError108; break;
                case "-2147221488": errorText = Resources.TorneLioError109; break;
                case "-2147221487": errorText = Resources.TorneLioError110; break;
                case "-2147221486": errorText = Resources.TorneLioError111; break;
                case "-2147221485": errorText = Resources.TorneLioError112; break;
                case "-2147221484": errorText = Resources.TorneLioError113; break;
                case "-2147221483": errorText = Resources.TorneLioError114; break;
                case "-2147221482": errorText = Resources.TorneLioError115; break;
                case "-2147221481": errorText = Resources.TorneLioError116; break;
                case "-2147221480": errorText = Resources.TorneLioError117; break;
                case "-2147221479": errorText = Resources.TorneLioError118; break;
                case "-2147221476": errorText = Resources.TorneLioError119; break;
                case "-2147221474": errorText = Resources.TorneLioError120; break;
                case "-2147221473": errorText = Resources.TorneLioError121; break;
                case "-2147221472": errorText = Resources.TorneLioError122; break;
                case "-2147221471": errorText = Resources.TorneLioError123; break;
                case "-2147221470": errorText = Resources.TorneLioError124; break;
                case "-2147221469": errorText = Resources.TorneLioError125; break;
                case "-2147221467": errorText = Resources.TorneLioError126; break;
                case "-2147221466": errorText = Resources.TorneLioError127; break;
                case "-2147221465": errorText = Resources.TorneLioError128; break;
                case "-2147221464": errorText = Resources.TorneLioError129; break;
                case "-2147221463": errorText = Resources.TorneLioError130; break;
                case "-2147221456": errorText = Resources.TorneLioError131; break;
                case "-2147221446": errorText = Resources.TorneLioError132; break;
                case "-2147221445": errorText = Resources.TorneLioError133; break;
                case "-2147221444": errorText = Resources.TorneLioError134; break;
                case "-2147221441": errorText = Resources.TorneLioError135; break;
                case "-2147221440": errorText = Resources.TorneLioError136; break;
                case "-2147221439": errorText = Resources.TorneLioError137; break;
                case "-2147221438": errorText = Resources.TorneLioError138; break;
                case "-2147221437": errorText = Resources.TorneLioError139; break;
                case "-2147221436": errorText = Resources.TorneLioError140; break;
                case "-2147221434": errorText = Resources.TorneLioError141; break;
                case "-2147221423": errorText = Resources.TorneLioError142; break;
                case "-2147221422": errorText = Resources.TorneLioError143; break;
                case "-2147221421": errorText = Resources.TorneLioError144; break;
                case "-2147155958": errorText = Resources.TorneLioError145; break;
                case "-2147155957": errorText = Resources.TorneLioError146; break;
                case "-2147155956": errorText = Resources.TorneLioError147; break;
                case "-2147155954": errorText = Resources.TorneLioError148; break;
                case "-2147155953": errorText = Resources.TorneLioError149; break;
                case "-2147155952": errorText = Resources.TorneLioError150; break;
                case "-2147155951": errorText = Resources.TorneLioError151; break;
                case "-2147155946": errorText = Resources.TorneLioError152; break;
                case "-2147090425": errorText = Resources.TorneLioError153; break;
                case "-2147090423": errorText = Resources.TorneLioError154; break;
                case "-2147090422": errorText = Resources.TorneLioError155; break;
                case "-2147090420": errorText = Resources.TorneLioError156; break;
                case "-2147090416": errorText = Resources.TorneLioError157; break;
                case "-2147090415": errorText = Resources.TorneLioError158; break;
                case "-2147090414": errorText = Resources.TorneLioError159; break;
                case "-2147090413": errorText = Resources.TorneLioError160; break;
                case "-2147090412": errorText = Resources.TorneLioError161; break;
                case "-2147090408": errorText = Resources.TorneLioError162; break;
                case "-2147090407": errorText = Resources.TorneLioError163; break;
                case "-2147090406": errorText = Resources.TorneLioError164; break;
                case "-2147090405": errorText = Resources.TorneLioError165; break;
                case "-2147024889": errorText = Resources.TorneLioError166; break;
                case "-2147024887": errorText = Resources.TorneLioError167; break;
                case "-2147024886": errorText = Resources.TorneLioError168; break;
                case "-2130640695": errorText = Resources.TorneLioError169; break;
                case "-2130640694": errorText = Resources.TorneLioError170; break;
                case "-2130640693": errorText = Resources.TorneLioError171; break;
                case "-2130640679": errorText = Resources.TorneLioError172; break;
                case "-2130640677": errorText = Resources.TorneLioError173; break;
                case "-2130640670": errorText = Resources.TorneLioError174; break;
                case "-2130640669": errorText = Resources.TorneLioError175; break;
                case "-2130640668": errorText = Resources.TorneLioError176; break;
                case "-2130640667": errorText = Resources.TorneLioError177; break;

                case "-2130640660": errorText = Resources.TorneLioError178; break;
                case "-2130640659": errorText = Resources.TorneLioError179; break;
                case "-2130640656": errorText = Resources.TorneLioError180; break;
                case "-2130640654": errorText = Resources.TorneLioError181; break;
                case "-4277534709": errorText = Resources.TorneLioError182; break;
                case "-4277534708": errorText = Resources.TorneLioError183; break;
                case "393492": errorText = Resources.TorneLioError184; break;
                case "17432602": errorText = Resources.TorneLioError185; break;
                case "17432603": errorText = Resources.TorneLioError186; break;
                case "18022421": errorText = Resources.TorneLioError187; break;
                case "18022422": errorText = Resources.TorneLioError188; break;

                case "-2147155950": errorText = Resources.TorneLioError189; break;
                case "-2147090394": errorText = Resources.TorneLioError190; break;
                case "-2147090388": errorText = Resources.TorneLioError191; break;
                case "-2129526759": errorText = Resources.TorneLioError192; break;
                case "-2129461235": errorText = Resources.TorneLioError193; break;
                case "-2129461234": errorText = Resources.TorneLioError194; break;
                case "-2129461226": errorText = Resources.TorneLioError195; break;

                default:
                    errorText = Resources.TorneLioError300;
                    break;
            }
            errorText = errorText.Trim();
            // The message keeps the code and every reply field, so the device's own answer stays
            // visible in logs even when only the generic text was found.
            errorText = string.Format("{0} (No: {1}, params: {2})", errorText, code, string.Join(",", items));

            // FPErrorCode is the trimmed code, which is what LowConnect compares against.
            throw new FPException(errorText){FPErrorCode = code};
        }

        /// <summary>
        /// Blocks for up to ReadTimeout until the "\n" terminator set in the constructor, then
        /// splits on tabs.
        /// </summary>
        private string[] ComReceiveParams()
        {
            return this.serialPort.ReadLine().Split('\t');
        }
        /// <summary>
        /// Opens the port, drops any bytes left in the receive buffer and closes it again, so an
        /// old reply is not read as the answer to the first request.
        /// </summary>
        private void ComClearButffer()
        {
            this.serialPort.OpenPort();
            this.serialPort.DiscardInBuffer();
            this.serialPort.ClosePort();
        }

        private string ConvertToFMChar(string text)
        {
            return text;
        }
        #endregion

        #region System

        /// <summary>
        /// Zaokrúhlava číslo na požadovaný počet desatinných miest.
        /// </summary>
        public decimal Round(decimal number, int decimals)
        {
            return RoundNumber(number, decimals);
        }
        /// <summary>
        /// Rounds halves away from zero: 2.345 to two places is 2.35 and -2.345 is -2.35, where
        /// banker's rounding would give 2.34 and -2.34.
        /// </summary>
        public static decimal RoundNumber(decimal number, int decimals)
        {
            return Math.Round(number, decimals, MidpointRounding.AwayFromZero);
        }

        #endregion

        #region Options for unit tests

        /// <summary>
        /// Reads or changes the port's open state. Both accessors throw MessageException when the
        /// constructor left no port object, and ComSendSequence reads the getter again after
        /// setting true to see whether the open worked.
        /// </summary>
        public bool PortOpen
        {
            get
            {
                if (this.serialPort == null)
                {
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                }
                return this.serialPort.IsOpen;
            }
            set
            {
                if (this.serialPort == null)
                {
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                }
                if (value)
                {
                    this.serialPort.OpenPort();
                }
                else
                {
                    this.serialPort.ClosePort();
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the port without sending DISCONNECT, so the device side of an open session is not
        /// ended here.
        /// </summary>
        public void Dispose()
        {
            if (this.SerialPort != null)
            {
                this.SerialPort.ClosePort(false);
            }
        }

        #endregion

        #region ICash Members

        /// <summary>
        /// Checks the device within one connect and disconnect: GETDEVSTATE, an optional one-time
        /// clock check, then GETDEVINFO to refresh DeviceInfoData. The finally disconnects whether
        /// or not a step throws.
        /// </summary>
        public bool TestDevice()
        {
            testDeviceMethodCounter++;

            this.Connect();
            try
            {
                this.LowGetDeviceState();

                if (!this.datetimeControledOnce && this.Config.CheckDateTime)
                {
                    // Value throws when the device date and time cannot be parsed, which ends the
                    // test with an exception.
                    DateTime deviceTime = this.LowGetDateTime().Value;

                    // Positive when the device clock is behind the computer clock. Only the
                    // absolute value in minutes is compared below.
                    TimeSpan difference = DateTime.Now - deviceTime;

                    // Auto-correction runs only when the gap is strictly between the configured
                    // minimum and maximum; e.g. with 1 and 60, a device 5 minutes behind is
                    // corrected, and one 90 minutes behind is left as it is for the tolerance
                    // check.
                    if (this.Config.TimeAutoCorrection && Math.Abs(difference.TotalMinutes) > this.Config.TimeAutoCorrectionMin && Math.Abs(difference.TotalMinutes) < this.Config.TimeAutoCorrectionMax)
                    {
                        try
                        {
                            this.LowSetDateTime(DateTime.Now);
                            string message = string.Format(Resources.TorneLioError05, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), deviceTime.ToString("dd.MM.yyyy HH:mm:ss"));
                            GlobalGalviren.HandleMessage(TraceEventType.Warning, message, false, false);
                            GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(message, ToolTipIcon.Info);

                            // The clock is read again after setting, so the tolerance check below
                            // uses the corrected gap.
                            deviceTime = this.LowGetDateTime().Value;
                            difference = DateTime.Now - deviceTime;
                        }
                        catch (Exception ex)
                        {
                            // A failed correction is logged and shown as a warning but not
                            // rethrown. The gap keeps its old value, and the tolerance check
                            // decides whether the test fails.
                            string message = string.Format(Resources.TorneLioError06, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), deviceTime.ToString("dd.MM.yyyy HH:mm:ss"));
                            GlobalGalviren.HandleException(new MessageException(ex.Message, TraceEventType.Warning, ex) { LogEvent = true }, false, message, TraceEventType.Warning);
                            GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(message, ToolTipIcon.Warning);
                        }
                    }

                    // A gap above CheckDateTimeTolerance throws, and datetimeControledOnce stays
                    // false so the next call checks again.
                    if (Math.Abs(difference.TotalMinutes) > this.Config.CheckDateTimeTolerance)
                    {
                        throw new MessageException(string.Format(Resources.TorneLioError07, DateTime.Now.ToString("dd.MM.yyy HH:mm:ss"), deviceTime.ToString("dd.MM.yyy HH:mm:ss")));
                    }
                    this.datetimeControledOnce = true;
                }

                this.LowGetDeviceInfo();
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Pošle zoznam Plu na kazu.
        /// </summary>
        internal void SendPLUWithQuantity(PLUCollection pluCollection)
        {
            // Writes PLUs to the device. Numbers above CountPLU are skipped in the loop and
            // reported after every fitting PLU has been written, so one oversized number does not
            // stop the rest.
            this.Connect();
            try
            {
                Progress.ProgressForm.ProgressSet(pluCollection.Count, Resources.PLUSendingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;

                int counter = 0;
                foreach (PLU plu in pluCollection.Where(x => x.PluNumber <= this.CountPLU))
                {
                    Progress.ProgressForm.ProgressText = Resources.PLUSendingInProgress + " " + plu.Name + "...";
                    // The progress maximum is the full collection count, including PLUs that the
                    // filter skips, so the bar may stop short of its end.
                    Progress.ProgressForm.ProgressMaximum = pluCollection.Count;
                    counter++;
                    Progress.CheckReguestToCloseAndThrowException();
                    Progress.ProgressForm.ProgressValue = counter;

                    this.LowSetPLU(plu);
                }
                // Throws only after the writes, with the capacity, the number of PLUs over it and
                // the total count in the message.
                if (pluCollection.Any(x => x.PluNumber > this.CountPLU))
                {
                    throw new MessageException(string.Format(Resources.TorneLioError08, this.CountPLU, pluCollection.Where(x => x.PluNumber > this.CountPLU).Count(), pluCollection.Count));
                }
            }
            finally
            {
                this.Disconnect();
            }
        }
        internal void DeletePLU(PLUCollection pluCollection)
        {
            this.Connect();
            try
            {
                // Sends one RESETREC per PLU without checking the number against CountPLU.
                foreach (PLU plu in pluCollection)
                {
                    this.LowResetRecord(Table.PLU, plu.PluNumber, 1);
                }
            }
            finally
            {
                this.Disconnect();
            }
        }
        /// <summary>
        /// Reads count consecutive PLU records starting at min; e.g. min 1 and count 30 reads
        /// records 1 to 30.
        /// </summary>
        internal PLUCollection ReadPLU(int min, int count)
        {
            this.Connect();
            try
            {
                // Loads the VAT table before the loop so that LowGetPLU's rate lookups use the
                // cache instead of reading tax groups inside the first PLU read.
                this.LowGetVatTable(false);
                PLUCollection plus = new PLUCollection();

                Progress.ProgressForm.ProgressSet(count, Resources.PLUReadingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;
                for (int i = 0; i < count; i++)
                {
                    if (i < 3)
                    {
                        // The progress maximum is set again during the first three iterations
                        // only.
                        Progress.ProgressForm.ProgressMaximum = count;
                    }
                    Progress.CheckReguestToCloseAndThrowException();

                    Progress.ProgressForm.ProgressValue = i;

                    plus.Add(this.LowGetPLU(i + min));
                }

                return plus;
            }
            finally
            {
                this.Disconnect();
            }
        }
        /// <summary>
        /// Vráti predané PLU načítaním sumárov.
        /// </summary>
        /// <returns></returns>
        internal SaledPLUCollection ReadReportPLU(int min, int count)
        {
            // ReadPLU connects and disconnects by itself, so this method needs no session of its
            // own.
            PLUCollection fcrPlus = this.ReadPLU(min, count);

            SaledPLUCollection saledPLUs = new SaledPLUCollection();
            foreach (PLU plu in fcrPlus)
            {
                saledPLUs.Add(new SaledPLU()
                    {
                        PLU = plu,
                        TotalQuantity = plu.TotalQuantity,
                        TotalSum = plu.TotalSum
                    });
            }


            return saledPLUs;
        }
        /// <summary>
        /// Reads every PLU up to CountPLU and keeps those with a non-zero total quantity; negative
        /// totals are kept as well.
        /// </summary>
        internal SaledPLUCollection ReadSaledPLUCollection()
        {
            SaledPLUCollection fcrSaledPLUs = this.ReadReportPLU(1, this.CountPLU);

            SaledPLUCollection saledPLUs = new SaledPLUCollection();
            foreach (SaledPLU saledPLU in fcrSaledPLUs.Where(x => x.TotalQuantity != decimal.Zero))
            {
                saledPLUs.Add(saledPLU);
            }

            return saledPLUs;
        }
        internal void DeleteSaledPLU(bool printReport)
        {
            this.Connect();

            try
            {
                // Zeroes the PLU sales counters for records 1 to 2000 through PLU_Z, printing the
                // report when printReport is true.
                this.LowMakePLUReport(printReport, 1, 2000);
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Writes department names. Departments numbered above the model's capacity are skipped and
        /// reported together after the loop; counter counts only the departments actually sent.
        /// </summary>
        public void SendDPTCollection(DPTCollection dptCollection, int DecimalsPrice)
        {
            this.Connect();
            bool plusException = false;

            try
            {
                Progress.ProgressForm.ProgressSet(dptCollection.Count, Resources.DPTSendingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;
                int counter = 1;
                foreach (DPT dpt in dptCollection)
                {
                    Progress.ProgressForm.ProgressMaximum = dptCollection.Count;
                    Progress.CheckReguestToCloseAndThrowException();

                    Progress.ProgressForm.ProgressValue = counter;

                    //posielajú sa len DPT do kapacity modelu (Euro 50 Cash: 1 a 2), pre ostatné sa hodí exception
                    if (dpt.DPTNumber > this.ModelOptions.CountDPT)
                    {
                        plusException = true;
                        continue;
                    }

                    StringParameterList parameters = new StringParameterList();
                    // Names longer than 18 characters are cut to their first 18.
                    parameters.Add("DPT_NAME", dpt.Name.Length > 18 ? dpt.Name.Substring(0, 18) : dpt.Name, false);

                    this.LowSetRecord(Table.DPT, dpt.DPTNumber, parameters);
                    counter++;
                }
                if (plusException)
                {
                    throw new MessageException(Resources.TorneLioError09);
                }
            }
            finally
            {
                this.Disconnect();
            }
        }

        public void SendDPH(DPHCollection dphCollection)
        {
            // v tejto verzii nie je možné nastaviť sadzby
        }
        /// <summary>
        /// Lists the device's tax groups. A group without a rate is shown with the value 100, and
        /// its name is the tax type's enum name.
        /// </summary>
        public DPHCollection ReadDPH()
        {
            this.Connect();
            try
            {

                DPHCollection dphTab = new DPHCollection();
                foreach (VatEntry vatEntry in this.LowGetVatTable(false))
                {
                    dphTab.Add(new DPH() { DphIndex = vatEntry.VatId, DphVal = vatEntry.VatVal == null ? 100 : vatEntry.VatVal.Value, Name = vatEntry.VatType.ToString() });
                }
                return dphTab;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Writes the names in list order to MEASUREUNIT records starting at 1. Each name is cut to
        /// 3 characters, and the list length is not checked against the 8 records LowGetUnits
        /// reads.
        /// </summary>
        public void SendUnitItems(List<string> units)
        {
            this.Connect();
            try
            {
                int i = 1;
                foreach (string dt in units)
                {
                    StringParameterList parameters = new StringParameterList();
                    parameters.Add("MEASUREUNIT_NAME", dt.Length > 3 ? dt.Substring(0, 3) : dt, false);

                    this.LowSetRecord(Table.MEASUREUNIT, i, parameters);
                    i++;
                }
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Runs TestDevice, a bare connect and disconnect, then a read of PLUs 1 to 30, each of
        /// which opens and closes its own session.
        /// </summary>
        public void Test()
        {
            this.TestDevice();

            this.Connect();

            this.Disconnect();

            this.ReadPLU(1, 30);
        }

        public DeviceType DeviceType
        {
            get
            {
                return DeviceType.TelbetecReg;
            }
        }
        public string MyDeviceName
        {
            get
            {
                return EnumTypeConverter.GetDescription(this.Model);
            }
        }
        /// <summary>
        /// Always 1; values given to the setter are ignored.
        /// </summary>
        public int CashNo { get { return 1; } set {} }

        /// <summary>
        /// Sends OPENDRAWER in its own session and returns true once the device acknowledges it.
        /// </summary>
        public bool OpenCashDrawer()
        {
            this.Connect();
            try
            {
                this.LowOpenDrawer();
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Prints a fiscal receipt made only of invoice lines. Non-fiscal bills and any type other
        /// than PaperPayment are rejected before the port is touched, then the clock is checked
        /// once, items are registered, payments are sent and the new document number is stored on
        /// the bill.
        /// </summary>
        public bool SendBill(Bill bill)
        {
            // nefiškálny doklad nie je podporovaný
            if (bill.NonFiscal == true)
            {
                throw new MessageException(Resources.NonFiscalNotSupported);
            }

            if (bill.BillType != BillType.PaperPayment)
            {
                throw new MessageException(Resources.TorneLioError10);
            }

            this.Connect();
            try
            {
                //pokiaľ nesedí čas a dátum, vráti exception
                if (!this.datetimeControledOnce && this.Config.CheckDateTime)
                {
                    // The clock check here only compares the gap with the tolerance and never
                    // corrects the device time.
                    DateTime deviceTime = this.LowGetDateTime().Value;
                    TimeSpan difference = DateTime.Now - deviceTime;
                    if (Math.Abs(difference.TotalMinutes) > this.Config.CheckDateTimeTolerance)
                    {
                        throw new MessageException(string.Format("Na zariadení je nastavený nesprávny čas. Aktuálny čas je: {0}, čas na zariadení je: {1}.", DateTime.Now.ToString("dd.MM.yyy HH:mm:ss"), deviceTime.ToString("dd.MM.yyy HH:mm:ss")));
                    }
                    this.datetimeControledOnce = true;
                }

                this.ShowProgressMethod(5);

                //overenie, či nejde o pokus o paralené transakcie (predaj aj storno zároveň), čo pokladnica nedokáže spracovať
                bool storno = false;
                bool No_Storno = false;
                // A receipt with both normal and storno items is rejected before any item is sent,
                // so no partial receipt is started on the device.
                foreach (BillItem billItem in bill.BillItems.Where(x => x != null && x.ItemType == ItemType.Normal))
                {
                    if (billItem.SpecificationSale == Galviren.Classes.SaleItemTask.Normal)
                    {
                        No_Storno = true;
                    }

                    if (billItem.SpecificationSale == Galviren.Classes.SaleItemTask.Storno)
                    {
                        storno = true;
                    }
                }
                if (No_Storno && storno)
                {
                    throw new MessageException(Resources.TorneLioError11);
                }

                this.ShowProgressMethod(10);
                int billCounter = 0;
                decimal billTotalSum = decimal.Zero;
                // Items are sent in order up to the first TotalSumar item. Only Normal items are
                // registered; other item types are skipped.
                foreach (BillItem billItem in bill.BillItems)
                {
                    billCounter++;   

                    // Moves progress from 10 to 85 over the items; e.g. with 4 items the values
                    // are 28, 47, 66 and 85 through integer division.
                    this.ShowProgressMethod(10 + (billCounter * 75 / bill.BillItems.Count));
                  
                    if (billItem.ItemType == ItemType.TotalSumar) break;

                    if (billItem.ItemType == ItemType.Normal)
                    {
                        decimal price = billItem.Price ?? decimal.Zero;
                        price = Round(price, 2);
                        VatEntryType? vatEntryType = null;
                        // Returnable containers are checked against a VAT group. Every other item
                        // takes the INCOICE branch, since only PaperPayment bills reach this
                        // point.
                        if (billItem.ReturnableContainer)
                        {
                            vatEntryType = VatEntryType.VAT;
                        }
                        else if (bill.BillType == BillType.PaperPayment)
                        {
                            vatEntryType = VatEntryType.INCOICE;
                        }

                        //DPH volané kvôli overeniu, či je nastavené náš systém DPH totožné s pokladnicou pre tieto nastavenia
                        this.LowGetVat(billItem.Dph.Value ?? decimal.Zero, vatEntryType);

                        string plu = billItem.Name;

                        // Positive quantity registers the item name with the rounded price.
                        // Otherwise the item is returned with the price's sign flipped, so -5.00
                        // is sent as 5.00.
                        if (bill.BillType == BillType.PaperPayment)
                        {
                            if (billItem.Quantity > 0) this.LowRegisterInvoice(plu, price);
                            else this.LowReturnInvoice(plu, price * -1);
                        }
                        
                        // The total uses the signed, rounded price, so returned items with
                        // negative prices reduce it.
                        billTotalSum += price;
                    }
                }

                this.ShowProgressMethod(80);

                decimal sumOfPayment = decimal.Zero;

                // Sends the bill's payments in order, skipping None, CashBack and non-positive
                // values. The check before each payment stops the loop once the paid sum already
                // exceeds the total.
                foreach (Bill.Payment payment in bill.Payments)
                {
                    if (sumOfPayment > billTotalSum)
                    {
                        break;
                    }

                    if (payment.MediumOfPayment == MediumOfPayment.None ||
                        payment.PaymentValue <= decimal.Zero ||
                        payment.MediumOfPayment == MediumOfPayment.CashBack
                        )
                    {
                        continue;
                    }

                    this.LowSendPayment(payment.PaymentValue, this.GetModeOfPaymentText(payment.MediumOfPayment), CurrencyType.National, "");
                    sumOfPayment += payment.PaymentValue;
                }
                this.ShowProgressMethod(90);
                // A positive total that is not fully paid gets the remainder in cash; e.g. total
                // 10.00 with a card payment of 6.00 sends 4.00 in cash.
                if (billTotalSum > decimal.Zero)
                {
                    if (sumOfPayment < billTotalSum)
                    {
                        this.LowSendPayment(billTotalSum - sumOfPayment, TenderType.Cash, CurrencyType.National, "");
                    }
                }
                else
                {
                    // A zero or negative total ends the receipt with a cash payment that has an
                    // empty amount field.
                    this.LowSendPayment(null, TenderType.Cash, CurrencyType.National, "");
                }

                this.ShowProgressMethod(95);

                this.ShowProgressMethod(99);

                // LowGetLastBillNo returns 0 instead of throwing when the number cannot be read on
                // newer protocols, so the receipt still counts as sent.
                bill.NewBillNo = this.LowGetLastBillNo();

                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Meal tickets are sent as the cheque tender and partial payments as the card tender; any
        /// medium not listed becomes cash.
        /// </summary>
        private TenderType GetModeOfPaymentText(MediumOfPayment mop)
        {
            switch (mop)
            {
                case MediumOfPayment.Cash:
                    return TenderType.Cash;
                case MediumOfPayment.Cheque:
                    return TenderType.Check;
                case MediumOfPayment.CreditCard:
                    return TenderType.Card;
                case MediumOfPayment.EatTicket:
                    return TenderType.Check;
                case MediumOfPayment.Partial:
                    return TenderType.Card;
                default:
                    return TenderType.Cash;
            }
        }

        public bool XReport()
        {
            throw new MessageException(Resources.TorneLioError12);
        }

        /// <summary>
        /// Prints the daily fiscal Z report, then reads the report number. A failure to read the
        /// number is logged and 0 is stored, while ReportPrinted stays true because the report
        /// itself succeeded.
        /// </summary>
        public DayReportInfo DayReport()
        {
            this.Connect();
            try
            {
                this.LowMakeReport(ReportType.FISCAL_Z, "DAILY");

                int reportNo = 0;

                try
                {
                    reportNo = this.LowGetLastReportNo();
                }
                catch (Exception ex)
                {
                    reportNo = 0;
                    GlobalGalviren.HandleException(ex, false, Resources.TorneLioError13);
                }

                DayReportInfo di = new DayReportInfo();
                di.ReportPrinted = true;
                di.ReportNo = reportNo;

                return di;
            }
            finally
            {
                this.Disconnect();
            }
        }

        public MonthReportInfo MonthReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool CopyLastMonthReport()
        {
            // v tejto verzii podpora nie je, hodí sa exception 
            throw new MessageException(Resources.NotSupportedCommand);
        }

        /// <summary>
        /// TestDevice disconnects in its own finally, so the outer Disconnect then finds no
        /// connection and only makes sure the port is closed.
        /// </summary>
        public bool TestPrinter()
        {
            this.Connect();
            try
            {
                return this.TestDevice();
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Returns 0 without contacting the device; the document number is provided through
        /// Bill.NewBillNo in SendBill.
        /// </summary>
        public int GetLastBillNo()
        {
            return 0;
        }

        /// <summary>
        /// Prints a duplicate of the last document, or throws for protocols below 1.1.1.0.
        /// </summary>
        public bool CopyLastBill()
        {
            this.Connect();
            try
            {
                this.LowDuplicate();
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Sets the device clock to the minute, since LowSetDateTime drops the seconds.
        /// </summary>
        public bool SetTime(DateTime dateTime)
        {
            this.Connect();
            try
            {
                this.LowSetDateTime(dateTime);
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Value throws when the device date and time cannot be parsed.
        /// </summary>
        internal DateTime GetDateTime()
        {
            this.Connect();
            try
            {
                DateTime? result = this.LowGetDateTime();
                return result.Value;
            }
            finally
            {
                this.Disconnect();
            }
        }

        public bool CopyLastDayReport()
        {
            // v tejto verzii podpora nie je, hodí sa exception 
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool PrintFreeText(string text)
        {
            // v tejto verzii podpora nie je, hodí sa exception 
            throw new MessageException(Resources.NotSupportedCommand);
        }

        #region Display

        /// <summary>
        /// Forwards to output devices whose configured codes share a code, ignoring case, with
        /// Config.ExternDisplayCodes as split by SplitToString on "," and ";". Each device handles
        /// its own exception, so one failing display does not stop the others.
        /// </summary>
        public void DisplayRunDemo()
        {
            foreach (OutputDevice outputDevice in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (outputDevice.OutputDriver != null)
                    {
                        outputDevice.OutputDriver.DisplayRunDemo();
                    }
                }
                catch (Exception ex)
                {
                    outputDevice.HandleException(ex, false);
                }
            }
        }
        /// <summary>
        /// Uses the same device selection and per-device error handling as DisplayRunDemo.
        /// </summary>
        public void DisplayText(int position, string text)
        {
            foreach (OutputDevice outputDevice in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (outputDevice.OutputDriver != null)
                    {
                        outputDevice.OutputDriver.DisplayText(position, text);
                    }
                }
                catch (Exception ex)
                {
                    outputDevice.HandleException(ex, false);
                }
            }
        }
        /// <summary>
        /// Uses the same device selection and per-device error handling as DisplayRunDemo.
        /// </summary>
        public void DisplayClear()
        {
            foreach (OutputDevice outputDevice in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (outputDevice.OutputDriver != null)
                    {
                        outputDevice.OutputDriver.DisplayClear();
                    }
                }
                catch (Exception ex)
                {
                    outputDevice.HandleException(ex, false);
                }
            }
        }

        /// <summary>
        /// Null data is ignored. Otherwise it is forwarded to the selected devices like
        /// DisplayRunDemo.
        /// </summary>
        public void DisplayData(DisplayData data)
        {
            if (data == null)
            {
                return;
            }

            foreach (OutputDevice outputDevice in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (outputDevice.OutputDriver != null)
                    {
                        outputDevice.OutputDriver.DisplayData(data);
                    }
                }
                catch (Exception ex)
                {
                    outputDevice.HandleException(ex, false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Both cash-in and cash-out throw the same resource message; no command is sent.
        /// </summary>
        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
        {
            throw new MessageException(Resources.TorneLioError14);
        }
        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
        {
            throw new MessageException(Resources.TorneLioError14);
        }

        /// <summary>
        /// Journal memory state is not supported and always throws.
        /// </summary>
        public JournalStateInfo GetJournalMemoryState()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public void ExportJournalToExternDevice()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        /// <summary>
        /// Interval reports are not supported and throw without contacting the device.
        /// </summary>
        public void PrintIntervalReport(IntervalReport report)
        {
            throw new MessageException(Resources.TorneLioError14);
        }

        public void AffirmCurrentInspectionRequest()
        {
            // nič nemá robiť
        }

        /// <summary>
        /// Always reports that test mode is off.
        /// </summary>
        public bool GetTestModeState()
        {
            return false;
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            // The port matches only when the COM number is equal and its friendly name contains
            // "telbetec" or "euro-50", in any case.
            return this.Config.Port == e.COMPortNo &&
                (
                e.PortFriendlyName.ToLower().IndexOf("telbetec") > -1
                ||
                e.PortFriendlyName.ToLower().IndexOf("euro-50") > -1
                );
        }

        public event ShowProgressEventHandler ShowProgress;
        /// <summary>
        /// Does nothing when no handler is subscribed; SendBill reports its progress as 0 to 99
        /// through this.
        /// </summary>
        private void ShowProgressMethod(int progress)
        {
            if(ShowProgress!=null)
            {
                ShowProgress(progress);
            }
        }
        #endregion

        #region ICash Members
        /// <summary>
        /// Always returns false; the drawer state is never read from the device.
        /// </summary>
        public bool IsDrawerOpened()
        {
            return false;
        }

        #endregion
    }
}
