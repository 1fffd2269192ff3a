/*
 * Carries text between the application and a device over one of three links chosen by
 * Config.ConnType: a raw TCP stream, a serial port read line by line (USB), or a serial port
 * running a framed exchange with numbered information frames, RR/RNR supervisory frames and
 * SNRM/UA/DISC/FRMR unnumbered frames. The TcpClient, Stream and SerialPort properties create the
 * transports lazily, so the first access creates, configures or clears them. In the framed mode
 * Write does the whole exchange: it splits the outgoing bytes into chunks, sends and acknowledges
 * frames until the device has taken the data and answered, and then leaves the answer in
 * InputBuffer. ReadLine splits that buffer at line feeds, so in this mode it only returns what an
 * earlier Write collected. Sequence numbers and link flags live in fields between calls and are
 * reset whenever a DISC is sent.
 */
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Net.Sockets;

namespace Galviren.Classes.Device.Elfp
{
    /// <summary>
    /// Holds one device connection of whichever kind Config selects. It keeps the framed link's
    /// sequence numbers and flags in fields across Write calls. Bytes received in that mode stay in
    /// InputBuffer until ReadLine takes them.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class ElfpSerialPort
    {
        /// <summary>
        /// Created on first use by the TcpClient property and dropped by CloseTCP; stream belongs
        /// to it and is cleared whenever the client is replaced.
        /// </summary>
        TcpClient tcpClient = null;
        NetworkStream stream = null;

        /// <summary>
        /// Created on first access of SerialPort from the Config values of that moment; it is not
        /// rebuilt here when Config changes.
        /// </summary>
        GalvirenSerialPort serialPort = null;
        /// <summary>
        /// Port number found by the automatic search, cached so the port list is scanned once; it
        /// is read only when Config.PortAuto is set.
        /// </summary>
        int? serialPortNumber = null;
        /// <summary>
        /// Bytes the framed exchange received from the device that ReadLine has not yet taken; the
        /// TCP and USB modes do not fill it.
        /// </summary>
        List<byte> inputBuffer = new List<byte>();

        /// <summary>
        /// Largest payload per information frame; the length byte sent before the data is count +
        /// 1, so 250 gives 251, which still fits in one byte.
        /// </summary>
        private const int MaxDataLengthForIFrame = 250;

        private ConfigFPTelbetec config;

        /// <summary>
        /// Link mode marker: "ndm" until a UA answers SNRM, then "nrm".
        /// </summary>
        string sdm = "ndm";
        /// <summary>
        /// "ready" after the device sends RR and "notready" after RNR, UA or a reset; Write sends
        /// an information frame only while it is "ready" and data remains, and otherwise polls with
        /// RR.
        /// </summary>
        string sds = "notready";
        /// <summary>
        /// Type of the frame this side sent last; the UA branch of Write reads it to tell a reply
        /// to DISC from a reply to SNRM.
        /// </summary>
        FrameType lastSendFrameType = FrameType.None;

        /// <summary>
        /// Send sequence number, 0 to 7: the N(S) put on the next information frame, advanced when
        /// the device's N(R) acknowledges that frame.
        /// </summary>
        byte nsl_received_by_device = 0;
        byte nrl_received_frames = 0;
        /// <summary>
        /// True until the first SNRM of a link is sent; ResetLocalState sets it again, which makes
        /// the next pass of Write start the link over.
        /// </summary>
        bool firstFrame = true;
        /// <summary>
        /// Frame read last from the device; null means no link, and Write then starts with SNRM.
        /// </summary>
        Frame lastReceivedFrame = null;

        /// <summary>
        /// Counts bytes skipped while ReceiveFrameRS232 hunts for a frame start; only the public
        /// setter resets it, and the count goes into receive errors.
        /// </summary>
        int discardReceivedBytesCount = 0;
        public int DiscardedReceivedBytesCount
        {
            get { return discardReceivedBytesCount; }
            set { discardReceivedBytesCount = value; }
        }

        /// <summary>
        /// Only stores the configuration; no port or socket is touched until a property or method
        /// needs it.
        /// </summary>
        public ElfpSerialPort(ConfigFPTelbetec config)
        {
            Config = config;
        }

        private TcpClient TcpClient
        {
            get
            {
                // The new client must be stored in the field before ReadTimeout is set, because in
                // TCP mode that setter reads this property again and would otherwise keep creating
                // clients.
                if (tcpClient == null)
                {
                    tcpClient = new TcpClient();
                    tcpClient.SendTimeout = 5 * 1000;

                    ReadTimeout = Config.DotReadTimeout;

                    // Closes and clears any stream of a former client so that Stream asks the new
                    // client for its own.
                    Stream = null;
                }
                return tcpClient;
            }
            set
            {
                tcpClient = value;
                // Replacing the client, also with null from CloseTCP, closes the old stream as
                // well.
                Stream = null;
            }
        }

        private NetworkStream Stream
        {
            get
            {
                // GetStream works only on a connected client, so OpenTCP must have run before the
                // first use; CloseTCP followed by OpenTCP yields a fresh stream.
                if (stream == null)
                {
                    stream = TcpClient.GetStream();
                }
                return stream;
            }
            set
            {
                // The old stream is closed before it is dropped, so setting null both releases and
                // resets it.
                if (stream != null)
                {
                    stream.Close();
                }
                stream = value;
            }
        }

        private GalvirenSerialPort SerialPort
        {
            get
            {
                // Built once from the port number, Config.Speed and 8 data bits, no parity, one
                // stop bit; reading SerialPortNumber here can start the automatic search and can
                // throw when no device is found.
                if (serialPort == null)
                {
                    // Assigning through the setter first means the later uses of SerialPort in
                    // this block read the field instead of building another port.
                    SerialPort = new GalvirenSerialPort("COM" + SerialPortNumber, Config.Speed, Parity.None, 8, StopBits.One);

                    // USB mode reads whole lines, so it uses the configured read timeout and a
                    // line feed as line end; the framed mode reads byte by byte with a 500 ms
                    // timeout, or the debug value when that is set.
                    if (commType == ElfpConnType.USB)
                    {
                        ReadTimeout = Config.DotReadTimeout;
                        SerialPort.NewLine = "\n";
                    }
                    else
                    {
                        if (GlobalGalviren.IsDebugParams("LogEFoxSerialPort"))
                        {
                            SerialPort.ReadTimeout = GlobalGalviren.DebugModeParams.GetValueInt("EFoxRS232TestTimeout") ?? 500;
                        }
                        else
                        {
                            SerialPort.ReadTimeout = 500;
                        }
                    }

                    // Code page 1250 is used for text here, as in ReadLine.
                    SerialPort.Encoding = System.Text.Encoding.GetEncoding(1250);

                    //OPAKUJUCE VOLANIE, AEBY NEZUSTAVAL PORT OBSADENY PO POKUSE ZAPISU
                    //O TIMEOUT
                    try
                    {
                        // Opening, discarding input and closing once clears whatever the device
                        // left on the line before this object took the port.
                        ComClearButffer();
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex, false);
                    }
                    finally
                    {
                        // Runs even when clearing failed, so the port is released either way.
                        SerialPort.ClosePort(false);
                    }
                }

                return serialPort;
            }
            set { serialPort = value; }
        }

        public int SerialPortNumber
        {
            get
            {
                // In automatic mode the first port with a positive number whose lowercased
                // friendly name contains the filter text is taken and cached; with no match a
                // MessageException is thrown, and the next call searches again.
                if (Config.PortAuto)
                {
                    if (serialPortNumber != null)
                        return (int)serialPortNumber;
                    List<GalvirenSerialPort.SerialPortDTO> allPorts = GalvirenSerialPort.GetPortNamesFromWIN();
                    // A null list is treated as empty, so the search ends in the not-found
                    // exception rather than a null reference.
                    if (allPorts == null) allPorts = new List<GalvirenSerialPort.SerialPortDTO>();
                    var serialPort = allPorts.Where(x => { return x.PortNo != null && x.PortNo > 0 && GlobalGalviren.ToLowerOrEmpty(x.PortFriendlyName).Contains("efox"); }).FirstOrDefault();
                    if (serialPort != null)
                    {
                        serialPortNumber = serialPort.PortNo;
                        GlobalGalviren.ServerManager.LogAction(string.Format("EFox nájdený na porte {0} ({1})", serialPort.PortName, serialPort.PortFriendlyName));
                        return serialPortNumber ?? 0;
                    }
                    throw new MessageException("Fiskálny modul EFox nie je pripojený k počítaču.", System.Diagnostics.TraceEventType.Error, false);
                }
                else
                {
                    // With automatic mode off the configured port is used and the cache is
                    // ignored.
                    return Config.Port;
                }
            }
            // Only changes the cache, which the getter reads in automatic mode.
            set { serialPortNumber = value; }
        }

        /// <summary>
        /// Urcuje ci je EFox pripojeny na RS232 alebo na Telnet
        /// </summary>
        private ElfpConnType commType
        {
            // Any value other than TCPIP and USB takes the framed path in Write, SendFrame and
            // ReadLine.
            get
            {
                return Config.ConnType;
            }
        }


        public ConfigFPTelbetec Config
        {
            get { return config; }
            set { config = value; }
        }

        private List<byte> InputBuffer
        {
            get { return inputBuffer; }
            set { inputBuffer = value; }
        }

        /// <summary>
        /// Puts the link back to its starting point: both counters 0, no last frame, firstFrame
        /// set. SendUFrame calls it for every DISC, and Write calls it when a UA answers SNRM,
        /// clearing firstFrame again right after.
        /// </summary>
        private void ResetLocalState()
        {
            lastSendFrameType = FrameType.None;

            sdm = "ndm";
            sds = "notready";

            nsl_received_by_device = 0;
            nrl_received_frames = 0;
            firstFrame = true;
            lastReceivedFrame = null;
        }

        /// <summary>
        /// TCP and USB write the bytes once. The framed mode loops: each pass picks and sends one
        /// frame based on the last frame received, then reads the device's answer, until
        /// sessionIsOut is set. Payload from the device's information frames reaches InputBuffer
        /// only after the loop ends, so an exception from the frame reader leaves nothing added.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            if (commType == ElfpConnType.TCPIP)
            {
                try
                {
                    Stream.Write(buffer.ToArray(), 0, count);
                    // The check runs after the write; an exception thrown here is caught below
                    // like a write failure, so either case leads to one reconnect and one more
                    // write, and a failure of that write goes to the caller.
                    if (!IsOpenTCP)
                    {
                        throw new ElfpCommunicationException(Resources.FPro_CommNotConnection, System.Diagnostics.TraceEventType.Error) { ErrorCode = 800 };
                    }
                }
                catch (Exception)
                {
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Stream closed, trying reconnect"));
                    }
                    // CloseTCP drops the client, so OpenTCP connects a new one and Stream then
                    // comes from it.
                    CloseTCP();
                    OpenTCP();
                    Stream.Write(buffer.ToArray(), 0, count);
                }
            }
            else if (commType == ElfpConnType.USB)
            {
                SerialPort.Write(buffer, offset, count);
            }
            else
            {
                // Set when the exchange is complete; nothing else ends the loop.
                bool sessionIsOut = false;



                // Payload of accepted information frames in arrival order, copied to InputBuffer
                // at the end.
                List<byte> receivedBuffer = new List<byte>();

                // Bytes not yet acknowledged; the front chunk of up to 250 bytes goes out in the
                // next information frame and is removed only when the device acknowledges it.
                List<byte> data = buffer.ToList();

                // Counts replies that acknowledge nothing new; see the pending-data branch below.
                int sendDotReadyThreadWaitCycles = 0;

                // Timer and counter for RNR replies while nothing is pending in either direction.
                DateTime? deviceIsNotReturnDataAndBufferIsOutLoopTimeout = null;
                int deviceIsNotReturnDataAndBufferIsOutLoopTimes = 0;
                // Number of times the exchange was dropped after a long RNR wait; more than 15
                // ends it.
                int sendBufferAgainTimes = 0;

                // Timer and counter for RR replies that carry nothing while nothing is left to
                // send, used to slow the polling.
                DateTime? PREPARIN_EFOX_Timeout = null;
                int PREPARIN_EFOX_Times = 0;

                do
                {
                    if (firstFrame || lastReceivedFrame == null)
                    {
                        //ak je to prvy frame, poslem U_SNRM (11.9)
                        SendUFrame(FrameType.U_SNRM);

                        firstFrame = false;
                        sdm = "ndm";
                        lastSendFrameType = FrameType.U_SNRM;
                    }
                    else if (lastReceivedFrame.Type == FrameType.U_FRMR)
                    {
                        // The device rejected a frame, so the link is opened again with SNRM and
                        // sending waits for a new RR.
                        SendUFrame(FrameType.U_SNRM);
                        sds = "notready";
                        sdm = "ndm";
                        lastSendFrameType = FrameType.U_SNRM;
                    }
                    else if (lastReceivedFrame.Type == FrameType.U_UA)
                    {
                        sds = "notready";

                        if (lastSendFrameType == FrameType.U_DISC)
                        {
                            SendUFrame(FrameType.U_SNRM);
                            lastSendFrameType = FrameType.U_SNRM;
                        }
                        else
                        {
                            // A UA to SNRM opens the link: both sequence numbers start at 0, and
                            // because sds was just reset the frame sent next is RR with N(R) 0,
                            // which asks the device for its state.
                            ResetLocalState();
                            firstFrame = false;
                            sdm = "nrm";
                            if (sds == "ready" && data.Count > 0)
                            {
                                lastSendFrameType = FrameType.I;
                                SendIFrame(nsl_received_by_device, nrl_received_frames, data.Take(MaxDataLengthForIFrame).ToList());
                            }
                            else
                            {
                                lastSendFrameType = FrameType.S_RR;
                                SendSFrame(FrameType.S_RR, nrl_received_frames);
                            }
                        }
                    }
                    else if (lastReceivedFrame.Type == FrameType.I || lastReceivedFrame.Type == FrameType.S_RR || lastReceivedFrame.Type == FrameType.S_RNR)
                    {
                        // Cleared when an information frame arrives out of order and the link is
                        // dropped; the acknowledgement checks below are then skipped.
                        bool continueInRecieve = true;

                        if (lastReceivedFrame.Type == FrameType.I)
                        {
                            // (byte)(nrl - 1) % 8 is the number of the frame accepted last; for
                            // nrl 0 it is 255 % 8 = 7. A frame with that number is a repeat and is
                            // ignored, the expected number is accepted, and any other number sends
                            // DISC.
                            if (lastReceivedFrame.I_Ns != (byte)(nrl_received_frames - 1) % 8)
                            {
                                if (lastReceivedFrame.I_Ns == nrl_received_frames)
                                {
                                    receivedBuffer.AddRange(lastReceivedFrame.DATA);

                                    if (GlobalGalviren.DebugModeParams.GetValueBoolean("EFoxRS232Test"))
                                    {
                                        GlobalGalviren.ServerManager.LogAction("ImportBuffer: " + GlobalGalviren.Join(receivedBuffer.ToList().Select(x => string.Format("{0}({1:x2})({2})", x.ToString("000"), x, x > 32 ? (((char)x).ToString()) : "")).ToList(), " "));
                                    }

                                    // Wraps modulo 8, so 7 becomes 0.
                                    nrl_received_frames = (byte)((nrl_received_frames + 1) % 8);
                                }
                                else
                                {
                                    continueInRecieve = false;
                                    lastSendFrameType = FrameType.U_DISC;
                                    SendUFrame(FrameType.U_DISC);
                                }
                            }
                        }
                        else if (lastReceivedFrame.Type == FrameType.S_RR)
                        {
                            // RR and RNR only change whether the device can take an information
                            // frame.
                            sds = "ready";
                        }
                        else if (lastReceivedFrame.Type == FrameType.S_RNR)
                        {
                            sds = "notready";
                        }
                        if (continueInRecieve)
                        {
                            var clectorIsOk = true;
                            // An N(R) one past nsl acknowledges the information frame sent last:
                            // nsl advances modulo 8 and that chunk leaves data. For example, nsl 2
                            // with N(R) 3 drops the first 250 bytes, or all of them if fewer
                            // remain.
                            if (lastReceivedFrame.I_S_Nr == (nsl_received_by_device + 1) % 8)
                            {
                                //uspesne prebrane komunikacne pakety
                                nsl_received_by_device = (byte)((nsl_received_by_device + 1) % 8);
                                data.RemoveRange(0, data.Count > MaxDataLengthForIFrame ? MaxDataLengthForIFrame : data.Count);

                                sessionIsOut = InputBuffer.Count > 0;
                            }
                            else if (lastReceivedFrame.I_S_Nr == nsl_received_by_device)
                            {
                                // An N(R) equal to nsl acknowledges nothing new. The counter grows
                                // by one on every such reply and by two while data is waiting.
                                sendDotReadyThreadWaitCycles++;

                                // Once any answer data has arrived, such a reply ends the
                                // exchange.
                                if (receivedBuffer.Count > 0)
                                {
                                    sessionIsOut = true;
                                }
                                else if (data.Count > 0)
                                {
                                    sendDotReadyThreadWaitCycles++;
                                    // With data waiting and the counter at 0, the third reply
                                    // without progress brings it to 6, which is over 5, so the
                                    // link is dropped with DISC and restarted on the next pass
                                    // while the unacknowledged data stays queued.
                                    if (sendDotReadyThreadWaitCycles > 5)
                                    {
                                        GlobalGalviren.ServerManager.LogAction("deviceIsNotReadyAndBufferIsNotOut");
                                        sendDotReadyThreadWaitCycles = 0;
                                        clectorIsOk = false;
                                        lastSendFrameType = FrameType.U_DISC;
                                        SendUFrame(FrameType.U_DISC);
                                    }
                                }
                                else
                                {
                                    // Nothing to send and nothing received yet; RNR means the
                                    // device is busy.
                                    if (lastReceivedFrame.Type == FrameType.S_RNR)
                                    {
                                        // The first RNR starts a 3 s window and RNRs within it are
                                        // only counted; the first RNR after 3 s drops the link
                                        // with DISC.
                                        if (deviceIsNotReturnDataAndBufferIsOutLoopTimeout == null)
                                        {
                                            deviceIsNotReturnDataAndBufferIsOutLoopTimeout = DateTime.Now;
                                            deviceIsNotReturnDataAndBufferIsOutLoopTimes = 1;
                                        }
                                        else if ((DateTime.Now - (DateTime)deviceIsNotReturnDataAndBufferIsOutLoopTimeout).TotalSeconds > 3)
                                        {
                                            GlobalGalviren.ServerManager.LogAction("deviceIsNotReturnDataAndBufferIsOut_times:" + deviceIsNotReturnDataAndBufferIsOutLoopTimes);
                                            deviceIsNotReturnDataAndBufferIsOutLoopTimeout = null;
                                            deviceIsNotReturnDataAndBufferIsOutLoopTimes = 0;
                                            clectorIsOk = false;
                                            lastSendFrameType = FrameType.U_DISC;
                                            SendUFrame(FrameType.U_DISC);

                                            sendBufferAgainTimes++;

                                            // A debug setting requeues the whole original buffer
                                            // to send it again; otherwise the exchange ends with
                                            // whatever was received, which may be nothing.
                                            if (GlobalGalviren.DebugModeParams.GetValueBoolean("EFoxRS232TestCycleSendAgain"))
                                            {
                                                data = buffer.ToList();
                                            }
                                            else
                                            {
                                                sessionIsOut = true;
                                            }

                                            // Caps the debug resend: the 16th drop ends the
                                            // exchange.
                                            if (sendBufferAgainTimes > 15)
                                            {
                                                sessionIsOut = true;
                                            }
                                        }
                                        else
                                        {
                                            deviceIsNotReturnDataAndBufferIsOutLoopTimes++;
                                        }
                                    }
                                    else
                                    {
                                        // An RR with nothing either way is polled again. After
                                        // more than 4 such replies each pass sleeps 20 ms; once 10
                                        // s have passed since the window began, a log entry is
                                        // written and the count restarts, so the sleeps stop until
                                        // it passes 4 again.
                                        if (PREPARIN_EFOX_Timeout == null)
                                        {
                                            PREPARIN_EFOX_Timeout = DateTime.Now;
                                            PREPARIN_EFOX_Times = 1;
                                        }
                                        else if ((DateTime.Now - (DateTime)PREPARIN_EFOX_Timeout).TotalSeconds > 10)
                                        {
                                            GlobalGalviren.ServerManager.LogAction("EFox pripojený, pripravuje odpoveď");
                                            PREPARIN_EFOX_Timeout = null;
                                            PREPARIN_EFOX_Times = 0;
                                        }
                                        else
                                        {
                                            PREPARIN_EFOX_Times++;
                                        }

                                        if (PREPARIN_EFOX_Times > 4)
                                        {
                                            System.Threading.Thread.Sleep(20);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An N(R) that is neither nsl nor nsl + 1 matches no sent frame,
                                // so the link is dropped.
                                clectorIsOk = false;
                                lastSendFrameType = FrameType.U_DISC;
                                SendUFrame(FrameType.U_DISC);
                            }

                            if (clectorIsOk)
                            {
                                // Unless a DISC was just sent, the reply is the next chunk as an
                                // information frame carrying both sequence numbers, or an RR that
                                // acknowledges the frames received and asks for more.
                                if (sds == "ready" && data.Count > 0)
                                {
                                    lastSendFrameType = FrameType.I;
                                    SendIFrame(nsl_received_by_device, nrl_received_frames, data.Take(MaxDataLengthForIFrame).ToList());
                                }
                                else
                                {
                                    lastSendFrameType = FrameType.S_RR;
                                    SendSFrame(FrameType.S_RR, nrl_received_frames);
                                }
                            }
                        }
                    }

                    if (GlobalGalviren.DebugModeParams.GetValueBoolean("EFoxRS232Test"))
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("type:{2},received:{1},received by device:{0}", nsl_received_by_device, nrl_received_frames, lastReceivedFrame != null ? lastReceivedFrame.Type.ToString() : ""));
                    }

                    // Up to four reads per pass: each failure sends RR with the current N(R) so
                    // the device repeats its frame, and the fourth failure throws the first error.
                    int receiveAttempts = 0;
                    ElfpSerialPort.FrameNotReceivedException errors = null;
                    while (true)
                    {
                        try
                        {
                            lastReceivedFrame = ReceiveFrameRS232();
                        }
                        catch (ElfpSerialPort.FrameNotReceivedException ex)
                        {
                            if (errors == null)
                            {
                                errors = ex;
                            }
                            receiveAttempts++;
                            if (receiveAttempts > 3)
                                throw errors;

                            lastSendFrameType = FrameType.S_RR;
                            SendSFrame(FrameType.S_RR, nrl_received_frames);
                            continue;
                        }

                        break;
                    }


                } while (!sessionIsOut);

                // Only now do the collected bytes become visible to ReadLine.
                InputBuffer.AddRange(receivedBuffer);
            }
        }

        /// <summary>
        /// Sends an unnumbered frame holding only address and control byte. A DISC first resets all
        /// link state, including firstFrame and lastSendFrameType, so the next pass of Write sends
        /// SNRM whatever the device replies.
        /// </summary>
        private void SendUFrame(FrameType type)
        {
            Frame u = new Frame();
            u.DST = Config.LinkedNo;
            u.CTRL = (int)type;

            if (type == FrameType.U_DISC)
            {
                ResetLocalState();
            }

            SendFrame(u);
        }

        private void SendIFrame(int Ns, int Nr, List<byte> data)
        {
            Frame i = new Frame();
            i.DST = Config.LinkedNo;
            i.CTRL = (int)FrameType.I | (Nr << 5) | (Ns << 1);
            i.DATA = data;

            SendFrame(i);
        }
        /// <summary>
        /// Control byte is the RR or RNR code with N(R) in bits 5-7, so RR with N(R) 3 is 17 | 96 =
        /// 113.
        /// </summary>
        private void SendSFrame(FrameType type, int Nr)
        {

            Frame rr = new Frame();
            rr.DST = Config.LinkedNo;
            rr.CTRL = (int)type | (Nr << 5);

            SendFrame(rr);
        }

        /// <summary>
        /// Frame.GetFrame supplies the escaped bytes with start byte and checksum. TCP uses the
        /// same one-reconnect-and-retry pattern as Write; the other modes write to the serial port
        /// and log the bytes when the debug setting is on.
        /// </summary>
        private void SendFrame(Frame f)
        {
            List<byte> buffer = f.GetFrame();
            if (commType == ElfpConnType.TCPIP)
            {
                try
                {
                    Stream.Write(buffer.ToArray(), 0, buffer.Count);
                    if (!IsOpenTCP)
                    {
                        throw new ElfpCommunicationException(Resources.FPro_CommNotConnection, System.Diagnostics.TraceEventType.Error) { ErrorCode = 800 };
                    }
                }
                catch (Exception)
                {
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Stream closed, trying reconnect"));
                    }
                    CloseTCP();
                    OpenTCP();
                    Stream.Write(buffer.ToArray(), 0, buffer.Count);
                }
            }
            else
            {
                if (GlobalGalviren.DebugModeParams.GetValueBoolean("EFoxRS232Test"))
                {
                    GlobalGalviren.ServerManager.LogAction("WriteFrame: " + GlobalGalviren.Join(buffer.ToList().Select(x => string.Format("{0}({1:x2})({2})", x.ToString("000"), x, x > 32 ? (((char)x).ToString()) : "")).ToList(), " "));
                }

                SerialPort.Write(buffer.ToArray(), 0, buffer.Count);
            }
        }

        /// <summary>
        /// Reads one frame from the serial port and checks its checksum. Read timeouts and checksum
        /// mismatches leave as FrameNotReceivedException with the skipped-byte count, which Write's
        /// receive loop retries; other exceptions, such as the MessageException from Frame.Type for
        /// an unknown control byte, pass through unchanged.
        /// </summary>
        private Frame ReceiveFrameRS232()
        {
            try
            {
                List<int> readedData = new List<int>();

                int oneCharFromStart, twoCharFromStart;

                // Skips bytes until 170 is followed by 1, the source address this side puts on its
                // own frames, counting each skipped byte. When 170 is followed by another value,
                // that value is skipped too and the hunt goes on from the next byte.
                do
                {
                    oneCharFromStart = SerialPort.ReadByte();
                    if (oneCharFromStart != 170)
                    {
                        DiscardedReceivedBytesCount++;
                        continue;
                    }

                    twoCharFromStart = SerialPort.ReadByte();
                    if (twoCharFromStart == 1)
                        break;
                    else
                        DiscardedReceivedBytesCount++;

                } while (true);


                readedData.Add(oneCharFromStart);
                readedData.Add(twoCharFromStart);

                //2 char
                readedData.AddRange(SerialPort.ReadBytes(2));

                // A 170 in the source address or control byte arrives doubled, so one more byte is
                // read, and the control byte is taken from the last byte read.
                if (readedData[2] == 170)
                {
                    readedData.Add(SerialPort.ReadByte());
                }

                if (readedData[3] == 170)
                {
                    readedData.Add(SerialPort.ReadByte());
                }



                Frame resposnse = new Frame();
                resposnse.STB = readedData[0];
                resposnse.DST = readedData[1];
                resposnse.SRC = readedData[2];
                resposnse.CTRL = readedData.Last();

                // Only information frames carry a length byte, which counts itself plus the
                // payload, so LEN - 1 payload bytes follow; LEN 5 means 4 data bytes. Payload
                // bytes are kept as read.
                if (resposnse.Type == FrameType.I)
                {
                    readedData.Add(SerialPort.ReadByte());

                    int numOfBytes = readedData[readedData.Count - 1];
                    var addDataBytes = SerialPort.ReadBytes(numOfBytes - 1);
                    resposnse.DATA = addDataBytes.Select(x => (byte)x).ToList();
                    readedData.AddRange(addDataBytes);
                }

                // Two checksum bytes, low byte first; either may be 170 and then arrives doubled,
                // so an extra byte is read after it. Bytes 170, 170, 7 give the checksum 170, 7.
                readedData.AddRange(SerialPort.ReadBytes(2));

                int oneCharFromEnd = readedData[readedData.Count - 2];
                if (oneCharFromEnd == 170)
                {
                    readedData.Add(SerialPort.ReadByte());
                }

                int twoCharFromEnd = readedData.Last();
                if (twoCharFromEnd == 170)
                {
                    readedData.Add(SerialPort.ReadByte());
                }

                resposnse.FCS = new List<byte> { (byte)oneCharFromEnd, (byte)twoCharFromEnd };

                resposnse.ReadedData = readedData;

                // The checksum is recomputed from the fields just parsed, escaped again as when
                // sent, and compared byte by byte.
                var myFCS = resposnse.GetFCS();
                if (myFCS[0] != resposnse.FCS[0] || myFCS[1] != resposnse.FCS[1])
                {
                    throw new FrameCSCException("EFox neodpovedal správne. Kontrolná suma sa nezhoduje.", System.Diagnostics.TraceEventType.Error, new MessageException(string.Format("Kontrlná suma sa nezhoduje. Zo zariadenia prišlo {1} a {3} a malo by prísť {0} a {2}. Dáta: {4}", myFCS[0], resposnse.FCS[0], myFCS[1], resposnse.FCS[1], GlobalGalviren.Join(readedData.ToList().Select(x => string.Format("{0}({1:x2})({2})", x.ToString("000"), x, x > 32 ? (((char)x).ToString()) : "")).ToList(), " ")), new object[0]));
                }

                if (GlobalGalviren.DebugModeParams.GetValueBoolean("EFoxRS232Test"))
                {
                    GlobalGalviren.ServerManager.LogAction("ReceiveFrame: " + GlobalGalviren.Join(readedData.Select(x => string.Format("{0}({1:x2})({2})", x.ToString("000"), x, x > 32 ? (((char)x).ToString()) : "")).ToList(), " "));
                }

                return resposnse;
            }
            catch (GalvirenSerialPort.ReadBytesTimeoutException ex)
            {
                throw new FrameNotReceivedException(ex.Message, System.Diagnostics.TraceEventType.Error, ex, "Zahodenych bytov: " + DiscardedReceivedBytesCount);
            }
            catch (FrameCSCException ex1)
            {
                throw new FrameNotReceivedException(ex1.Message, System.Diagnostics.TraceEventType.Error, ex1, "Zahodenych bytov: " + DiscardedReceivedBytesCount);
            }
            catch (TimeoutException ex2)
            {
                throw new FrameNotReceivedException("EFox neodpovedal do stanoveného času.", System.Diagnostics.TraceEventType.Error, ex2, "Zahodenych bytov: " + DiscardedReceivedBytesCount);
            }
        }


        /// <summary>
        /// Returns one line decoded with code page 1250. TCP reads from the socket and USB uses the
        /// serial port's own ReadLine; the framed mode takes only from InputBuffer what Write
        /// collected and returns null when no complete line is there.
        /// </summary>
        public string ReadLine()
        {
            byte LF = 10; //ASCII LineFeed

            if (commType == ElfpConnType.TCPIP)
            {
                byte[] dataBuffer = new byte[260];
                List<byte> data = new List<byte>();
                // Reads chunks of up to 260 bytes while more data is available, and stops at a
                // line feed found past the first position, keeping only the bytes before it.
                do
                {
                    // Waits for data up to the client's ReceiveTimeout, which ReadTimeout set from
                    // Config.DotReadTimeout.
                    int length = Stream.Read(dataBuffer, 0, dataBuffer.Length);
                    if (length > 0)
                    {
                        data.AddRange(dataBuffer.Take(length));
                        int index = data.IndexOf(LF);
                        if (index > 0)
                        {
                            data = data.Take(index).ToList();
                            break;
                        }
                    }
                }
                while (Stream.DataAvailable);

                return System.Text.Encoding.GetEncoding(1250).GetString(data.ToArray(), 0, data.Count);
            }
            else if (commType == ElfpConnType.USB)
            {
                return SerialPort.ReadLine();
            }
            if (!InputBuffer.Contains(LF))
            {
                return null;
            }
            // A buffer 'A', 'B', LF, 'C' gives "AB" and leaves 'C'; the line feed is removed
            // together with the line.
            List<byte> line = InputBuffer.TakeWhile(x => x != LF).ToList();

            InputBuffer.RemoveRange(0, line.Count + 1);

            return System.Text.Encoding.GetEncoding(1250).GetString(line.ToArray());
        }

        /// <summary>
        /// Checks more than Connected: the socket must be writable and not in error, and a
        /// zero-byte Peek means the peer has closed. The Peek is made only when the socket is
        /// readable, so it does not wait for data.
        /// </summary>
        public bool IsOpenTCP
        {
            get
            {
                // Reading TcpClient creates a new unconnected client when none exists, so this
                // then returns false.
                if (!TcpClient.Connected) return false;
                if (!TcpClient.Client.Connected)
                {
                    return false;
                }
                if (TcpClient.Client.Poll(0, SelectMode.SelectWrite) && !TcpClient.Client.Poll(0, SelectMode.SelectError))
                {
                    byte[] buff = new byte[1];
                    if (TcpClient.Client.Poll(0, SelectMode.SelectRead) && TcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no serial port was ever created, so it does not start the port search;
        /// otherwise it drops unread serial input and every framed byte not yet read by ReadLine.
        /// </summary>
        public void DiscardInBuffer()
        {
            if (serialPort == null)
                return;

            SerialPort.DiscardInBuffer();
            InputBuffer = new List<byte>();
        }

        /// <summary>
        /// TCP connections are opened only by OpenTCP; in the serial modes the first use also
        /// builds and clears the port.
        /// </summary>
        public void Open()
        {
            if (commType != ElfpConnType.TCPIP)
            {
                SerialPort.OpenPort();
            }
        }
        /// <summary>
        /// Unlike Open, opens the serial port in every mode and first empties InputBuffer.
        /// </summary>
        public void OpenPort()
        {
            InputBuffer = new List<byte>();
            SerialPort.OpenPort();
        }

        /// <summary>
        /// Serial ports are closed only when open; TCP closes the socket and stream and discards
        /// the client.
        /// </summary>
        public void Close()
        {
            if (commType == ElfpConnType.TCPIP)
            {
                CloseTCP();
            }
            else
            {
                if (!IsOpen)
                    return;

                SerialPort.ClosePort();
            }
        }

        private void CloseTCP()
        {
            if (tcpClient != null)
            {
                // Setting TcpClient to null also closes the stream, so the next use of TcpClient
                // or Stream starts over with a new client.
                TcpClient.Close();
                TcpClient = null;
                if (GlobalGalviren.IsDebugMode)
                {
                    GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication closed"));
                }
            }
            else
            {
                if (GlobalGalviren.IsDebugMode)
                {
                    GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication object not exist"));
                }
            }
        }

        /// <summary>
        /// Both overloads skip a port never created and empty InputBuffer after closing; the second
        /// passes its flag on to the serial port's ClosePort.
        /// </summary>
        public void ClosePort()
        {
            if (serialPort == null)
                return;
            SerialPort.ClosePort();
            InputBuffer = new List<byte>();
        }
        public void ClosePort(bool controlKeepOpenSettings)
        {
            if (serialPort == null)
                return;
            SerialPort.ClosePort(controlKeepOpenSettings);
            InputBuffer = new List<byte>();
        }

        public bool IsOpen
        {
            get
            {
                // TCP always reports true here; IsOpenTCP tests the socket itself.
                if (commType == ElfpConnType.TCPIP)
                {
                    return true;
                }
                else
                {
                    return serialPort != null && SerialPort.IsOpen;
                }
            }
        }

        /// <summary>
        /// Write-only. The framed mode ignores it, so its 500 ms timeout comes only from the
        /// SerialPort getter; in TCP mode the value becomes the client's ReceiveTimeout in
        /// milliseconds.
        /// </summary>
        public int ReadTimeout
        {
            set
            {
                if (commType == ElfpConnType.TCPIP)
                {
                    TcpClient.ReceiveTimeout = value;
                }
                else if (commType == ElfpConnType.USB)
                {
                    SerialPort.ReadTimeout = value;
                }
            }
        }

        /// <summary>
        /// Opens the port only to drop pending input and closes it again; TCP has nothing to clear
        /// here.
        /// </summary>
        private void ComClearButffer()
        {
            if (commType == ElfpConnType.TCPIP) return;
            SerialPort.OpenPort();
            SerialPort.DiscardInBuffer();
            SerialPort.ClosePort();
        }

        /// <summary>
        /// Connects the client to Config.IpAddress and Config.TcpPort. A missing address or
        /// non-positive port fails at once with codes 700 and 701, and host-not-found or a timeout
        /// fails with 702. Refused connections are retried every 500 ms for 10 s, after which 705
        /// reports the device as occupied; other socket errors propagate.
        /// </summary>
        public void OpenTCP()
        {
            if (string.IsNullOrEmpty(Config.IpAddress))
            {
                throw new ElfpCommunicationException(Resources.FPro_CommNotIP, System.Diagnostics.TraceEventType.Error) { ErrorCode = 700 };
            }
            if (Config.TcpPort <= 0)
            {
                throw new ElfpCommunicationException(Resources.FPro_CommNotPort, System.Diagnostics.TraceEventType.Error) { ErrorCode = 701 };
            }

            bool isconnected = false;
            bool isOccupied = false;
            DateTime startConnecting = DateTime.Now;
            do
            {
                try
                {
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Connecting to {0}:{1}", Config.IpAddress, Config.TcpPort));
                    }

                    TcpClient.Connect(Config.IpAddress, Config.TcpPort);
                    if (GlobalGalviren.IsDebugMode)
                    {
                        GlobalGalviren.ServerManager.LogAction(string.Format("TCPIP: Comunication IsConnected"));
                    }
                    isconnected = true;
                    isOccupied = false;
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.HostNotFound)
                    {
                        throw new ElfpCommunicationException(string.Format(Resources.FPro_CommIPNotFound, Config.IpAddress, Config.TcpPort), System.Diagnostics.TraceEventType.Error) { ErrorCode = 702 };
                    }
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        throw new ElfpCommunicationException(string.Format(Resources.FPro_CommCantConnect, Config.IpAddress, Config.TcpPort), System.Diagnostics.TraceEventType.Error) { ErrorCode = 702 };
                    }
                    if (ex.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        isOccupied = true;
                        GlobalGalviren.ServerManager.LogAction(string.Format(Resources.FPro_CommDeviceOccupied));
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    if (ex.SocketErrorCode != SocketError.IsConnected)
                    {
                        throw;
                    }
                }
                break;
            }
            while (startConnecting.AddSeconds(10) > DateTime.Now);

            // The device was still refusing when the 10 s ran out.
            if (isOccupied)
            {
                throw new ElfpCommunicationException(Resources.FPro_CommDeviceOccupiedTimeout, System.Diagnostics.TraceEventType.Error) { ErrorCode = 705 };
            }

            if (!isconnected)
            {
                throw new ElfpCommunicationException(string.Format(Resources.FPro_CommCantConnect, Config.IpAddress, Config.TcpPort), System.Diagnostics.TraceEventType.Error) { ErrorCode = 702 };
            }
        }

        /// <summary>
        /// Raised by ReceiveFrameRS232 on a checksum mismatch and turned there into
        /// FrameNotReceivedException; its constructors only pass their arguments to
        /// MessageException.
        /// </summary>
        [Serializable]
        public class FrameCSCException : MessageException
        {
            public FrameCSCException()
            {
            }

            public FrameCSCException(string message)
                : base(message)
            {
            }

            public FrameCSCException(string message, Exception inner)
                : base(message, inner)
            {
            }

            protected FrameCSCException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            public FrameCSCException(string message, System.Diagnostics.TraceEventType type, Exception inner, params object[] customData)
                : base(message, type, inner, customData)
            {
            }
        }

        /// <summary>
        /// The error Write's receive loop retries; raised for read timeouts and checksum
        /// mismatches, with the skipped-byte count as custom data.
        /// </summary>
        [Serializable]
        public class FrameNotReceivedException : MessageException
        {
            public FrameNotReceivedException()
            {
            }

            public FrameNotReceivedException(string message)
                : base(message)
            {
            }

            public FrameNotReceivedException(string message, Exception inner)
                : base(message, inner)
            {
            }

            protected FrameNotReceivedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
                : base(info, context)
            {
            }

            public FrameNotReceivedException(string message, System.Diagnostics.TraceEventType type, Exception inner, params object[] customData)
                : base(message, type, inner, customData)
            {
            }
        }

        enum FrameType : int
        {
            None = 0,
            U_SNRM = 147,
            U_DISC = 83,
            U_UA = 115,
            U_FRMR = 151,
            S_RR = 17,
            S_RNR = 21,
            S_Nr_Mask = 224,
            I = 16,
            I_Ns_Mask = 14,
            I_Nr_Mask = 224
        }

        class Frame
        {
            public int? STB { get; set; }
            public int? DST { get; set; }
            public int? SRC { get; set; }
            private FrameType? type = null;
            public int? CTRL { get; set; }
            public List<byte> DATA { get; set; }
            public FrameType Type
            {
                get
                {
                    // The decoded type is cached after the first successful read; a missing or
                    // unknown control byte throws on every read.
                    if (type != null)
                        return type.Value;
                    if (CTRL == null)
                    {
                        throw new MessageException("EFox neodpovedal správne.", System.Diagnostics.TraceEventType.Error, new MessageException("CTRL je null."));
                    }

                    // Exact unnumbered codes are checked first, then the low five bits against RNR
                    // and RR, then bits 0 and 4 against I; 113 & 31 = 17 gives RR, and 116 & 17 =
                    // 16 gives I.
                    switch (CTRL)
                    {
                        case ((int)FrameType.U_SNRM):
                        case ((int)FrameType.U_UA):
                        case ((int)FrameType.U_FRMR):
                        case ((int)FrameType.U_DISC):
                            type = (FrameType)CTRL;
                            break;
                        default:
                            if (((int)CTRL & ~(int)FrameType.S_Nr_Mask) == (int)FrameType.S_RNR)
                            {
                                type = FrameType.S_RNR;
                            }
                            else if (((int)CTRL & ~(int)FrameType.S_Nr_Mask) == (int)FrameType.S_RR)
                            {
                                type = FrameType.S_RR;
                            }
                            else if (((int)CTRL & ~((int)FrameType.I_Nr_Mask | (int)FrameType.I_Ns_Mask)) == (int)FrameType.I)
                            {
                                type = FrameType.I;
                            }
                            break;
                    }

                    if (type != null)
                    {
                        return type.Value;
                    }
                    throw new MessageException("EFox neodpovedal správne.", System.Diagnostics.TraceEventType.Error, new MessageException("CTRL je neznáme: " + CTRL));
                }
            }

            public int I_Ns
            {
                get
                {
                    if (Type == FrameType.I)
                    {
                        return (((int)CTRL & (int)FrameType.I_Ns_Mask) >> 1);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            public int I_Nr
            {
                get
                {
                    if (Type == FrameType.I)
                    {
                        return (((int)CTRL & (int)FrameType.I_Nr_Mask) >> 5);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            public int S_Nr
            {
                get
                {
                    if (Type == FrameType.S_RNR || Type == FrameType.S_RR)
                    {
                        return (((int)CTRL & (int)FrameType.I_Nr_Mask) >> 5);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            /// <summary>
            /// N(R) from bits 5-7 for I, RR and RNR alike, which is what Write compares with nsl; 0
            /// for unnumbered frames.
            /// </summary>
            public int I_S_Nr
            {
                get
                {
                    if (Type == FrameType.I || Type == FrameType.S_RNR || Type == FrameType.S_RR)
                    {
                        return (((int)CTRL & (int)FrameType.I_Nr_Mask) >> 5);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            private List<byte> fcs = null;
            /// <summary>
            /// Computed on first read for frames being sent; ReceiveFrameRS232 sets it to the
            /// received bytes so that GetFCS can be compared with it.
            /// </summary>
            public List<byte> FCS
            {
                get
                {
                    if (fcs == null)
                    {
                        fcs = GetFCS();
                    }
                    return fcs;
                }
                set
                {
                    fcs = value;
                }
            }

            /// <summary>
            /// CRC-16 over the escaped destination-to-payload bytes without the start byte:
            /// polynomial 0x1021, initial value 0, each byte fed in from its top bit. The result
            /// comes back low byte first.
            /// </summary>
            public List<byte> GetFCS()
            {
                List<byte> theFrame = GetFrame(true);

                ushort i, j;

                ushort crc, tmp;

                ushort crc_tabccitt = 0x1021;



                crc = 0;

                for (i = 0; i < theFrame.Count; i++)

                {

                    // Each byte is moved to the high half so that its bits meet the top bit of
                    // crc, one per step from bit 7 down.
                    tmp = theFrame[i];

                    tmp = (ushort)(tmp << 8);

                    for (j = 0; j < 8; j++)
                    {

                        if (((crc ^ tmp) & 0x8000) != 0)
                            crc = (ushort)((ushort)(crc << 1) ^ crc_tabccitt);
                        else
                            crc = (ushort)(crc << 1);

                        tmp = (ushort)(tmp << 1);

                    }

                }
                // The checksum bytes are returned as computed; a 170 among them is doubled by
                // GetFrame when the frame is sent.
                return new List<byte> { (byte)(crc % 256), (byte)(crc / 256) };
            }

            /// <summary>
            /// The bytes to write: the escaped body with start byte and checksum.
            /// </summary>
            public List<byte> GetFrame()
            {
                return GetFrame(false);
            }
            /// <summary>
            /// With forFCSCounting the result is only the escaped body the checksum covers. Missing
            /// fields default to destination 2, source 1 and control 0x93, the SNRM code; a length
            /// byte of payload count + 1 goes before any payload.
            /// </summary>
            private List<byte> GetFrame(bool forFCSCounting)
            {
                List<byte> theFrame = new List<byte>();
                theFrame.Add((byte)(DST ?? 2));
                theFrame.Add((byte)(SRC ?? 1));
                theFrame.Add((byte)(CTRL ?? 0x93));

                if (DATA != null)
                {
                    theFrame.Add((byte)(DATA.Count + 1));
                    theFrame.AddRange(DATA);
                }

                //Doplnovanie bytu na 170
                for (int i = 0; i < theFrame.Count; i++)
                {
                    // Each 170 gets a copy inserted before it and i skips the pair, so 2, 1, 170
                    // becomes 2, 1, 170, 170.
                    if (theFrame[i] == 170)
                    {
                        theFrame.Insert(i, 170);
                        i++;
                    }
                }

                if (!forFCSCounting)
                {
                    // The start byte is added after escaping, so it is never doubled; a 170 in
                    // the FCS is doubled as it is added.
                    theFrame.Insert(0, (byte)(STB ?? 170));
                    foreach (byte fcsByte in FCS)
                    {
                        theFrame.Add(fcsByte);
                        if (fcsByte == 170)
                            theFrame.Add(170);
                    }
                }

                return theFrame;
            }

            /// <summary>
            /// Raw bytes of a received frame as read, with the doubled 170s kept.
            /// </summary>
            public List<int> ReadedData { get; set; }
        }
    }
}
