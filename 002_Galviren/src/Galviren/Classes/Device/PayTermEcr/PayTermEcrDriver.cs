/*
 * Drives a card payment terminal over a communication link. PayExecute checks that the terminal is
 * ready with an ENQ byte, sends a sale or refund packet whose fields are separated by FS bytes,
 * waits for the terminal's FS-separated answer and copies its fields into the PayData it was
 * given. All traffic goes through the single PayTermEcrComm held in commPort, which the
 * constructor creates from the configuration and which is closed at the end of each PayExecute and
 * TestDevice call. Progress is reported through the ShowProgress event as 10, 70, 90 and finally
 * 0. From CashNo onward, all members but two throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Galviren.Classes.Device.PayTermEcr
{
    [Guid("DCB554CF-0493-4B45-8638-E61C9721FEE1")]
    [ComVisible(false)]
    internal class PayTermEcrDriver : ICash, ITerminal
	{
        #region Global Constant

        /// <summary>
        /// ASCII control bytes of the link protocol: NAK and ACK are the terminal's one-byte
        /// replies, ENQ is the readiness probe sent by LowGetDeviceStatus, and FS separates fields
        /// in both directions.
        /// </summary>
        const byte NAK = 0x15;
        const byte ACK = 0x06;
        const byte ENQ = 0x05;
        const byte FS = 0x1C;

        #endregion

        #region Variables

        /// <summary>
        /// Backing field shared by both the SerialPort and Comm properties, so either name reaches
        /// the same connection object.
        /// </summary>
        private PayTermEcrComm commPort;
        private ConfigPayTermEcr config;

        #endregion

        #region Project

        /// <summary>
        /// Runs one payment request end to end and returns the same PayData instance, filled from
        /// the terminal's answer. On a MessageException the object is marked DeclineLocal with
        /// error fields set, and then the exception is rethrown, so callers that catch it can still
        /// read payData. Other exception types pass through without those fields being set. The
        /// connection is closed in every case.
        /// </summary>
        public PayData PayExecute(PayData payData)
        {
            try
            {
                Connect();

                // A non-ACK reply becomes a warning-level MessageException, so nothing is sent to
                // the terminal unless it answered ACK.
                var status = LowGetDeviceStatus();
                if (!status.Ok)
                {
                    throw new MessageException(string.Format("{0} - {1}", status.Info1, status.Code), TraceEventType.Warning);
                }

                ShowProgressMethod(10);

                if (string.IsNullOrEmpty(payData.uid))
                {
                    payData.uid = DateTime.Now.ToString("001");
                }

                LowSendPayData(payData);

                // For RS232 links only, waits 1.5 seconds before starting to read the answer.
                if (Config.CommunicationType == PtcCommType.RS232)
                {
                    System.Threading.Thread.Sleep(1500);
                }

                // Waits for the terminal's full answer; an empty or null result is turned into an
                // error just below.
                string ret = Comm.ReceiveData(648000);

                ShowProgressMethod(70);

                if (string.IsNullOrEmpty(ret))
                {
                    throw new MessageException("Platobný terminál neposlal žiadne údaje. Skontrolujte jeho funkčnosť.") { ShowBallon = true };
                }

                // The answer must hold at least one FS, giving at least two fields, and the first
                // field is the numeric result code. For example "0" FS "A123456" FS "Bxyz" gives
                // result 0, authorization code 123456 and card brand xyz.
                var mass = ret.Split(new char[] { (char)FS });
                if (mass.Length < 2)
                {
                    throw new MessageException("Platbný terminál poslal neznáme údaje.");
                }

                // A first field that does not parse yields -1, and only codes 0, 1 and 9 are
                // accepted before the cast to PayResult.
                var result = GlobalGalviren.ToInt(mass.FirstOrDefault(), -1);
                if (!result.Value.InList(0, 1, 9))
                {
                    throw new MessageException("Platbný terminál poslal neznámu odpoveď.");
                }

                payData.odpoved = (PayResult)result.Value;
                payData.dat_vykonane = DateTime.Now;

                string strTerminalInfo = "";
                string strErrorCode = "";
                string strAdditionalTxt = "";

                // Each field is one identifier character followed by its content. The first field,
                // which holds the result code, is visited too, but a single digit leaves empty
                // content, so it is skipped. Y and unknown identifiers are ignored.
                foreach (var itemtxt in mass)
                {
                    char indetifikator = itemtxt.FirstOrDefault();
                    // An empty field, for example two FS bytes in a row, is read as empty content
                    // and skipped.
                    string obsah = itemtxt.Length > 1 ? itemtxt.Substring(1) : "";

                    if (string.IsNullOrEmpty(obsah))
                    {
                        continue;
                    }

                    switch (indetifikator)
                    {
                        case 'Y':
                            break;
                        case 'I':
                            payData.uid = obsah;
                            break;
                        case 'C':
                            // The card field may carry number and expiry separated by '=': content
                            // "N=E" gives number N and expiry E. A '=' at index 0 is not treated
                            // as a separator, so then the whole content becomes the number.
                            int posun = obsah.IndexOf('=');
                            if (posun > 0)
                            {
                                payData.karta_cislo = obsah.Substring(0, posun);
                                payData.karta_exp = obsah.Substring(posun + 1);
                            }
                            else
                            {
                                payData.karta_cislo = obsah;
                            }
                            break;
                        case 'D':
                            payData.terminal = obsah;
                            break;
                        case 'A':
                            payData.autorizacny_kod = obsah;
                            break;
                        case 'P':
                            // Only the first character counts: Y sets the PIN flag and S sets the
                            // signature-check flag. Any other value clears both flags.
                            payData.pin = obsah.FirstOrDefault() == 'Y';
                            payData.podpis_kontrola = obsah.FirstOrDefault() == 'S';
                            break;
                        case 'B':
                            payData.karta_znacka = obsah;
                            break;
                        case 'R':
                            // The R, L and T texts are held until the result is known, because
                            // they only feed the error message.
                            strErrorCode = obsah;
                            break;
                        case 'L':
                            strTerminalInfo = obsah;
                            break;
                        case 'T':
                            strAdditionalTxt = obsah;
                            break;
                        default:
                            break;
                    }
                }

                ShowProgressMethod(90);

                // Any nonzero result is an error of type 1 whose number is the result code.
                // Decline prefers the T text and other codes prefer the L text, each with a fixed
                // fallback. An R code is appended, so an R field "05" turns message M into "M Kód:
                // 05".
                if ((int)payData.odpoved != 0)
                {
                    payData.ErrorType = 1;
                    payData.ErrorNo = (int)payData.odpoved;

                    if (payData.odpoved == PayResult.Decline)
                    {
                        payData.ErrorMessage = string.IsNullOrWhiteSpace(strAdditionalTxt)
                            ? "Zamietnuté v autorizačnej centrále. Důvod je neznámy."
                            : strAdditionalTxt;
                    }
                    else
                    {
                        payData.ErrorMessage = string.IsNullOrWhiteSpace(strTerminalInfo)
                            ? "Platobný terminál má neznámy problém. Skontrolujte stav platobného teminálu."
                            : strTerminalInfo;
                    }

                    if (!string.IsNullOrWhiteSpace(strErrorCode))
                    {
                        payData.ErrorMessage = payData.ErrorMessage + " Kód: " + strErrorCode;
                    }
                }
                else
                {
                    // Reading the customer text is optional: a failure here is only logged and
                    // does not fail the already approved payment.
                    if (Config.ReadCustomerText)
                    {
                        try
                        {
                            var textGet = LowGetPrintText('c');
                            if (!string.IsNullOrWhiteSpace(textGet))
                            {
                                payData.text = textGet;
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalGalviren.ServerManager.LogAction(ex.ToString());
                        }
                    }


                    // A payment that needs a signature check stays successful but gets error type
                    // 2, number 100, carrying the instruction to check the signature.
                    if (payData.podpis_kontrola == true)
                    {
                        payData.ErrorType = 2;
                        payData.ErrorNo = 100;
                        payData.ErrorMessage = "Banka: Nechajte si podpísať kópiu potvrdenia a skontrolujte podpis!";
                    }
                }

                // Reached for approved and declined answers alike; an exception skips this log
                // entry.
                GlobalGalviren.ServerManager.LogAction("Vykonanie platby: " + payData.ToString());
            }
            catch (MessageException ex)
            {
                payData.odpoved = PayResult.DeclineLocal;
                // Keeps an error type and number that were already set, otherwise defaults to 1
                // and 500. An empty exception message is replaced by a generic one.
                payData.ErrorType = payData.ErrorType ?? 1;
                payData.ErrorNo = payData.ErrorNo ?? 500;
                payData.ErrorMessage = string.IsNullOrEmpty(ex.Message) ? $"Neznámy problém pri komunikácii s platobným terminálom." : ex.Message;

                throw;
            }
            finally
            {
                // Runs after success and failure alike, closing the connection and resetting
                // progress to 0.
                Disconnect();

                ShowProgressMethod(0);
            }

            return payData;
        }
        /// <summary>
        /// Collects print text of the given type (PayExecute passes 'c' when ReadCustomerText is
        /// set) over as many rounds as the terminal asks for. Each request is "P" FS "v" plus the
        /// type, and every p field of the reply is appended. An N field starting with Y asks for
        /// another round. For example, replies "pAB" FS "NY" and then "pCD" give "ABCD".
        /// </summary>
        private string LowGetPrintText(char type)
        {
            string ret = "";

            bool again = false;
            do
            {
                Comm.SendPacket("P", FS, "v", type);
                string retstr = Comm.ReceiveData(1000);

                // Reset before parsing, so the loop ends unless this reply itself carries an N
                // field starting with Y.
                again = false;

                var masString = retstr.Split(new char[] { (char)FS });
                if (masString.Length > 0)
                {
                    foreach (var itemtxt in masString)
                    {
                        char indetifikator = itemtxt.FirstOrDefault();
                        string obsah = itemtxt.Length > 1 ? itemtxt.Substring(1) : "";

                        if (string.IsNullOrEmpty(obsah))
                        {
                            continue;
                        }

                        switch (indetifikator)
                        {
                            case 'N':
                                again = obsah.FirstOrDefault() == 'Y';
                                break;
                            case 'p':
                                ret += obsah;
                                break;
                            default:
                                //nerob nic
                                break;
                        }
                    }
                }
            }
            while (again);

            return ret;
        }
        /// <summary>
        /// Builds the request packet from PayData and sends it, requiring a single ACK byte back.
        /// Debit sends "S" with the amount in cents plus optional I, C and s fields. Refund and
        /// Cancel both send "R" with only the amount. Reserve and any other mode throw before
        /// anything is sent.
        /// </summary>
        private void LowSendPayData(PayData payData)
        {
            List<object> packetValues = new List<object>();

            switch (payData.PayMode)
            {
                case PayMode.Debit:
                    packetValues.Add("S");

                    //po prepocte v centimoch
                    packetValues.Add((int)(payData.suma * 100));     // 1-12 - suma v centoch

                    // The uid is sent only if it has one to three characters and parses to a
                    // number above zero, otherwise the field is left out. For example, "12" is
                    // sent, but "0" and "abc" are not.
                    if (string.IsNullOrEmpty(payData.uid) == false && payData.uid.Length <= 3)
                    {
                        var id = GlobalGalviren.ToInt(payData.uid, -1);
                        if (id > 0)
                        {
                            packetValues.Add(FS);
                            packetValues.Add("I");
                            packetValues.Add(payData.uid);
                        }
                    }

                    // The card number is sent only when it is non-empty and at most 41 characters
                    // long.
                    if (string.IsNullOrEmpty(payData.karta_cislo) == false && payData.karta_cislo.Length <= 41)
                    {
                        packetValues.Add(FS);
                        packetValues.Add("C");
                        packetValues.Add(payData.karta_cislo);
                    }

                    // The reference is sent only when it has one to ten characters and parses to a
                    // number above zero.
                    if (string.IsNullOrEmpty(payData.referencia) == false && payData.referencia.Length <= 10)
                    {
                        var id = GlobalGalviren.ToInt(payData.referencia, -1);
                        if (id > 0)
                        {
                            packetValues.Add(FS);
                            packetValues.Add("s");
                            packetValues.Add(payData.referencia);
                        }
                    }

                    break;
                case PayMode.Refund:
                    packetValues.Add("R");
                    packetValues.Add((int)(payData.suma * 100));     // 1-12 - suma v centoch
                    break;
                case PayMode.Cancel:
                    packetValues.Add("R");
                    packetValues.Add((int)(payData.suma * 100));     // 1-12 - suma v centoch
                    break;
                case PayMode.Reserve:
                    throw new MessageException("Platobný terminál nepodporuje rezerváciu sumy na karte.");
                default:
                    throw new MessageException("Platbný terminál nepodporuje neznámy príkaz platby.");
            }

            if (packetValues.Count > 0)
            {
                Comm.SendPacket(packetValues.ToArray());

                // Any reply byte other than ACK, including NAK, aborts the payment before the
                // answer is awaited.
                if (Comm.ReadByte() != ACK)
                {
                    throw new MessageException("Platobný terminál nesprávne prijal údaje.");
                }
            }
            else
            {
                throw new MessageException("Nesprávne zadané údaje pre vykonanie príkazu.");
            }
        }


        /// <summary>
        /// Probes readiness with the same ENQ exchange as PayExecute and returns true only on ACK.
        /// Any other reply, or no reply, surfaces as an exception, and the connection is closed
        /// either way.
        /// </summary>
        public bool TestDevice()
        {
            Connect();

            try
            {
                var status = this.LowGetDeviceStatus();
                if (!status.Ok)
                {
                    throw new MessageException(string.Format("{0} - {1}", status.Info1, status.Code), TraceEventType.Warning);
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Sends ENQ and reads one byte, retrying only while the reply is NAK. It gives up after
        /// four NAKs (errCount above 3) or after 15 seconds, sleeping 500 ms between tries. A read
        /// that throws leaves retCode at its previous value; on the first attempt that value is 0,
        /// which ends the loop and raises the not-responding error. Example: NAK, NAK, ACK ends on
        /// the third try with Ok true.
        /// </summary>
        private DeviceStatus LowGetDeviceStatus()
        {
            var timeOutTime = DateTime.Now.AddSeconds(15);
            int retCode = 0;
            int errCount = 0;
            do
            {
                try
                {
                    errCount++;
                    Comm.SendData(new byte[] { ENQ });
                    retCode = Comm.ReadByte();
                }
                catch (Exception)
                {
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction($"Za 4s skúsi opäť spojenie.");
                    }
                }

                if (!retCode.InList(NAK))
                {
                    break;
                }

                if (errCount > 3)
                {
                    break;
                }

                System.Threading.Thread.Sleep(500);
            }
            while (timeOutTime > DateTime.Now);

            if (retCode == 0)
            {
                throw new MessageException("Zariadenia neodpovedalo. Skontrolujte či je zapnuté prípadne jeho nastavenie. (IP, Port...)");
            }

            // Info1 is empty for ACK, a readiness hint for NAK, and an unknown-reply text for any
            // other byte.
            var status = new DeviceStatus() { Code = retCode, Info1 = (retCode == ACK ? "" : "Neznáma odpoveď zo zariadenia") };
            if (status.Code == NAK)
            {
                status.Info1 = "Zariadenie nie je pripravené na komunikáciu, skontrolujte jeho stav.";
            }

            return status;
        }

        /// <summary>
        /// Result of the ENQ probe: Code holds the raw reply byte, and Ok is true only for ACK.
        /// </summary>
        [ComVisible(false)]
        private class DeviceStatus
        {
            public int Code { get; set; }
            public bool Ok
            {
                get
                {
                    return Code == ACK;
                }
            }
            public string Info1 { get; set; }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// A null configuration is replaced with a default one. The connection object is built once
        /// here from it, and assigning Config later does not rebuild Comm.
        /// </summary>
        public PayTermEcrDriver(ConfigPayTermEcr config)
		{
            if (config == null)
            {
                config = new ConfigPayTermEcr();
            }

            this.config = config;
            Comm = new PayTermEcrComm(this.Config);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Alias of Comm over the same backing field.
        /// </summary>
        internal PayTermEcrComm SerialPort
        {
            get { return commPort; }
            set { commPort = value; }
        }

        internal PayTermEcrComm Comm
        {
            get { return commPort; }
            set { commPort = value; }
        }

        public ConfigPayTermEcr Config
        {
            get { return config; }
            set { config = value; }
        }

        /// <summary>
        /// Both getter and setter require Comm; setting true opens the connection and setting false
        /// closes it.
        /// </summary>
        public bool PortOpen
        {
            get
            {
                if (Comm == null)
                {
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                }

                return Comm.IsOpen;
            }
            set
            {
                if (Comm == null)
                {
                    throw new MessageException("Nie je inicializovaný ovladač pre sériový port.");
                }

                if (value)
                {
                    Comm.Open();
                }
                else
                {
                    Comm.Close();
                }
            }
        }
        #endregion

        #region Events

        public event ShowProgressEventHandler ShowProgress;
        #endregion

        #region Public method
        /// <summary>
        /// Uses the Close overload taking false, while Disconnect uses the parameterless Close.
        /// </summary>
        public void Dispose()
        {
            if (Comm != null)
            {
                Comm.Close(false);
            }
        }

        /// <summary>
        /// Has an empty body; PayExecute and TestDevice still call it before talking to the
        /// terminal and call Disconnect afterwards.
        /// </summary>
        private void Connect()
        {
        }
        private void Disconnect()
        {
            Comm.Close();
        }
    
        #endregion

        #region Event method
        /// <summary>
        /// Raises ShowProgress only when a handler is attached.
        /// </summary>
        private void ShowProgressMethod(int progress)
        {
            if (ShowProgress != null)
            {
                ShowProgress(progress);
            }
        }
        #endregion


        /// <summary>
        /// This driver offers none of the operations below. Calling them throws
        /// NotSupportedException, except DisplayRunDemo, which does nothing, and TestPrinter, which
        /// returns true.
        /// </summary>
        public int CashNo
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void AffirmCurrentInspectionRequest()
        {
            throw new NotSupportedException();
        }

        public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
        {
            throw new NotSupportedException();
        }

        public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
        {
            throw new NotSupportedException();
        }

        public bool CheckPortIdentity(PortChangeEventArgs e)
        {
            throw new NotSupportedException();
        }

        public bool CopyLastBill()
        {
            throw new NotSupportedException();
        }

        public bool CopyLastDayReport()
        {
            throw new NotSupportedException();
        }

        public bool CopyLastMonthReport()
        {
            throw new NotSupportedException();
        }

        public DayReportInfo DayReport()
        {
            throw new NotSupportedException();
        }

        public void DisplayClear()
        {
            throw new NotSupportedException();
        }

        public void DisplayData(DisplayData data)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing instead of throwing like its neighbours.
        /// </summary>
        public void DisplayRunDemo()
        {
            
        }

        public void DisplayText(int position, string text)
        {
            throw new NotSupportedException();
        }

        public void ExportJournalToExternDevice()
        {
            throw new NotSupportedException();
        }

        public JournalStateInfo GetJournalMemoryState()
        {
            throw new NotSupportedException();
        }

        public int GetLastBillNo()
        {
            throw new NotSupportedException();
        }

        public bool GetTestModeState()
        {
            throw new NotSupportedException();
        }

        public bool IsDrawerOpened()
        {
            throw new NotSupportedException();
        }

        public MonthReportInfo MonthReport()
        {
            throw new NotSupportedException();
        }

        public bool OpenCashDrawer()
        {
            throw new NotSupportedException();
        }

        public bool PrintFreeText(string text)
        {
            throw new NotSupportedException();
        }

        public void PrintIntervalReport(IntervalReport report)
        {
            throw new NotSupportedException();
        }

        public bool SendBill(Bill bill)
        {
            throw new NotSupportedException();
        }

        public bool SetTime(DateTime dateTime)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports success without contacting the terminal.
        /// </summary>
        public bool TestPrinter()
        {
            return true;
        }

        public bool XReport()
        {
            throw new NotSupportedException();
        }
    }
}
