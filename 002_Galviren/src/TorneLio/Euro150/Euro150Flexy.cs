/*
 * Drives a fiscal cash register over a serial port with a line-based text protocol. Each request
 * is a command word, the word "REQ" and tab-separated arguments ending in a newline; each reply is
 * one tab-separated line whose third field is a status code and whose later fields carry data.
 * Private Low* methods each wrap one command, and most public or internal members wrap those in
 * Connect … finally Disconnect, so the port is closed again after each operation. Table reads and
 * writes first exchange a column header (GETHEAD, then SETHEAD), and the last header sent is
 * cached in fields shared by the read and write paths. Device info, PLU count, units, departments
 * and the VAT table are cached lazily for the life of the instance, and a non-zero status becomes
 * an FPException whose text is picked by code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Galviren.Classes;
using ProcessingData = Galviren.Classes.ProcessingData;
using System.Windows.Forms;
using Galviren;
using System.Web;
using System.Xml.Serialization;
using Galviren.Properties;
using Tools.Linq;
using Galviren.Core;
using Tools.Converting;
using Tools.ComponentModel.Design;
using Tools.Windows.Forms;
using System.Runtime.InteropServices;

namespace TorneLio.Euro150
{
    /// <summary>
    /// All members share the one serial port and the header cache fields with no locking, so calls
    /// on one instance have to run one after another. Most device calls go through SendCommand,
    /// which connects on demand, followed by a Receive* method that reads exactly one reply line.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Euro150Flexy : ICash
    {
        #region konštruktor

        /// <summary>
        /// A null config is replaced by a default one. The port is built from Config.Port as "COM"
        /// plus the number, at 115200 baud, 8 data bits, no parity and one stop bit. It is then
        /// opened once only to discard stale input and is left closed.
        /// </summary>
        public Euro150Flexy(ConfigRegTelbetec config)
        {
            if (config == null)
                config = new ConfigRegTelbetec();
            // This has to be assigned before the port is built, because the port name on the next
            // line reads Config.Port, which returns this field.
            this.config = config;

            this.SerialPort = new GalvirenSerialPort("COM" + Config.Port.ToString(), 115200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);
            // A reply has 4000 ms to arrive before ReadLine gives up; LowMakeReport raises this to
            // 10000 ms for the report command only and then restores it.
            this.SerialPort.ReadTimeout = 4000;
            // ReadLine in ComReceiveParams stops at this terminator, which matches the single "\n"
            // that SendCommand appends to every frame.
            this.SerialPort.NewLine = "\n";
            // Code page 1250 is also what ConvertToInt uses to encode outgoing frames, so text
            // goes out and comes back in the same encoding.
            this.serialPort.Encoding = Encoding.GetEncoding(1250);
            try
            {
                // Any failure here, such as a port that is absent or busy, is swallowed so that
                // the object can still be constructed; the port is opened again on first use.
                this.ComClearButffer();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs whether or not clearing succeeded, so construction always ends with the
                // port closed.
                this.SerialPort.ClosePort(false);
            }
        }
        #endregion

        #region vlastnosti 

        #region serialPort

        private GalvirenSerialPort serialPort;

        public GalvirenSerialPort SerialPort
        {
            get { return serialPort; }
            set { serialPort = value; }
        }

        #endregion
        #region config

        private ConfigRegTelbetec config;

        public ConfigRegTelbetec Config
        {
            get { return config; }
            set { config = value; }
        }

        #endregion
        #region connected

        /// <summary>
        /// Set only by LowConnect after a successful reply and cleared by LowDisconnect. Connect
        /// and ComSendSequence read it to decide whether a CONNECT has to be sent before the next
        /// command.
        /// </summary>
        private bool connected = false;

        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        #endregion
        #region DeviceInfoData

        /// <summary>
        /// Holds the six data fields of the GETDEVINFO reply in the order they arrive.
        /// ProtocolVersion picks the form of SALEITEM and decides whether fiscal info and
        /// duplicates are available.
        /// </summary>
        [ComVisible(false)]
        public class DeviceInfo
        {
            public string DeviceType { get; set; }
            public string CountryID { get; set; }
            public string FirmwareVersion { get; set; }
            public string ProtocolVersion { get; set; }
            /// <summary>
            /// True only when the fifth data field is exactly "F"; any other value, an empty one
            /// included, counts as not fiscal.
            /// </summary>
            public bool IsFiscal { get; set; }
            public string SerialNumber { get; set; }



            /// <summary>
            /// The getter rebuilds the Version on every read; this field only holds the result of
            /// the most recent read.
            /// </summary>
            private Version pvObj = null;
            /// <summary>
            /// Verzia ProtocolVersion vo Version objekte
            /// </summary>
            public Version ProtocolVersionObj
            {
                get
                {
                    if (string.IsNullOrEmpty(ProtocolVersion))
                        return new Version(0, 0, 0, 0);
                    int cnt = ProtocolVersion.Length - ProtocolVersion.Replace(".", "").Length;
                    string add = "";
                    for (int i = cnt; i < 3; i++)
                    {
                        add += ".0";
                    }

                    // The Version string constructor throws on a part that is not a number, so an
                    // unexpected firmware string surfaces as an exception wherever the version is
                    // compared.
                    this.pvObj = new Version(this.ProtocolVersion + add);
                    return this.pvObj;
                }

            }


            /// <summary>
            /// Verzia komunikácie 1.1
            /// </summary>
            public static Version Version1_01 = new Version(1, 1, 0, 0);
            /// <summary>
            /// Devices below this version have their last bill number read from FINREPORT_DAY
            /// record 31, report number 0, and no duplicate command. Devices below Version1_01 get
            /// SALEITEM without the item-type field.
            /// </summary>
            public static Version Version1_01_01 = new Version(1, 1, 1, 0);
        }

        private DeviceInfo deviceInfoData;

        /// <summary>
        /// Loaded on first read by sending GETDEVINFO. Because SendCommand connects on demand,
        /// reading this outside a Connect block still works, but it leaves the connection open.
        /// TestDevice refreshes the value on each successful call.
        /// </summary>
        public DeviceInfo DeviceInfoData
        {
            get
            {
                // LowGetDeviceInfo also assigns the property itself, so this assignment stores the
                // same object a second time.
                if (deviceInfoData == null)
                    this.deviceInfoData = LowGetDeviceInfo();
                return deviceInfoData;
            }
            set { deviceInfoData = value; }
        }

        #endregion

        #region LowCountPLU

        /// <summary>
        /// Number of PLU records reported by GETCOUNT. It is fetched once per instance and never
        /// reset, and it is the upper limit for the PLU numbers that are sent, read and reported.
        /// </summary>
        private int? lowCountPLU = null;

        private int LowCountPLU
        {
            get
            {
                // The device is queried only while the field is still null; every later read
                // returns the stored count without any traffic.
                this.lowCountPLU = this.lowCountPLU ?? LowGetRowsCount(Table.PLU);
                return this.lowCountPLU.Value;
            }
        }



        #endregion
        #region lastHeaderTableType

        /// <summary>
        /// Table whose header was last sent with SETHEAD. LowGetHeader and LowDisconnect reset it
        /// to None, which forces the next record access to exchange the header again.
        /// </summary>
        private Table lastHeaderTableType = Table.None;
        /// <summary>
        /// The column names last sent with SETHEAD, in the order in which record fields are read
        /// and written.
        /// </summary>
        private List<string> lastHeaderList = null;
        /// <summary>
        /// Column count of the trimmed header built by LowSetRecord; it is compared with
        /// lastHeaderList to tell whether the cached header is the write header.
        /// </summary>
        private int lastHeaderLengthForSet = 0;
        /// <summary>
        /// Column count of the full header used by LowGetRecord; it is compared with lastHeaderList
        /// to tell whether the cached header is the read header.
        /// </summary>
        private int lastHeaderLengthForGet = 0;
        #endregion

        #region cache

        /// <summary>
        /// One MEASUREUNIT record: its record number (1 to 8 as read by LowGetUnits) and its name.
        /// </summary>
        [ComVisible(false)]
        private class Unit
        {
            public string Text { get; set; }
            public int RecNo { get; set; }
        }
        private List<Unit> units = null;

        /// <summary>
        /// One department record numbered 1 to 20. Day and month totals are nullable because null
        /// is the default passed to GetValue for each of them.
        /// </summary>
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

        private List<Dpt> dpts = null;

        /// <summary>
        /// One TAXGROUP record. VatId is the record number, and that number is what PLU_TAXRATE
        /// holds and what SALEITEM and RETURNITEM send.
        /// </summary>
        [ComVisible(false)]
        private class VatEntry
        {
            public decimal? VatVal { get; set; }
            public int VatId { get; set; }
            public VatEntryType VatType { get; set; }
        }

        private List<VatEntry> vatTable = null;

        [ComVisible(false)]
        private class PriceConfig
        {
            public int RoundDecimals { get; set; }
            public int RoundType { get; set; }
            public int RoundPlace { get; set; }
        }

        /// <summary>
        /// Set only after a clock check in TestDevice finishes without throwing, so a failed check
        /// is repeated on the next TestDevice call.
        /// </summary>
        private bool datetimeControledOnce = false;
        #endregion

        #region Table

        /// <summary>
        /// Members are sent by name via ToString, for example "GETCOUNT\tREQ\tPLU", so renaming a
        /// member changes the text on the wire; the numeric values are not sent.
        /// </summary>
        [ComVisible(false)]
        private enum Table
        {
            None = 0,
            PLU = 1,
            DPT = 2,
            OPERATOR = 3,
            TAXGROUP = 4,
            MEASUREUNIT = 5,
            SURDISC = 6,
            CURRENCY = 7,
            PRICECONFIG = 8,
            CASHSETTING = 9,
            TAXSETTING = 10,
            DEVICES = 11,
            DATETIME = 12,
            SYSTEMPARAM = 13,
            TEXTLOGO = 14,
            GRAPHLOGOSET = 15,
            GRAPHLOGO = 16,
            JOURNALSET = 17,
            TRANSLOGSET = 18,
            FINREPORT_DAY = 19,
            DRAWERREPORT = 20,
            JOURNAL = 21,
            TRANSLOG = 22,
            FM_HEADER = 23,
            FM_UNIQUENUM = 24,
            FM_TAXRATE = 25,
            FM_REPORT = 26,
            FM_MRS = 27,
            FM_DIGEST = 28,
            FM_DSPDISC = 29,
            FM_PRNDISC = 30,
            FM_FMDISC = 31,
            FM_SRVCMSG = 32,
        }

        /// <summary>
        /// Compared with TAXGROUP_TYPE after an int cast; INCOICE marks the tax group used for
        /// paper-payment (invoice) bills.
        /// </summary>
        [ComVisible(false)]
        private enum VatEntryType
        {
            TAXFREE = 0,
            VAT = 1,
            INCOICE = 2,
        }

        #endregion


        #endregion

        #region nízkourovňové metódy prevádzkové 

        #region LowConnect

        /// <summary>
        /// CONNECT is sent with controlConnect false, because ComSendSequence would otherwise call
        /// Connect and then this method again. When the reply fails with status "-2147024886",
        /// CONNECT is sent exactly once more; any other status is rethrown.
        /// </summary>
        private void LowConnect()
        {
            this.SendCommand(false, "CONNECT");
            try
            {
                this.ReceiveBool();
            }
            catch (FPException ex)
            {
                if (ex.FPErrorCode != "-2147024886")
                    throw ex;
                this.SendCommand(false, "CONNECT");
                this.ReceiveBool();
            }
            // Reached only when a CONNECT reply had status "0", so a failed connect leaves the
            // flag false and the next command tries again.
            this.Connected = true;
        }
        #endregion
        #region LowDisconnect

        /// <summary>
        /// The flag and the header cache are cleared before the reply is read, so even when
        /// ReceiveBool throws, the next operation reconnects and sends SETHEAD again.
        /// </summary>
        private void LowDisconnect()
        {
            this.SendCommand("DISCONNECT");
            this.Connected = false;
            lastHeaderList = null;
            lastHeaderTableType = Table.None;
            this.ReceiveBool();
        }
        #endregion
        #region LowGetDeviceState

        /// <summary>
        /// Only the status matters: a non-zero status throws through ReceiveBool and the data
        /// fields are discarded.
        /// </summary>
        private void LowGetDeviceState()
        {
            this.SendCommand("GETDEVSTATE");
            this.ReceiveBool();
        }

        #endregion
        #region LowGetDeviceInfo

        /// <summary>
        /// ReceivePars(6) throws when the reply has fewer than nine fields, that is three header
        /// fields and six data fields; extra fields are ignored.
        /// </summary>
        private DeviceInfo LowGetDeviceInfo()
        {
            this.SendCommand("GETDEVINFO");
            var pars = this.ReceivePars(6);
            DeviceInfo retval = new DeviceInfo()
            {
                DeviceType = pars[0],
                CountryID = pars[1],
                FirmwareVersion = pars[2],
                ProtocolVersion = pars[3],
                IsFiscal = pars[4] == "F",
                SerialNumber = pars[5],
            };
            this.DeviceInfoData = retval;
            return retval;
        }

        #endregion
        #region LowGetRowsCount

        /// <summary>
        /// Returns the first data field of the GETCOUNT reply converted by ToInt(0).
        /// </summary>
        private int LowGetRowsCount(Table table)
        {
            this.SendCommand("GETCOUNT", table.ToString());
            return this.ReceivePar1().ToInt(0).Value;
        }

        #endregion
        #region LowGetHeader

        /// <summary>
        /// Clearing the cached table type here makes the following LowSetHeader send SETHEAD
        /// instead of skipping it as already sent.
        /// </summary>
        private List<string> LowGetHeader(Table table)
        {
            this.lastHeaderTableType = Table.None;
            this.SendCommand("GETHEAD", table.ToString());
            return this.ReceiveAllPars();
        }

        /// <summary>
        /// A null header sends nothing. The send is skipped when the cached header belongs to the
        /// same table and has the same number of columns; only the count is compared, not the
        /// names.
        /// </summary>
        private void LowSetHeader(Table table, List<string> header)
        {
            if (header == null)
                return;
            header = header.CloneList();
            if (this.lastHeaderTableType == table && this.lastHeaderList != null && this.lastHeaderList.Count == header.Count)
                return;
            // The table name goes in front of the columns, so the frame reads SETHEAD, REQ, table
            // name, then each column.
            List<string> cloned = header.CloneList();
            cloned.Insert(0, table.ToString());
            // The string array fills the params object[] directly through array covariance, so
            // each column becomes its own tab-separated field.
            this.SendCommand("SETHEAD", cloned.ToArray());
            this.ReceiveBool();
            this.lastHeaderTableType = table;
            this.lastHeaderList = header;
        }

        #endregion
        #region LowGetRecord

        /// <summary>
        /// Reuses the cached header only when it is for the same table and its count matches the
        /// full read header; otherwise it fetches the header with GETHEAD and echoes it back with
        /// SETHEAD. Reply fields are matched to column names by position. For example, header
        /// [PLU_NAME, PLU_PRICE] and data ["Milk", "0.89"] give PLU_NAME=Milk and PLU_PRICE=0.89.
        /// </summary>
        private StringParameterList LowGetRecord(Table table, int recordId)
        {
            List<string> header = new List<string>();
            if (this.lastHeaderTableType == table && this.lastHeaderLengthForGet == this.lastHeaderList.Count)
                header = this.lastHeaderList;
            else
            {
                // The full header is sent back unchanged, so GETREC returns every column of the
                // table.
                header = LowGetHeader(table);
                LowSetHeader(table, header);
                lastHeaderLengthForGet = header.Count;
            }

            this.SendCommand("GETREC", table.ToString(), recordId);
            List<string> pars = this.ReceiveAllPars();
            // The field count has to equal the header count exactly, otherwise no column mapping
            // is attempted and a MessageException carrying both counts is thrown.
            if (pars.Count != header.Count)
                throw new MessageException(String.Format(Resources.TorneLioError01, pars.Count, header.Count), new MessageException(string.Format("Očakávaná hlavička: {1}, prijaté dáta {2}", pars.Count, string.Join(", ", header.ToArray()), string.Join(", ", pars.ToArray()))));




            StringParameterList retval = new StringParameterList();
            int i = 0;
            foreach (string item in pars)
            {
                retval.Add(header[i], item, false);
                i++;
            }
            return retval;
        }




        #endregion
        #region LowSetRecord


        /// <summary>
        /// Fetches the table header and keeps only the columns that appear in dataList, sends that
        /// trimmed header with SETHEAD, then sends the values in header order. For example,
        /// LowSetDateTime passes DATE and TIME, so the header shrinks to those two columns and the
        /// frame becomes SETREC, REQ, DATETIME, 1, date, time.
        /// </summary>
        private void LowSetRecord(Table table, int recordId, StringParameterList dataList)
        {
            //zistím si hlavičku tabuľky ak ešte nepozerala
            List<string> header = new List<string>();
            // The cached header is reused when it is for the same table and its count matches the
            // last trimmed write header, so a later call with a different key set of the same size
            // uses the earlier columns.
            if (this.lastHeaderTableType == table && this.lastHeaderLengthForSet == this.lastHeaderList.Count)
                header = this.lastHeaderList;
            else
            {
                header = LowGetHeader(table);
                header.RemoveAll(x => dataList.ContainsKey(x, true) == false);
                LowSetHeader(table, header);
                lastHeaderLengthForSet = header.Count;
            }


            //zostavim pole dát podľa hlavičky
            List<string> data = new List<string>();
            foreach (string item in header)
            {
                // A column that dataList lacks is sent as an empty field.
                data.Add(dataList.GetValue(item, typeof(string), "").ToString());
            }

            this.LowSetRecord(table, recordId, data);
        }

        /// <summary>
        /// Table name and record number are placed in front of the values, and the reply status
        /// decides success.
        /// </summary>
        private void LowSetRecord(Table table, int recordId, List<string> data)
        {
            List<string> cloned = data.CloneList();
            cloned.Insert(0, recordId.ToString());
            cloned.Insert(0, table.ToString());
            this.SendCommand("SETREC", cloned.ToArray());
            this.ReceiveBool();
        }

        #endregion
        #region LowResetRecord

        /// <summary>
        /// Clears count records starting at recordId; callers pass 1 to remove a single PLU.
        /// </summary>
        private void LowResetRecord(Table table, int recordId, int count)
        {
            this.SendCommand("RESETREC", table.ToString(), recordId, count);
            this.ReceiveBool();
        }

        #endregion
        #region LowClear

        private void LowClear(Table table)
        {
            this.SendCommand("CLEAR", table.ToString());
            this.ReceiveBool();
        }

        #endregion
        #region LowMakeReport


        [ComVisible(false)]
        private enum ReportType
        {
            None = 0,
            FISCAL_Z = 1,
            CASHIER_Z = 2,
            DPT_Z = 3,
            PLU_Z = 4,
            DRAWER_Z = 5,
        }

        /// <summary>
        /// The report type name becomes the first argument, followed by the caller's strings.
        /// </summary>
        private void LowMakeReport(ReportType reportType, params string[] parameters)
        {
            List<string> cloned = parameters.ToList().CloneList();
            cloned.Insert(0, reportType.ToString());
            this.SendCommand("MAKEREPORT", cloned.Select<string, object>(x => x).ToArray());
            int oldReadTimeot = this.SerialPort.ReadTimeout;
            // The report reply is given 10000 ms, and the finally block restores the previous
            // timeout even when the reply times out or reports an error.
            this.SerialPort.ReadTimeout = 10000;
            try
            {
                this.ReceiveBool();
            }
            finally
            {
                this.SerialPort.ReadTimeout = oldReadTimeot;
            }
        }
        #endregion

        #region LowGetDateTime

        /// <summary>
        /// Reads record 1 of DATETIME and joins DATE and TIME into ten digits in "ddMMyyHHmm" form;
        /// seconds are not part of the device clock data.
        /// </summary>
        private DateTime? LowGetDateTime()
        {
            StringParameterList data = LowGetRecord(Table.DATETIME, 1);
            string dateTimeString = data.GetValue("DATE") + data.GetValue("TIME");
            return dateTimeString.ConvertToDateTime("ddMMyyHHmm", null);

        }
        /// <summary>
        /// Writes only day, month, two-digit year, hour and minute, so the seconds of the given
        /// time are dropped.
        /// </summary>
        private void LowSetDateTime(DateTime time)
        {
            StringParameterList data = new StringParameterList();
            data.Add("DATE", time.ToString("ddMMyy"), false);
            data.Add("TIME", time.ToString("HHmm"), false);
            LowSetRecord(Table.DATETIME, 1, data);
        }
        #endregion


        #endregion
        #region nízkourovňové metódy nastavovacie

        #region LowGetUnits


        /// <summary>
        /// With noCached true the cache is dropped and all eight records are read again; otherwise
        /// a loaded list is returned without any traffic. A cancel request on the progress form
        /// throws between records and leaves the cache empty.
        /// </summary>
        private List<Unit> LowGetUnits(bool noCached)
        {
            if (noCached)
                this.units = null;
            if (this.units != null)
                return this.units;
            //načítám dáta z pokladne
            List<Unit> retval = new List<Unit>();
            Progress.ProgressForm.ProgressText = Resources.UnitsReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = 8;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= 8; i++)
            {
                Progress.CheckReguestToCloseAndThrowException();
                Progress.ProgressForm.ProgressValue = i;
                StringParameterList data = LowGetRecord(Table.MEASUREUNIT, i);

                Unit item = new Unit();
                item.RecNo = i;
                item.Text = data.GetValue("MEASUREUNIT_NAME", typeof(string), "").ToString();
                retval.Add(item);
            }
            this.units = retval;
            return this.units;
        }

        #endregion
        #region LowGetDPT

        /// <summary>
        /// Same caching rule as LowGetUnits, over the 20 department records; SendDPTCollection uses
        /// the same limit of 20.
        /// </summary>
        private List<Dpt> LowGetDPT(bool noCached)
        {
            if (noCached)
                this.dpts = null;
            if (this.dpts != null)
                return this.dpts;
            //načítám dáta z pokladne
            List<Dpt> retval = new List<Dpt>();
            Progress.ProgressForm.ProgressText = Resources.DPTReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = 20;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= 20; i++)
            {
                Progress.CheckReguestToCloseAndThrowException();
                Progress.ProgressForm.ProgressValue = i;
                StringParameterList data = LowGetRecord(Table.DPT, i);

                Dpt item = new Dpt();
                item.RecNo = i;
                item.Text = data.GetValue("DPT_NAME", typeof(string), "").ToString();
                //denné tržby
                item.DaySaledQuantity = (decimal?)data.GetValue("DPT_DQUANTITY", typeof(decimal), null);
                item.DaySaledPrice = (decimal?)data.GetValue("DPT_DAMOUNT", typeof(decimal), null);
                //mesačné tržby
                item.MonthSaledQuantity = (decimal?)data.GetValue("DPT_MQUANTITY", typeof(decimal), null);
                item.MonthSaledPrice = (decimal?)data.GetValue("DPT_MAMOUNT", typeof(decimal), null);
                retval.Add(item);
            }
            this.dpts = retval;
            return this.dpts;
        }

        #endregion
        #region LowGetVatTable

        /// <summary>
        /// Number of tax groups read is 7 or 4, chosen by Country.MatchCountry, while the progress
        /// maximum stays 7. The list is cached until noCached is passed as true.
        /// </summary>
        private List<VatEntry> LowGetVatTable(bool noCached)
        {
            if (noCached)
                this.vatTable = null;
            if (this.vatTable != null)
                return this.vatTable;
            //načítám dáta z pokladne
            List<VatEntry> retval = new List<VatEntry>();
            Progress.ProgressForm.ProgressText = Resources.DPHReadingInProgress + "...";
            Progress.ProgressForm.ProgressMaximum = 7;
            Progress.ProgressForm.ProgressValue = 0;
            for (int i = 1; i <= Country.MatchCountry<int>(() => 7, () => 4); i++)
            {
                Progress.CheckReguestToCloseAndThrowException();
                Progress.ProgressForm.ProgressValue = i;
                retval.Add(LowGetVatEntry(i));
            }
            this.vatTable = retval;
            return this.vatTable;
        }

        /// <summary>
        /// In the first Country.MatchCountry branch the type comes from the TAXGROUP_TYPE field. In
        /// the second it is derived from the record number: records 1 to 3 are VAT, and any higher
        /// record, here only 4, is TAXFREE.
        /// </summary>
        private VatEntry LowGetVatEntry(int recNo)
        {
            StringParameterList data = LowGetRecord(Table.TAXGROUP, recNo);
            VatEntry item = new VatEntry();
            item.VatId = recNo;
            item.VatType = Country.MatchCountry<VatEntryType>(
                () => (VatEntryType)((int)data.GetValue("TAXGROUP_TYPE", typeof(int), 0)),
                () => recNo < 4 ? VatEntryType.VAT : VatEntryType.TAXFREE);
            item.VatVal = (decimal?)data.GetValue("TAXGROUP_RATE", typeof(decimal), null);
            return item;
        }

        #endregion
        #region LowGetPLU

        /// <summary>
        /// Builds a PLU from one PLU record. The rate is the VatVal of the tax group whose VatId
        /// equals PLU_TAXRATE, or 0 when no group matches or its rate is null.
        /// </summary>
        private PLU LowGetPLU(int recId)
        {
            StringParameterList data = LowGetRecord(Table.PLU, recId);
            PLU retval = new PLU(CashType.EuroF150Flexy);
            retval.Price = (decimal)data.GetValue("PLU_PRICE", typeof(decimal), 0);
            retval.Name = data.GetValue("PLU_NAME", typeof(string), "").ToString();
            retval.BarCode = data.GetValue("PLU_BARCODE", typeof(string), "").ToString();
            // LowGetVatTable(false) is served from the cache here when ReadPLU has loaded the
            // table first, so no TAXGROUP header exchange happens in the middle of the PLU reads.
            retval.DPH = this.LowGetVatTable(false).Where(x => x.VatId == data.GetValueInt("PLU_TAXRATE", 0)).Select(x => x.VatVal).FirstOrDefault() ?? 0;
            // One is subtracted from the department number read from the device.
            retval.Flag.DPT = data.GetValueInt("PLU_DPT", 0).Value - 1;
            retval.Flag.UnitItem = data.GetValueInt("PLU_UNIT", 0).Value;
            retval.Flag.JoinPLU = data.GetValueInt("PLU_LINK", 0).Value;
            retval.PluNumber = recId;
            // PLU_OTHERPRICE 0 maps to SaleKind 2 and any other value to 3; LowSetPLU maps
            // SaleKind 2 back to 0 and every other nonzero kind to 1.
            retval.Flag.SaleKind = data.GetValueInt("PLU_OTHERPRICE", 0).Value == 0 ? (byte)2 : (byte)3;
            retval.Flag.DescriptivePLU = data.GetValueInt("PLU_DESCRIPTOR", 0).Value == 1;
            retval.Flag.ReturnableContainer = data.GetValueInt("PLU_CONTAINER", 0).Value == 1;
            retval.Quantity = (decimal)data.GetValue("PLU_STOCK", typeof(decimal), 0);
            retval.TotalQuantity = (decimal)data.GetValue("PLU_QUANTITY", typeof(decimal), 0);
            retval.TotalSum = (decimal)data.GetValue("PLU_AMOUNT", typeof(decimal), 0);
            return retval;
        }
        /// <summary>
        /// SaleKind 0 deletes the record with RESETREC. Otherwise name, barcode, tax group,
        /// department, unit, link, flags, price and stock are written; the quantity and amount
        /// totals are not written. Any exception, including one from a null name or barcode, is
        /// rethrown with the PLU number and name.
        /// </summary>
        private void LowSetPLU(PLU plu)
        {
            try
            {
                if (plu.Flag.SaleKind == 0)
                    this.LowResetRecord(Table.PLU, plu.PluNumber, 1);
                else
                {
                    StringParameterList data = new StringParameterList();
                    // Decimal text has its comma replaced by a dot so that a comma-decimal culture
                    // still sends "1.50".
                    data.Add("PLU_PRICE", plu.Price.ToString().Replace(',', '.'), false);
                    // Names longer than 42 characters are cut to their first 42.
                    data.Add("PLU_NAME", plu.Name.Length > 42 ? plu.Name.Substring(0, 42) : plu.Name, false);
                    string barcode = plu.BarCode.Length > 18 ? plu.BarCode.Substring(0, 18) : plu.BarCode;
                    // Barcodes are cut to 18 characters, and an empty barcode is replaced by
                    // thirteen zeros.
                    data.Add("PLU_BARCODE", string.IsNullOrEmpty(barcode) ? "0000000000000" : barcode, false);
                    // Throws through LowGetVat when no tax group matches the rate, and the catch
                    // below then rethrows it with the PLU named.
                    data.Add("PLU_TAXRATE", LowGetVat(plu.DPH).VatId.ToString(), false);
                    data.Add("PLU_DPT", plu.Flag.DPT.ToString(), false);
                    data.Add("PLU_UNIT", plu.Flag.UnitItem.ToString(), false);
                    data.Add("PLU_LINK", plu.Flag.JoinPLU.ToString(), false);
                    data.Add("PLU_OTHERPRICE", (plu.Flag.SaleKind == 2 ? 0 : 1).ToString(), false);
                    data.Add("PLU_DESCRIPTOR", (plu.Flag.DescriptivePLU ? 1 : 0).ToString(), false);
                    data.Add("PLU_CONTAINER", (plu.Flag.ReturnableContainer ? 1 : 0).ToString(), false);
                    data.Add("PLU_STOCK", plu.Quantity.ToString().Replace(',', '.'), false);
                    this.LowSetRecord(Table.PLU, plu.PluNumber, data);
                }
            }
            catch (Exception ex)
            {
                throw new MessageException(string.Format("PLU {2} '{1}': {0}", ex.Message, plu.Name, plu.PluNumber), ex);
            }
        }
        #endregion
        #region LowGetPriceConfig

        /// <summary>
        /// Reads the three rounding settings from record 1 of PRICECONFIG.
        /// </summary>
        private PriceConfig LowGetPriceConfig()
        {
            StringParameterList data = LowGetRecord(Table.PRICECONFIG, 1);
            PriceConfig retval = new PriceConfig();
            retval.RoundDecimals = data.GetValueInt("UNITPRICE_SCALE", 0).Value;
            retval.RoundType = data.GetValueInt("PRICE_ROUNDTYPE", 0).Value;
            retval.RoundPlace = data.GetValueInt("PRICE_ROUNDPLACE", 0).Value;
            return retval;
        }

        /// <summary>
        /// Writes record 1 of PRICECONFIG; only these three columns are kept in the header sent
        /// with SETHEAD.
        /// </summary>
        public void LowSetPriceConfig(int roundDecimals, int roundType, int roundPlace)
        {
            StringParameterList data = new StringParameterList();
            data.Add("UNITPRICE_SCALE", roundDecimals.ToString(), false);
            data.Add("PRICE_ROUNDTYPE", roundType.ToString(), false);
            data.Add("PRICE_ROUNDPLACE", roundPlace.ToString(), false);
            this.LowSetRecord(Table.PRICECONFIG, 1, data);
        }

        #endregion

        #endregion
        #region nízkourovňové metódy predaj a obsluha

        #region LowSaleItem

        /// <summary>
        /// The values are character codes, and the cast to char in LowSaleItem sends the letter
        /// itself, "N" or "C", rather than a number.
        /// </summary>
        [ComVisible(false)]
        private enum SaleItemType
        {

            /// <summary>
            /// Normálna položka ACSII "N"
            /// </summary>
            Normal = 78,
            /// <summary>
            /// Vratná položka ACSII "C"
            /// </summary>
            ReturnableContainer = 67
        }

        /// <summary>
        /// Below protocol 1.1 the item-type field is left out, so every later field moves one
        /// position forward. Reading DeviceInfoData here may send GETDEVINFO first when the info
        /// has not been loaded yet.
        /// </summary>
        private void LowSaleItem(string name, decimal unitPrice, int vatId, SaleItemType itemType, decimal quantity, string unitName)
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01)
                this.SendCommand("SALEITEM", name, unitPrice, vatId, quantity, "", "", unitName);
            else
                this.SendCommand("SALEITEM", name, unitPrice, vatId, (char)itemType, quantity, "", "", unitName);
            this.ReceiveBool();
        }

        #endregion
        #region LowSaleDbItem

        /// <summary>
        /// Sells stored item itemId at unitPrice and quantity; the two trailing empty strings go
        /// out as empty fields.
        /// </summary>
        private void LowSaleDbItem(int itemId, decimal unitPrice, decimal quantity)
        {
            this.SendCommand("SALEDBITEM", itemId, unitPrice, quantity, "", "");
            this.ReceiveBool();
        }

        #endregion
        #region LowReturnItem

        /// <summary>
        /// Unlike LowSaleItem, this always sends the item-type field whatever the protocol version.
        /// </summary>
        private void LowReturnItem(string name, decimal unitPrice, int vatId, SaleItemType itemType, decimal quantity, string unitName)
        {
            this.SendCommand("RETURNITEM", name, unitPrice, vatId, (char)itemType, quantity, "", "", unitName);
            this.ReceiveBool();
        }

        #endregion
        #region LowReturnDbItem

        private void LowReturnDbItem(int itemId, decimal unitPrice, decimal quantity)
        {
            this.SendCommand("RETURNDBITEM", itemId, unitPrice, quantity, "", "");
            this.ReceiveBool();
        }

        #endregion
        #region LowSendPayment

        /// <summary>
        /// The cast to char in LowSendPayment sends the letter; passing the enum unconverted would
        /// send its name, because SendCommand uses ToString.
        /// </summary>
        [ComVisible(false)]
        private enum TenderType
        {
            Cash = 'C',
            Card = 'R',
            Check = 'E'
        }

        [ComVisible(false)]
        private enum CurrencyType
        {
            National = 'N',
            Foreign = 'F'
        }

        /// <summary>
        /// A null amount is sent as an empty field, since SendCommand writes null as "". SendBill
        /// passes null when the receipt total is zero or negative.
        /// </summary>
        private void LowSendPayment(decimal? amount, TenderType tenderType, CurrencyType currType, string cardNumber)
        {
            this.SendCommand("PAYMENT", amount, (char)tenderType, (char)currType, cardNumber);
            this.ReceiveBool();

        }

        #endregion
        #region LowSendSubtotal

        private void LowSendSubtotal()
        {
            this.SendCommand("SUBTOTAL");
            this.ReceiveBool();
        }
        #endregion
        #region LowSendVoidItem

        /// <summary>
        /// Passing null alone for the params argument makes args itself null, so SendCommand
        /// replaces it with an empty array and VOIDITEM goes out with no argument field at all.
        /// </summary>
        private void LowSendVoidItem(int? positionItem)
        {
            if (positionItem == null)
                this.SendCommand("VOIDITEM", null);
            else
                this.SendCommand("VOIDITEM", positionItem.Value);
            this.ReceiveBool();
        }

        #endregion
        #region LowSendVoidReceipt

        private void LowSendVoidReceipt()
        {
            this.SendCommand("VOIDRECEIPT");
            this.ReceiveBool();
        }
        #endregion
        #region LowSendPriceAdjust

        /// <summary>
        /// As with SaleItemType, the values are character codes sent as single letters through a
        /// char cast.
        /// </summary>
        [ComVisible(false)]
        public enum AdjustType
        {
            ///<summary>
            /// Zľava ACSII "D"
            ///</summary>
            Discount = 68,

            ///<summary>
            /// Prirážka ACSII "S"
            ///</summary>
            Surcharge = 83,

        }
        [ComVisible(false)]
        public enum AdjustStyle
        {
            ///<summary>
            /// Typ percentuálny ACSII "P"
            ///</summary>
            Percent = 80,

            ///<summary>
            /// Typ hodnota ACSII "V"
            ///</summary>
            Value = 86
        }

        /// <summary>
        /// Amount is a decimal, so SendCommand writes it with a dot as the decimal separator.
        /// </summary>
        private void LowSendPriceAdjust(AdjustType type, AdjustStyle style, decimal amount)
        {
            this.SendCommand("PRICEADJUST", (char)type, (char)style, amount);
            this.ReceiveBool();
        }
        #endregion
        #region LowRegister_RETURN_Invoice

        /// <summary>
        /// Registers an invoice payment with its number and amount; SendBill uses this for
        /// paper-payment bills with positive quantity.
        /// </summary>
        private void LowRegisterInvoice(string invoiceNum, decimal invoicePrice)
        {
            this.SendCommand("REGISTERINVOICE", invoiceNum, invoicePrice);
            this.ReceiveBool();
        }

        /// <summary>
        /// SendBill passes the item price negated, so a negative price arrives here as a positive
        /// amount.
        /// </summary>
        private void LowReturnInvoice(string invoiceNum, decimal invoicePrice)
        {
            this.SendCommand("RETURNINVOICE", invoiceNum, invoicePrice);
            this.ReceiveBool();
        }
        #endregion
        #region LowSetReferenceNumber

        private void LowSetReferenceNumber(string refNumber)
        {
            this.SendCommand("SETREFNUM", refNumber);
            this.ReceiveBool();
        }
        #endregion

        #region LowOpenDrawer

        private void LowOpenDrawer()
        {
            this.SendCommand("OPENDRAWER");
            this.ReceiveBool();
        }

        #endregion

        #region LowGetLastBillNo

        /// <summary>
        /// Below protocol 1.1.1 the number is REPORT_VALUE of FINREPORT_DAY record 31. Otherwise it
        /// is the second data field of GETFISCALINFO, and any failure there is reported through
        /// HandleException and gives 0 instead of throwing.
        /// </summary>
        private int LowGetLastBillNo()
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
            {
                StringParameterList data = this.LowGetRecord(Table.FINREPORT_DAY, 31);
                return data.GetValueInt("REPORT_VALUE", 0).Value;
            }
            else
            {
                try
                {
                    this.SendCommand("GETFISCALINFO");
                    return this.ReceivePar2().ToInt(0).Value;

                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false, Resources.NewDocumentNumberUnknown);
                    return 0;
                }

            }
        }

        #endregion
        #region LowGetLastReportNo

        /// <summary>
        /// Below protocol 1.1.1 returns 0 without sending anything; otherwise returns the first
        /// data field of GETFISCALINFO, and errors propagate to the caller.
        /// </summary>
        private int LowGetLastReportNo()
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
                return 0;
            this.SendCommand("GETFISCALINFO");
            return this.ReceivePar1().ToInt(0).Value;
        }

        #endregion
        #region LowDuplicate

        /// <summary>
        /// Throws before sending on older firmware; on newer firmware the reply data is read and
        /// discarded, so only the status counts.
        /// </summary>
        private void LowDuplicate()
        {
            if (this.DeviceInfoData.ProtocolVersionObj < DeviceInfo.Version1_01_01)
                throw new MessageException(Resources.NotSupportedCommand);
            this.SendCommand("DUPLICATE");
            this.ReceiveAllPars();
        }

        #endregion
        #endregion
        #region vysokourovňove metódy prevádzkové

        #region Connect

        /// <summary>
        /// Does nothing when already connected, so nested Connect calls, as in TestPrinter calling
        /// TestDevice, send CONNECT only once.
        /// </summary>
        private void Connect()
        {
            if (this.Connected)
                return;
            this.LowConnect();
        }
        #endregion
        #region Disconnect

        /// <summary>
        /// The port is closed in finally, so it closes even when there was no connection or when
        /// the DISCONNECT reply throws.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (this.Connected == false)
                    return;
                this.LowDisconnect();
            }
            finally
            {
                this.PortOpen = false;
            }
        }
        #endregion
        #region LowGetVat

        /// <summary>
        /// An INCOICE override returns the first invoice group regardless of rate, or throws.
        /// Otherwise a zero rate returns the first TAXFREE group and a nonzero rate returns the
        /// first VAT group with an equal rate; any other override value takes this normal path. For
        /// example, 20 with groups [VAT 20 id 1, TAXFREE id 4] gives id 1, and 0 gives id 4.
        /// </summary>
        private VatEntry LowGetVat(decimal vat, VatEntryType? vatType = null)
        {
            if (vatType != null && vatType.Value == VatEntryType.INCOICE)
            {
                foreach (VatEntry item in this.LowGetVatTable(false))
                {
                    if (item != null && item.VatType == VatEntryType.INCOICE)
                        return item;
                }
                throw new MessageException(string.Format(Resources.InvoiceDPHIsMissing, vat));
            }

            foreach (VatEntry item in this.LowGetVatTable(false))
            {
                if (item != null && vat == 0 && item.VatType == VatEntryType.TAXFREE)
                    return item;
                // Because the type must be VAT, the term (vat != 0 || TAXFREE) reduces to vat !=
                // 0, so this branch matches only nonzero rates.
                if (item != null && item.VatVal != null && item.VatType != VatEntryType.INCOICE && (vat != 0 || item.VatType == VatEntryType.TAXFREE) && vat == item.VatVal && item.VatType == VatEntryType.VAT)//špecifické pre tornelio
                    return item;
            }
            // A zero rate with no TAXFREE group falls back to the first VAT group whose rate is
            // exactly 0.
            if (vat == 0)
            {
                foreach (VatEntry item in this.LowGetVatTable(false))
                {
                    if (item != null && item.VatVal != null && (item == null || item.VatType != VatEntryType.INCOICE) && item.VatVal == vat && item.VatType == VatEntryType.VAT) //špecifické pre tornelio
                        return item;
                }
            }

            // Reached when nothing matched; the message contains the requested rate.
            throw new MessageException(string.Format(Resources.DPHIsMissing, vat));
        }
        #endregion
        #region  LowMakePLUReport

        /// <summary>
        /// Sends a PLU_Z report over PLU numbers fromRecId to toRecId, with print passed as "1" or
        /// "0".
        /// </summary>
        private void LowMakePLUReport(bool print, int fromRecId, int toRecId)
        {
            this.LowMakeReport(
            ReportType.PLU_Z,
            print ? "1" : "0",
            fromRecId.ToString(),
            toRecId.ToString()
             );
        }

        #endregion
        #endregion

        #region komunikácia s pokladňou 


        /// <summary>
        /// Sends with controlConnect true, so a CONNECT is issued first whenever the instance is
        /// not connected.
        /// </summary>
        private bool SendCommand(string cmd, params object[] args)
        {
            return this.SendCommand(true, cmd, args);
        }
        /// <summary>
        /// Builds one frame: command, "REQ", then one field per argument, each joined by a tab,
        /// ending in "\n". Booleans become "1"/"0", null becomes an empty field, and decimals use a
        /// dot. For example, LowGetRecord(Table.PLU, 5) sends "GETREC\tREQ\tPLU\t5\n".
        /// </summary>
        private bool SendCommand(bool controlConnect, string cmd, params object[] args)
        {
            if (args == null)
                args = new object[0];

            // "REQ" always fills the second field, so the first argument is the third field,
            // matching replies where data starts at index 3.
            cmd = string.Format("{0}{1}{2}", cmd, '\t', "REQ");

            foreach (object item in args)
            {
                string val = item == null ? "" : item.ToString();
                // A boxed decimal? arrives as a plain decimal or as null, so the decimal branch
                // handles both kinds of decimal arguments.
                if (item != null && item.GetType() == typeof(bool))
                    val = ((bool)item) ? "1" : "0";
                else if (item != null && item.GetType() == typeof(decimal))
                    val = val.Replace(",", ".");
                else if (item != null && item.GetType() == typeof(decimal?))
                    val = val.Replace(",", ".");
                cmd = string.Format("{0}{1}{2}", cmd, '\t', val);

            }
            //odstránim \n ktoré môže znehodnotiť vetu
            cmd = cmd.Replace("\n", " ");
            //a nakoniec to ukončím enterom
            cmd = string.Format("{0}{1}", cmd, '\n');

            // Newlines inside values were replaced by spaces above, so the only "\n" in the frame
            // is the terminator that the device reads up to.
            return this.ComSendSequence(this.ConvertToInt(cmd), controlConnect);
        }

        private bool ComSendSequence(byte[] send)
        {
            return this.ComSendSequence(send, true);
        }
        /// <summary>
        /// Connects first when required, then opens the port if it is closed. It returns false only
        /// when the port still reports closed after the open attempt, and otherwise writes the
        /// whole frame.
        /// </summary>
        private bool ComSendSequence(byte[] send, bool controlConnect)
        {
            if (controlConnect == true && !this.Connected)
                this.Connect();

            if (this.PortOpen == false)
            {
                this.PortOpen = true;
                if (this.PortOpen == false)
                    return false;
            }
            this.SerialPort.Write(send, 0, send.Length);


            return true;
        }

        /// <summary>
        /// Splits text on "\n", dropping empty rows, and writes each row in pieces of charsInLine
        /// characters with trailing spaces trimmed, each piece followed by CR LF. For example,
        /// width 10 turns a 15-character row into a 10-character piece and a 5-character piece.
        /// </summary>
        private void ComSendText(string text, int charsInLine)
        {
            if (string.IsNullOrEmpty(text))
                return;
            string[] rows = text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in rows)
            {
                for (int i = 0; i < item.Length; i += charsInLine)
                {
                    string val = item.PadRight(i * charsInLine + charsInLine, ' ').Substring(i, charsInLine).TrimEnd(' ');

                    this.ComSendString(val);
                    this.ComSendNewLine();
                }
            }
        }
        private void ComSendLine(string line)
        {
            this.ComSendString(line);
            this.ComSendNewLine();
        }

        /// <summary>
        /// Writes straight to the port with no Connect check and no port opening, so the port must
        /// already be open.
        /// </summary>
        private void ComSendString(string val)
        {
            byte[] buffer = this.ConvertToInt(val);
            this.serialPort.Write(buffer, 0, buffer.Length);

        }
        private void ComSendNewLine()
        {
            // Ends the line with CR LF, whereas command frames end with the single "\n".
            this.serialPort.Write(new byte[] { 0xd, 0xa }, 0, 2);
        }
        /// <summary>
        /// Encodes with code page 1250, the same encoding the port uses for incoming text.
        /// </summary>
        private byte[] ConvertToInt(string val)
        {
            return Encoding.GetEncoding(1250).GetBytes(val);
        }

        #region príjem

        /// <summary>
        /// Returns true or throws, because ReceiveParams throws on every non-zero status.
        /// </summary>
        private bool ReceiveBool()
        {
            this.ReceiveParams();
            return true;
        }
        private string ReceivePar2()
        {
            return this.ReceivePar(2);
        }
        private string ReceivePar1()
        {
            return this.ReceivePar(1);
        }
        /// <summary>
        /// parNo is 1-based among the data fields. For example, ReceivePar2 asks ReceivePars for
        /// two fields, which requires at least five fields in total, and returns the second data
        /// field, raw index 4.
        /// </summary>
        private string ReceivePar(int parNo)
        {

            string[] vals = this.ReceivePars(parNo);
            return vals[parNo - 1];
        }
        /// <summary>
        /// Returns every field after the first three, and an empty list when the reply has exactly
        /// three fields.
        /// </summary>
        private List<string> ReceiveAllPars()
        {
            bool isException = false;
            string[] vals = this.ReceiveParams(true, out isException);
            int length = vals.Count();
            List<string> pars = new List<string>();
            for (int i = 3; i < length; i++)
            {
                pars.Add(vals[i]);
            }
            return pars;
        }

        /// <summary>
        /// Requires at least count+3 fields, for example nine for count 6, and copies the data
        /// fields at indexes 3 up to count+2; extra fields are ignored.
        /// </summary>
        private string[] ReceivePars(int count)
        {
            bool isException = false;
            string[] retvals = this.ReceiveParams(true, out isException);
            if (retvals.Length < count + 3)
                throw new MessageException(String.Format(Resources.TorneLioError02, count + 3, string.Join(",", retvals)));

            string[] vals = new string[count];
            for (int i = 3; i < count + 3; i++)
            {
                vals[i - 3] = retvals[i];
            }
            return vals;
        }
        private string[] ReceiveParams()
        {
            bool isException = false;
            return this.ReceiveParams(true, out isException);
        }
        /// <summary>
        /// Fails when no line arrives as a parsed array or the line has fewer than three fields.
        /// Field 2 equal to "0" is success; any other status either returns with isException set
        /// or, when throwEx is true as in every caller here, throws an FPException through ThrowEx
        /// with field 0 as the command.
        /// </summary>
        private string[] ReceiveParams(bool throwEx, out bool isException)
        {
            isException = false;
            string[] retval = ComReceiveParams();
            if (retval == null)
                throw new MessageException(Resources.TorneLioError03);
            if (retval.Length < 3)
                throw new MessageException(String.Format(Resources.TorneLioError04, string.Join(",", retval)));
            if (retval[2] == "0")
                return retval;

            if (throwEx == false)
            {
                isException = true;
                return retval;
            }

            isException = true;
            string command = retval[0];
            string code = retval[2];
            this.ThrowEx(code, retval, command);
            return null;
        }

        /// <summary>
        /// Carries the raw status text in FPErrorCode so callers can react to a particular code, as
        /// LowConnect does for its retry.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        [System.Serializable()]
        public class FPException : Exception
        {
            private string fpErrorCode = null;
            private string fpErrorIdent = null;

            public FPException() { }
            public FPException(string message) : base(message) { }
            public FPException(string message, Exception inner) : base(message, inner) { }
            protected FPException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }


            public string FPErrorCode
            {
                get { return fpErrorCode; }
                set { fpErrorCode = value; }
            }

            public string FPErrorIdent
            {
                get { return fpErrorIdent; }
                set { fpErrorIdent = value; }
            }
        }




        /// <summary>
        /// An empty code becomes "-1", which no case matches, so the default message is used. The
        /// final message appends the code and all reply fields joined by commas, and the code is
        /// also stored on the exception.
        /// </summary>
        private void ThrowEx(string code, string[] items, string command)
        {

            if (string.IsNullOrEmpty(code))
                code = "-1";
            code = code.Trim();
            string msg = "";


            // Codes are compared as exact trimmed text, so nothing is parsed as a number and any
            // unlisted text gets TorneLioError300.
            switch (code)
            {
                case "327682":
                    msg = Resources.TorneLioError101;
                    break;
                case "393227":
                    msg = Resources.TorneLioError102;
                    break;
                case "-2147352571":
                    msg = Resources.TorneLioError103;
                    break;
                case "-2147221498":
                    msg = Resources.TorneLioError104;
                    break;
                case "-2147221495":
                    msg = Resources.TorneLioError105;
                    break;
                case "-2147221493":
                    msg = Resources.TorneLioError106;
                    break;
                case "-2147221490":
                    msg = Resources.TorneLioError107;
                    break;
                case "-2147221489":
                    msg = Resources.TorneLioError108;
                    break;
                case "-2147221488":
                    msg = Resources.TorneLioError109;
                    break;
                case "-2147221487":
                    msg = Resources.TorneLioError110;
                    break;
                case "-2147221486":
                    msg = Resources.TorneLioError111;
                    break;
                case "-2147221485":
                    msg = Resources.TorneLioError112;
                    break;
                case "-2147221484":
                    msg = Resources.TorneLioError113;
                    break;
                case "-2147221483":
                    msg = Resources.TorneLioError114;
                    break;
                case "-2147221482":
                    msg = Resources.TorneLioError115;
                    break;
                case "-2147221481":
                    msg = Resources.TorneLioError116;
                    break;
                case "-2147221480":
                    msg = Resources.TorneLioError117;
                    break;
                case "-2147221479":
                    msg = Resources.TorneLioError118;
                    break;
                case "-2147221476":
                    msg = Resources.TorneLioError119;
                    break;
                case "-2147221474":
                    msg = Resources.TorneLioError120;
                    break;
                case "-2147221473":
                    msg = Resources.TorneLioError121;
                    break;
                case "-2147221472":
                    msg = Resources.TorneLioError122;
                    break;
                case "-2147221471":
                    msg = Resources.TorneLioError123;
                    break;
                case "-2147221470":
                    msg = Resources.TorneLioError124;
                    break;
                case "-2147221469":
                    msg = Resources.TorneLioError125;
                    break;
                case "-2147221467":
                    msg = Resources.TorneLioError126;
                    break;
                case "-2147221466":
                    msg = Resources.TorneLioError127;
                    break;
                case "-2147221465":
                    msg = Resources.TorneLioError128;
                    break;
                case "-2147221464":
                    msg = Resources.TorneLioError129;
                    break;
                case "-2147221463":
                    msg = Resources.TorneLioError130;
                    break;
                case "-2147221456":
                    msg = Resources.TorneLioError131;
                    break;
                case "-2147221446":
                    msg = Resources.TorneLioError132;
                    break;
                case "-2147221445":
                    msg = Resources.TorneLioError133;
                    break;
                case "-2147221444":
                    msg = Resources.TorneLioError134;
                    break;
                case "-2147221441":
                    msg = Resources.TorneLioError135;
                    break;
                case "-2147221440":
                    msg = Resources.TorneLioError136;
                    break;
                case "-2147221439":
                    msg = Resources.TorneLioError137;
                    break;
                case "-2147221438":
                    msg = Resources.TorneLioError138;
                    break;
                case "-2147221437":
                    msg = Resources.TorneLioError139;
                    break;
                case "-2147221436":
                    msg = Resources.TorneLioError140;
                    break;
                case "-2147221434":
                    msg = Resources.TorneLioError141;
                    break;
                case "-2147221423":
                    msg = Resources.TorneLioError142;
                    break;
                case "-2147221422":
                    msg = Resources.TorneLioError143;
                    break;
                case "-2147221421":
                    msg = Resources.TorneLioError144;
                    break;
                case "-2147155958":
                    msg = Resources.TorneLioError145;
                    break;
                case "-2147155957":
                    msg = Resources.TorneLioError146;
                    break;
                case "-2147155956":
                    msg = Resources.TorneLioError147;
                    break;
                case "-2147155954":
                    msg = Resources.TorneLioError148;
                    break;
                case "-2147155953":
                    msg = Resources.TorneLioError149;
                    break;
                case "-2147155952":
                    msg = Resources.TorneLioError150;
                    break;
                case "-2147155951":
                    msg = Resources.TorneLioError151;
                    break;
                case "-2147155946":
                    msg = Resources.TorneLioError152;
                    break;
                case "-2147090425":
                    msg = Resources.TorneLioError153;
                    break;
                case "-2147090423":
                    msg = Resources.TorneLioError154;
                    break;
                case "-2147090422":
                    msg = Resources.TorneLioError155;
                    break;
                case "-2147090420":
                    msg = Resources.TorneLioError156;
                    break;
                case "-2147090416":
                    msg = Resources.TorneLioError157;
                    break;
                case "-2147090415":
                    msg = Resources.TorneLioError158;
                    break;
                case "-2147090414":
                    msg = Resources.TorneLioError159;
                    break;
                case "-2147090413":
                    msg = Resources.TorneLioError160;
                    break;
                case "-2147090412":
                    msg = Resources.TorneLioError161;
                    break;
                case "-2147090408":
                    msg = Resources.TorneLioError162;
                    break;
                case "-2147090407":
                    msg = Resources.TorneLioError163;
                    break;
                case "-2147090406":
                    msg = Resources.TorneLioError164;
                    break;
                case "-2147090405":
                    msg = Resources.TorneLioError165;
                    break;
                case "-2147024889":
                    msg = Resources.TorneLioError166;
                    break;
                case "-2147024887":
                    msg = Resources.TorneLioError167;
                    break;
                // This is the status for which LowConnect sends CONNECT a second time instead of
                // failing.
                case "-2147024886":
                    msg = Resources.TorneLioError168;
                    break;
                case "-2130640695":
                    msg = Resources.TorneLioError169;
                    break;
                case "-2130640694":
                    msg = Resources.TorneLioError170;
                    break;
                case "-2130640693":
                    msg = Resources.TorneLioError171;
                    break;
                case "-2130640679":
                    msg = Resources.TorneLioError172;
                    break;
                case "-2130640677":
                    msg = Resources.TorneLioError173;
                    break;
                case "-2130640670":
                    msg = Resources.TorneLioError174;
                    break;
                case "-2130640669":
                    msg = Resources.TorneLioError175;
                    break;
                case "-2130640668":
                    msg = Resources.TorneLioError176;
                    break;
                case "-2130640667":
                    msg = Resources.TorneLioError177;
                    break;
                case "-2130640660":
                    msg = Resources.TorneLioError178;
                    break;
                case "-2130640659":
                    msg = Resources.TorneLioError179;
                    break;
                case "-2130640656":
                    msg = Resources.TorneLioError180;
                    break;
                case "-2130640654":
                    msg = Resources.TorneLioError181;
                    break;
                // Because the comparison is on text, a code outside the 32-bit integer range such
                // as this one still matches.
                case "-4277534709":
                    msg = Resources.TorneLioError182;
                    break;
                case "-4277534708":
                    msg = Resources.TorneLioError183;
                    break;
                case "393492":
                    msg = Resources.TorneLioError184;
                    break;
                case "17432602":
                    msg = Resources.TorneLioError185;
                    break;
                case "17432603":
                    msg = Resources.TorneLioError186;
                    break;
                case "18022421":
                    msg = Resources.TorneLioError187;
                    break;
                case "18022422":
                    msg = Resources.TorneLioError188;
                    break;
                case "-2147155950":
                    msg = Resources.TorneLioError189;
                    break;
                case "-2147090394":
                    msg = Resources.TorneLioError190;
                    break;
                case "-2147090388":
                    msg = Resources.TorneLioError191;
                    break;
                case "-2129526759":
                    msg = Resources.TorneLioError192;
                    break;
                case "-2129461235":
                    msg = Resources.TorneLioError193;
                    break;
                case "-2129461234":
                    msg = Resources.TorneLioError194;
                    break;
                case "-2129461226":
                    msg = Resources.TorneLioError195;
                    break;
                default:
                    msg = Resources.TorneLioError300;
                    break;
            }
            msg = msg.Trim();

            msg = msg.Trim();
            // Gives the form "<message> (No: <code>, params: <field,field,...>)", keeping the raw
            // reply for diagnosis.
            msg = string.Format("{0} (No: {1}, params: {2})", msg, code, string.Join(",", items));

            throw new FPException(msg) { FPErrorCode = code };
        }


        /// <summary>
        /// ReadLine blocks until "\n" or until ReadTimeout expires, and the line is split on every
        /// tab with empty fields kept, so field positions stay fixed.
        /// </summary>
        private string[] ComReceiveParams()
        {
            return this.serialPort.ReadLine().Split(new char[] { '\t' });
        }

        /// <summary>
        /// Opens the port, drops whatever is waiting in the input buffer, and closes it again; the
        /// constructor calls this once.
        /// </summary>
        private void ComClearButffer()
        {
            this.serialPort.OpenPort();
            this.serialPort.DiscardInBuffer();
            this.serialPort.ClosePort();
        }
        #endregion

        #region UTF8
        /// <summary>
        /// Returns the text unchanged.
        /// </summary>
        private string ConvertToFMChar(string text)
        {
            return text;
        }
        #endregion

        #endregion

        #region číselné funkcie

        public decimal Round(decimal number, int decimals)
        {
            return Euro150Flexy.RoundNumber(number, decimals);
        }

        /// <summary>
        /// Midpoints round away from zero: 2.345 becomes 2.35 and -2.345 becomes -2.35, where the
        /// default banker's rounding would give 2.34.
        /// </summary>
        public static decimal RoundNumber(decimal number, int decimals)
        {
            return Math.Round(number, decimals, MidpointRounding.AwayFromZero);
        }

        #endregion


        #region ICash Members

        #region vysokourovňové metódy prevádzkové


        /// <summary>
        /// Reports the port's IsOpen state; setting true opens and false closes, and both
        /// directions throw when no port object exists. ComSendSequence sets it and reads it back
        /// to see whether opening worked.
        /// </summary>
        public bool PortOpen
        {
            get
            {
                if (this.serialPort == null)
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                return this.serialPort.IsOpen;
            }
            set
            {
                if (this.serialPort == null)
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                if (value == true)
                    this.serialPort.OpenPort();
                else
                    this.serialPort.ClosePort();
            }
        }

        /// <summary>
        /// Closes the port without sending DISCONNECT.
        /// </summary>
        public void Dispose()
        {
            if (this.SerialPort != null)
                this.SerialPort.ClosePort(false);
        }

        private int testDeviceMethodCounter = 0;
        /// <summary>
        /// Connects, checks device state, checks the clock once per instance when enabled,
        /// refreshes device info and always disconnects. For example, a device 7 minutes slow with
        /// auto-correction limits 2 and 60 is set to local time and checked again; without
        /// auto-correction, a tolerance of 5 makes it throw.
        /// </summary>
        public bool TestDevice()
        {
            this.testDeviceMethodCounter++;
            this.Connect();
            try
            {
                this.LowGetDeviceState();

                // The check runs only while no earlier call completed it and Config.CheckDateTime
                // is on.
                if (!this.datetimeControledOnce && Config.CheckDateTime)
                {
                    DateTime dt = this.LowGetDateTime().Value;
                    // A positive difference means the device clock is behind the local clock.
                    TimeSpan diff = DateTime.Now - dt; // diff je LocalNowDate - FmDeviceDate
                    // Correction happens only when the absolute difference is strictly between
                    // TimeAutoCorrectionMin and TimeAutoCorrectionMax minutes; larger gaps are
                    // left for the tolerance check below.
                    if (Config.TimeAutoCorrection && Math.Abs(diff.TotalMinutes) > Config.TimeAutoCorrectionMin && Math.Abs(diff.TotalMinutes) < Config.TimeAutoCorrectionMax)
                    {
                        try
                        {
                            this.LowSetDateTime(DateTime.Now);
                            string msg = string.Format(Resources.TorneLioError05, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), dt.ToString("dd.MM.yyyy HH:mm:ss"));
                            GlobalGalviren.HandleMessage(TraceEventType.Warning, msg, false);
                            GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(msg, ToolTipIcon.Info);
                            // The clock is read again so the tolerance check measures the
                            // remaining difference rather than the difference before the
                            // correction.
                            dt = this.LowGetDateTime().Value;
                            diff = DateTime.Now - dt; // diff je LocalNowDate - FmDeviceDate
                        }
                        catch (Exception ex)
                        {
                            // A failed correction is only logged as a warning with a balloon tip;
                            // the tolerance check below still runs with the uncorrected
                            // difference.
                            string msg = string.Format(Resources.TorneLioError06, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"), dt.ToString("dd.MM.yyyy HH:mm:ss"));
                            GlobalGalviren.HandleException(new MessageException(ex.Message, TraceEventType.Warning, ex) { LogEvent = true }, false, msg, TraceEventType.Warning);
                            GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(msg, ToolTipIcon.Warning);
                        }
                    }
                    // A difference above CheckDateTimeTolerance throws, so datetimeControledOnce
                    // stays false and the check repeats next time.
                    if (Math.Abs(diff.TotalMinutes) > Config.CheckDateTimeTolerance)
                        throw new MessageException(string.Format(Resources.TorneLioError07, DateTime.Now.ToString("dd.MM.yyy HH:mm:ss"), dt.ToString("dd.MM.yyy HH:mm:ss")));

                    this.datetimeControledOnce = true;
                }

                // Refreshes the cached DeviceInfoData, since LowGetDeviceInfo assigns the
                // property.
                this.LowGetDeviceInfo();
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }




        /// <summary>
        /// Pošle PLU do registračky. PLU nad kapacitu registračky sa neodošlú a ohlási sa chyba.
        /// </summary>
        /// <param name="pluCollection">kompletný zoznam PLU určených na odoslanie</param>
        internal void SendPLUWithQuantity(PLUCollection pluCollection)
        {
            // Sends PLUs numbered up to the device count and, after sending them, throws if any
            // were over it. For example, a count of 1000 with PLUs 1 to 1005 sends 1000 and then
            // reports 1000, 5 and 1005.
            this.Connect();
            try
            {
                Progress.ProgressForm.ProgressSet(pluCollection.Count, Resources.PLUSendingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;
                int count = 0;
                // The first read of LowCountPLU sends GETCOUNT inside this connected session;
                // later reads use the stored value.
                foreach (PLU item in pluCollection.Where(x => x.PluNumber <= this.LowCountPLU))
                {
                    Progress.ProgressForm.ProgressText = Resources.PLUSendingInProgress + " " + item.Name + "...";
                    // The maximum is the whole collection while only in-range PLUs advance the
                    // value, so when some are skipped the bar stops short of full.
                    Progress.ProgressForm.ProgressMaximum = pluCollection.Count;
                    count++;
                    Progress.CheckReguestToCloseAndThrowException();
                    Progress.ProgressForm.ProgressValue = count;
                    this.LowSetPLU(item);
                }
                if (pluCollection.Any(x => x.PluNumber > this.LowCountPLU))
                    throw new MessageException(string.Format(Resources.TorneLioError08, this.LowCountPLU, pluCollection.Where(x => x.PluNumber > this.LowCountPLU).Count(), pluCollection.Count));
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Each PLU is cleared by its own RESETREC of one record; no other field of the PLU is
        /// used.
        /// </summary>
        internal void DeletePLU(PLUCollection pluCollection)
        {
            this.Connect();
            try
            {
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
        /// Reads PLU records min to min+count-1 into a new collection inside one connection.
        /// </summary>
        internal PLUCollection ReadPLU(int min, int count)
        {
            this.Connect();
            try
            {
                // Loading the VAT table before any PLU record keeps the TAXGROUP header exchange
                // out of the loop, so the cached PLU header stays valid from one record to the
                // next.
                this.LowGetVatTable(false);
                PLUCollection retval = new PLUCollection();

                Progress.ProgressForm.ProgressSet(count, Resources.PLUReadingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;
                for (int i = 0; i < count; i++)
                {
                    if (i < 3)
                        Progress.ProgressForm.ProgressMaximum = count;
                    Progress.CheckReguestToCloseAndThrowException();
                    Progress.ProgressForm.ProgressValue = i;
                    retval.Add(this.LowGetPLU(i + min));

                }
                return retval;
            }
            finally
            {
                this.Disconnect();
            }
        }
        /// <summary>
        /// Načíta PLU aj s predanými množstvami a tržbami
        /// </summary>
        internal SaledPLUCollection ReadReportPLU(int min, int count)
        {
            // ReadPLU connects and disconnects by itself; this method adds no session of its own.
            PLUCollection plus = this.ReadPLU(min, count);
            SaledPLUCollection retval = new SaledPLUCollection();
            foreach (PLU item in plus)
            {
                retval.Add(new SaledPLU() { PLU = item, TotalQuantity = item.TotalQuantity, TotalSum = item.TotalSum });
            }
            return retval;
        }
        /// <summary>
        /// Reads every PLU from 1 to the device count and keeps those with a nonzero sold quantity.
        /// When the count is not yet cached, its GETCOUNT connects on demand, and ReadPLU's Connect
        /// then finds the connection open.
        /// </summary>
        internal SaledPLUCollection ReadSaledPLUCollection()
        {
            SaledPLUCollection tmp = this.ReadReportPLU(1, this.LowCountPLU);
            SaledPLUCollection retval = new SaledPLUCollection();
            foreach (SaledPLU item in tmp.Where(x => x.TotalQuantity != 0))
            {
                retval.Add(item);
            }
            return retval;
        }
        /// <summary>
        /// Runs a PLU_Z report over all PLU numbers, printing it only when printReport is true.
        /// </summary>
        internal void DeleteSaledPLU(bool printReport)
        {
            this.Connect();
            try
            {
                this.LowMakePLUReport(printReport, 1, this.LowCountPLU);
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Departments numbered above 20 are skipped while the others are written with names cut to
        /// 18 characters. One exception is thrown after the loop if any were skipped, so the valid
        /// ones are still sent.
        /// </summary>
        public void SendDPTCollection(DPTCollection dptCollection, int DecimalsPrice)
        {
            this.Connect();
            bool isException = false;
            try
            {

                Progress.ProgressForm.ProgressSet(dptCollection.Count, Resources.DPTSendingInProgress + "...");
                Progress.ProgressForm.ProgressValue = 0;
                int progresValue = 1;
                foreach (DPT item in dptCollection)
                {
                    Progress.ProgressForm.ProgressMaximum = dptCollection.Count;
                    Progress.CheckReguestToCloseAndThrowException();
                    Progress.ProgressForm.ProgressValue = progresValue;
                    if (item.DPTNumber > 20)
                    {
                        isException = true;
                        continue;
                    }
                    StringParameterList data = new StringParameterList();
                    data.Add("DPT_NAME", item.Name.Length > 18 ? item.Name.Substring(0, 18) : item.Name, false);
                    this.LowSetRecord(Table.DPT, item.DPTNumber, data);
                    // Counts only written departments, so skipped ones do not advance the progress
                    // bar.
                    progresValue++;
                }
                if (isException == true)
                    throw new MessageException(Resources.TorneLioError09);
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Sends nothing to the device; the tax groups are only read, by ReadDPH and the VAT
        /// lookups.
        /// </summary>
        public void SendDPH(DPHCollection dphCollection)
        {

        }

        /// <summary>
        /// A tax group whose rate is null is reported with rate 100, and the name is the text of
        /// its VatEntryType.
        /// </summary>
        public DPHCollection ReadDPH()
        {
            this.Connect();
            try
            {
                DPHCollection retval = new DPHCollection();
                foreach (VatEntry item in this.LowGetVatTable(false))
                {
                    retval.Add(new DPH() { DphIndex = item.VatId, DphVal = item.VatVal ?? 100, Name = item.VatType.ToString() });
                }
                return retval;
            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Writes the units in list order to records 1, 2, 3 and so on, with each name cut to three
        /// characters.
        /// </summary>
        public void SendUnitItems(List<string> units)
        {
            this.Connect();
            try
            {
                int recordNo = 1;
                foreach (string item in units)
                {
                    StringParameterList data = new StringParameterList();
                    data.Add("MEASUREUNIT_NAME", item.Length > 3 ? item.Substring(0, 3) : item, false);
                    this.LowSetRecord(Table.MEASUREUNIT, recordNo, data);
                    recordNo++;
                }

            }
            finally
            {
                this.Disconnect();
            }
        }

        /// <summary>
        /// Runs the device test, a bare connect and disconnect, then reads PLUs 1 to 30 as a read
        /// check.
        /// </summary>
        public void Test()
        {
            this.TestDevice();
            this.Connect();
            this.Disconnect();


            this.ReadPLU(1, 30);

        }

        #endregion




        public DeviceType DeviceType
        {
            get { return DeviceType.TelbetecReg; }
        }

        public string MyDeviceName
        {
            get
            {
                return CashType.EuroF150Flexy.GetDescription();
            }
        }


        /// <summary>
        /// Always 1, and the setter ignores any assigned value.
        /// </summary>
        public int CashNo
        {
            get
            {
                return 1;
            }
            set
            {

            }
        }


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
        /// Rejects non-fiscal bills and bills that mix normal and storno items, then sends items
        /// until a TotalSumar item, then the payments, and finally stores the new bill number.
        /// Progress is reported from 5 to 99 through ShowProgress.
        /// </summary>
        public bool SendBill(Bill bill)
        {
            if (bill.NonFiscal == true)
                throw new MessageException(Resources.NonFiscalNotSupported, TraceEventType.Error);
            this.Connect();
            try
            {
                this.ShowProgressMethod(5);
                bool isStorno = false;
                bool isNormal = false;
                foreach (BillItem item in bill.BillItems)
                {
                    if (item != null && item.ItemType == ItemType.Normal)
                    {
                        if (item.SpecificationSale == SaleItemTask.Normal)
                            isNormal = true;
                        if (item.SpecificationSale == SaleItemTask.Storno)
                            isStorno = true;
                    }
                }
                if (isNormal && isStorno)
                    throw new MessageException(Resources.TorneLioError11, TraceEventType.Error);

                this.ShowProgressMethod(10);

                decimal totalReceiptSum = 0;
                int itemCount = 0;
                foreach (BillItem item in bill.BillItems)
                {
                    itemCount++;

                    // Integer division spreads items over 75 points; for four items the steps are
                    // 28, 47, 66 and 85.
                    this.ShowProgressMethod(10 + itemCount * 75 / bill.BillItems.Count);
                    if (item.ItemType == ItemType.TotalSumar)
                        break;
                    if (item.ItemType == ItemType.Normal)
                    {
                        // item.Price feeds the receipt total and the invoice amount, while
                        // item.UnitPrice, rounded to three decimals below, is the per-unit price
                        // sent with SALEITEM and RETURNITEM.
                        decimal unitPrice = item.Price ?? 0;
                        decimal totalPrice = item.UnitPrice ?? 0;
                        decimal discountValue = 0;

                        totalPrice = Round(totalPrice, 3);
                        unitPrice = Round(unitPrice, 2);
                        VatEntryType? vatTypeOverride2 = null;
                        if (item.ReturnableContainer)
                            vatTypeOverride2 = VatEntryType.VAT;
                        else if (bill.BillType == BillType.PaperPayment)
                            vatTypeOverride2 = VatEntryType.INCOICE;
                        // A returnable container asks for the VAT type, which LowGetVat handles
                        // like no override; paper-payment bills use the invoice tax group whatever
                        // the rate.
                        VatEntry vat = this.LowGetVat(item.Dph.Value ?? 0, vatTypeOverride2);
                        string itemName = item.Name;
                        if (bill.BillType == BillType.PaperPayment)
                        {
                            // In paper-payment bills a positive quantity registers an invoice;
                            // zero or negative returns it with the price negated.
                            if  ((item.Quantity ?? 0) > 0)
                                this.LowRegisterInvoice(itemName, unitPrice);
                            else
                                this.LowReturnInvoice(itemName, unitPrice* -1);
                        }
                        else if  ((item.Quantity ?? 0) > 0)
                        {
                            this.LowSaleItem(itemName, totalPrice, vat.VatId, item.ReturnableContainer ? SaleItemType.ReturnableContainer : SaleItemType.Normal, item.Quantity ?? 0, item.UnitText);
                        }
                        else if ((item.Quantity ?? 0) < 0) //storno
                        {
                            // Storno items go out as RETURNITEM with the quantity made positive,
                            // and an item with zero quantity sends nothing.
                            this.LowReturnItem(itemName, totalPrice, vat.VatId, item.ReturnableContainer ? SaleItemType.ReturnableContainer : SaleItemType.Normal, (item.Quantity ?? 0) * -1, item.UnitText);
                        }
                        if (discountValue > 0)
                        {
                            decimal itemPrice = discountValue;
                            decimal? sum = item.Quantity == null ? (decimal?)null : itemPrice * (item.Quantity ?? 0);
                            decimal val = sum ?? 0;

                            val = Round(val, 2);
                            totalReceiptSum -= val;
                            this.LowSendPriceAdjust(Euro150Flexy.AdjustType.Discount, Euro150Flexy.AdjustStyle.Value, val);
                        }
                        // The rounded Price is added whatever the sign of the quantity, so storno
                        // items with negative prices lower the total.
                        totalReceiptSum += unitPrice;
                    }
                }
                this.ShowProgressMethod(80);
                decimal actualPaymentsValue = 0;
                foreach (Bill.Payment item in bill.Payments)
                {
                    // The check comes before each payment, so the payment that first exceeds the
                    // total is still sent and only the ones after it are dropped.
                    if (actualPaymentsValue > totalReceiptSum)
                        break;
                    // Skips payments with no medium, non-positive amounts and cash-back entries.
                    if (item.MediumOfPayment != MediumOfPayment.None && item.PaymentValue > 0 && item.MediumOfPayment != MediumOfPayment.CashBack)
                    {
                        this.LowSendPayment(item.PaymentValue, GetModeOfPaymentText(item.MediumOfPayment), CurrencyType.National, "");
                        actualPaymentsValue += item.PaymentValue;
                    }
                }
                this.ShowProgressMethod(90);
                // Any remainder is paid in cash: a total of 12.50 with a 10.00 card payment adds
                // 2.50 cash. A total of zero or less sends one PAYMENT with an empty amount field.
                if (totalReceiptSum > 0)
                {
                    if (actualPaymentsValue < totalReceiptSum)
                        this.LowSendPayment(totalReceiptSum - actualPaymentsValue, TenderType.Cash, CurrencyType.National, "");
                }
                else
                    this.LowSendPayment(null, TenderType.Cash, CurrencyType.National, "");
                this.ShowProgressMethod(99);

                // The number is read while still connected; on newer firmware a failed read gives
                // 0.
                bill.NewBillNo = LowGetLastBillNo();
                return true;
            }
            finally
            {
                this.Disconnect();
            }
        }



        #region prevod metód na text


        /// <summary>
        /// Meal tickets are sent as checks, partial payments as cards, and every other medium,
        /// including unknown ones, as cash.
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
        #endregion

        public bool XReport()
        {
            throw new MessageException(Resources.TorneLioError12);
        }

        /// <summary>
        /// Prints the daily fiscal Z report; if reading the report number fails afterwards, the
        /// error is reported and ReportNo is 0 while ReportPrinted stays true.
        /// </summary>
        public DayReportInfo DayReport()
        {
            this.Connect();
            try
            {
                this.LowMakeReport(ReportType.FISCAL_Z, "DAILY");
                int recNo = 0;
                try
                {
                    recNo = this.LowGetLastReportNo();
                }
                catch (Exception ex)
                {
                    recNo = 0;
                    GlobalGalviren.HandleException(ex, false, Resources.TorneLioError13);
                }
                return new DayReportInfo() { ReportPrinted = true, ReportNo = recNo };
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
            throw new MessageException(Resources.NotSupportedCommand);
        }

        /// <summary>
        /// TestDevice connects, finding the connection already open, and disconnects in its own
        /// finally, so the finally here only closes the port again.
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
        /// Always 0; the number of a sent bill is available through Bill.NewBillNo, which SendBill
        /// sets.
        /// </summary>
        public int GetLastBillNo()
        {
            return 0;
        }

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
        /// Seconds of dateTime are dropped because the device clock is written as hours and
        /// minutes.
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

        internal DateTime GetDateTime()
        {
            this.Connect();
            try
            {
                return this.LowGetDateTime().Value;
            }
            finally
            {
                this.Disconnect();
            }

        }

        public bool CopyLastDayReport()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public bool PrintFreeText(string text)
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        // Tlač informačného textu na zákaznícke zobrazovacie zariadenie



        public void DisplayRunDemo()
        {
            // Forwards to each output device having a code, compared in lower case, that appears
            // in Config.ExternDisplayCodes split on "," and ";". Each device has its own try
            // block, so one failing display does not stop the rest.
            foreach (ProcessingData.OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (item.OutputDriver != null)
                        item.OutputDriver.DisplayRunDemo();
                }
                catch (Exception ex)
                {
                    item.HandleException(ex, false);
                }
            }//odošlem výstupy na každé zobrazovacie zariadnie
        }

        public void DisplayText(int position, string text)
        {
            // Uses the same device selection as DisplayRunDemo and passes position and text
            // through unchanged.
            foreach (ProcessingData.OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (item.OutputDriver != null)
                        item.OutputDriver.DisplayText(position, text);
                }
                catch (Exception ex)
                {
                    item.HandleException(ex, false);
                }
            }//odošlem výstupy na každé zobrazovacie zariadnie

        }

        public void DisplayClear()
        {
            foreach (ProcessingData.OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (item.OutputDriver != null)
                        item.OutputDriver.DisplayClear();
                }
                catch (Exception ex)
                {
                    item.HandleException(ex, false);
                }
            }//odošlem výstupy na každé zobrazovacie zariadnie
        }

        public void DisplayData(DisplayData data)
        {
            // A null payload is ignored before any device is selected.
            if (data == null)
                return;
            foreach (ProcessingData.OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => c.ToLowerOrDefault()).Contains(y.ToLowerOrDefault()))))
            {
                try
                {
                    if (item.OutputDriver != null)
                        item.OutputDriver.DisplayData(data);
                }
                catch (Exception ex)
                {
                    item.HandleException(ex, false);
                }
            }//odošlem výstupy na každé zobrazovacie zariadnie
        }


        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
        {

            throw new MessageException(Resources.TorneLioError14);
        }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
        {
            throw new MessageException(Resources.TorneLioError14);
        }

        public JournalStateInfo GetJournalMemoryState()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public void ExportJournalToExternDevice()
        {
            throw new MessageException(Resources.NotSupportedCommand);
        }

        public void PrintIntervalReport(IntervalReport report)
        {
            throw new MessageException(Resources.TorneLioError14);
        }

        /// <summary>
        /// Has no effect.
        /// </summary>
        public void AffirmCurrentInspectionRequest()
        {

        }

        public bool GetTestModeState()
        {
            return false;
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            // The port matches when its number equals the configured one and its friendly name
            // contains "telbetec" or "euro-150", in any case.
            return Config.Port == e.COMPortNo && (e.PortFriendlyName.ToLower().IndexOf("telbetec") > -1 || e.PortFriendlyName.ToLower().IndexOf("euro-150") > -1);
        }



        #endregion

        #region ShowProgress

        /// <summary>
        /// Receives progress percentages from SendBill, from 5 up to 99.
        /// </summary>
        public event ShowProgressEventHandler ShowProgress;

        private void ShowProgressMethod(int progress)
        {
            if (this.ShowProgress != null)
                this.ShowProgress(progress);
        }
        #endregion



        #region DiscountItem

        [ComVisible(false)]
        private class DiscountItem
        {
            /// <summary>
            /// Pairs a cash discount with the tax group it applies to.
            /// </summary>
            public decimal DiscountCash { get; set; }
            public VatEntry DiscountDph { get; set; }
        }

        #endregion


        /// <summary>
        /// Always reports the drawer as closed; the device is not asked.
        /// </summary>
        public bool IsDrawerOpened()
        {
            return false;
        }
    }
}
