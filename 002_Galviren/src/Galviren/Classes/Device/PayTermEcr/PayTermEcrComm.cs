/*
 * Frames, sends and receives messages to a payment terminal over either a TCP link or a serial
 * port, chosen by the config's communication type. SendPacket builds outgoing data as STX, body,
 * ETX and an XOR checksum, and SendData writes it. ReceiveData reads a reply and returns either a
 * lone ACK or NAK character or the decoded frame body, which ReadBool, ReadByte, CheckOK and
 * ReceivePars then interpret. The TCP client, its stream and the serial port are created lazily by
 * their properties and shared across calls; CloseTCP drops the client so the next access builds a
 * fresh one. Device error codes and link failures come out as PayTermEcrCommunicationException
 * with an ErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Galviren;
using Galviren.Classes.Device.PayTermEcr;
using System.IO.Ports;

namespace Galviren.Classes.Device.PayTermEcr
{
    /// <summary>
    /// Keeps the class hidden from COM clients.
    /// </summary>
    [ComVisible(false)]
    internal class PayTermEcrComm
    {
        /// <summary>
        /// True only for the TB bank communication type; ReceiveData then answers every complete
        /// frame with an ACK.
        /// </summary>
        private bool sendAnswerACK;
        /// <summary>
        /// Backing field for the lazy TcpClient property; null means the next access creates a new
        /// client.
        /// </summary>
        private TcpClient tcpClient = null;
        /// <summary>
        /// Backing field for the lazy Stream property; it is closed and cleared whenever the client
        /// is replaced.
        /// </summary>
        private NetworkStream stream = null;
        private GalvirenSerialPort serialPort;
        private int? serialPortNumber;
        private const int StartChar = 1;
        private const byte EOT = 0x04;
        private const byte ENQ = 0x05;
        private const byte ACK = 0x06;
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte NAK = 0x15;
        /// <summary>
        /// Windows code page 1250, used to encode outgoing text and decode frame bodies on both
        /// links.
        /// </summary>
        Encoding encoding = Encoding.GetEncoding(1250);

        public PayTermEcrComm(ConfigPayTermEcr config)
        {
            Config = config;
            // Only the bank communication type decides whether received frames are acknowledged;
            // the link type plays no part.
            sendAnswerACK = Config.BankCommType == Classes.Device.PayTermEcr.PtcBankCommType.TB;
        }

        private System.Net.Sockets.TcpClient TcpClient
        {
            get
            {
                if (tcpClient == null)
                {
                    // Creates a client that is not yet connected; OpenTCP connects it. The 1000 ms
                    // receive timeout set next is overwritten at once by the ReadTimeout setter,
                    // which applies Config.ReadTimeout to this same client.
                    tcpClient = new System.Net.Sockets.TcpClient();
                    tcpClient.SendTimeout = 5000;
                    tcpClient.ReceiveTimeout = 1000;
                    // tcpClient is already assigned here, so the ReadTimeout setter reaches this
                    // new client instead of re-entering creation.
                    ReadTimeout = Config.ReadTimeout;
                    // Closes any stream left from an earlier client and clears it, so the next
                    // Stream access takes the new client's stream.
                    Stream = null;
                }
                return tcpClient;
            }
            set
            {
                tcpClient = value;
                // Setting null (as CloseTCP does) also closes the stream, and the next getter call
                // then builds a new client.
                Stream = null;
            }
        }

        private NetworkStream Stream
        {
            get
            {
                if (stream == null)
                {
                    // GetStream needs a connected client, so OpenTCP must have succeeded before
                    // the first read or write.
                    stream = TcpClient.GetStream();
                }

                return stream;
            }
            set
            {
                if (stream != null)
                    stream.Close();
                stream = value;
            }
        }

        private GalvirenSerialPort SerialPort
        {
            get 
            {
                if (serialPort == null)
                {
                    // The port name is built from Config.Port, for example port 3 gives "COM3",
                    // with 8 data bits, no parity and one stop bit.
                    serialPort = new GalvirenSerialPort("COM" + SerialPortNumber.ToString(), Config.Speed, Parity.None, 8, StopBits.One);
                    serialPort.Handshake = Handshake.None;
                    serialPort.DtrEnable = true;
                    serialPort.Encoding = this.encoding;
                    serialPort.SerialPort.WriteTimeout = 5000;
                    // Runs after serialPort is assigned, so the setter's SerialPort access returns
                    // this instance.
                    ReadTimeout = Config.ReadTimeout;
                    try
                    {
                        // Opens the port once to drop stale input; a failure is only reported, and
                        // the finally block closes the port again, so creation never leaves it
                        // open.
                        ComClearButffer();
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex);
                    }
                    finally
                    {
                        serialPort.ClosePort(false);
                    }
                }
                return serialPort;
            }
            set { serialPort = value; }
        }

        private PtcCommType commType { get { return Config.CommunicationType; } }

        /// <summary>
        /// Reads always come from Config.Port; the setter stores into a separate field that the
        /// getter does not read.
        /// </summary>
        public int SerialPortNumber
        {
            get { return Config.Port; }
            set { serialPortNumber = value; }
        }

        /// <summary>
        /// vycisti buffer pri INIT_ECR_COM
        /// </summary>
        private void ComClearButffer()
        {
            // Only the serial link has an input buffer to clear, so TCP returns at once.
            if (commType == PtcCommType.TCPIP)
                return;

            SerialPort.OpenPort();
            SerialPort.DiscardInBuffer();
            SerialPort.ClosePort();
        }

        /// <summary>
        /// ziskava a nastavuje config pre komunikaciu
        /// </summary>
        public ConfigPayTermEcr Config { get; set; }

        /// <summary>
        /// cita odpoved v tvare bool, true, ak je odpoved ACK(06), false, ak je odpoved NAK(21). Ak neprisla ani jedna z odpovedi, vyhodi exception
        /// </summary>
        public bool ReadBool()
        {
            // Only the last character counts, so a reply ending in ACK is success. Any other final
            // byte goes to ThrowEx; NAK (0x15, 21) gives the "busy" message with ErrorCode 21.
            var par = (byte)ReceiveData().Last();
            if (par == ACK)
                return true;

            ThrowEx((int)par);
            return false;
        }

        /// <summary>
        /// cita odpoved v byte tvare
        /// </summary>
        public int ReadByte()
        {
            // Returns the first character's code, for example 6 when the reply was a lone ACK.
            return ReceiveData().First();
        }

        /// <summary>
        /// kontroluje, ci sa v odpovedi nasiel znak ACK. Vstupny parameter je odpoved ako string
        /// </summary>
        public bool CheckOK(string item)
        {
            // Same rule as ReadBool but applied to a reply the caller already has; ThrowEx throws
            // for any last character other than ACK.
            char ch = item.Last();
            if (ch == ACK)
                return true;

            ThrowEx(ch);
            return false;
        }

        /// <summary>
        /// kontroluje, ci sa v odpovedi nasiel znak ACK. Vstupny parameter je odpoved ako byte[]
        /// </summary>
        public bool CheckOK(byte[] item)
        {
            // Byte-array form of the same check: last byte ACK means true, anything else throws
            // with that byte as ErrorCode.
            byte result = item.Last();
            if (result == ACK)
                return true;

            ThrowEx((int)result);
            return false;
        }

        /// <summary>
        /// Cita paramentre z odpovede na prikaz
        /// </summary>
        /// <param name="separator">oddelovac paramentrov</param>
        public string[] ReceivePars(char separator, int count)
        {
            // Splitting a lone ACK or NAK reply yields one part, which the branch below treats as
            // a status code.
            var data = ReceiveData().Split(separator);
            if (data.Length < count)
            {
                // A single part with too few expected means the device sent a status instead of
                // parameters. Its first character becomes the code, for example NAK gives 21, and
                // an empty reply gives '\0' and so code 0, "unknown error".
                if (data.Length == 1)
                {
                    var ch = (byte)data.First().FirstOrDefault();
                    ThrowEx(ch);
                }
                else
                    throw new MessageException($"FP neodpovedalo požadovaným počtom parametrov. Požadovaný počet parameterov: {count}, odpoveď FP: {string.Join(",", data)}.");
            }
            return data;
        }


        /// <summary>
        /// cita data v tvare stringu
        /// </summary>
        /// <param name="readTimeout">hodnota timeoutu u metody Read</param>
        public string ReceiveData(int readTimeout = 0)
        {
            // Times the whole wait; the time is logged in debug mode by the outer finally.
            Stopwatch stopWatch = Stopwatch.StartNew();
            StringBuilder answer = new StringBuilder();

            int data = 0;
            var crc = 0;
            try
            {
                if (commType == PtcCommType.TCPIP)
                {
                    // A readTimeout above 0 applies only to this call and is restored in the
                    // finally block; 0 keeps the current timeout.
                    var readTimeoutOld = Stream.ReadTimeout;
                    if (readTimeout > 0)
                        Stream.ReadTimeout = readTimeout;

                    if (!Stream.CanRead)
                        throw new PayTermEcrCommunicationException("TCPIP: Nie je možné čítať údaje.", TraceEventType.Error) { ErrorCode = 900 };

                    try
                    {
                        // The first byte decides the reply type: a lone ACK or NAK, ENQ, or STX
                        // opening a frame.
                        data = Stream.ReadByte();

                        // The device may send ENQ first; it is answered with ACK and the byte
                        // after it is read as the real start.
                        if (data == ENQ)
                        {
                            SendData(new byte[] { ACK });
                            data = Stream.ReadByte();
                        }

                        // A lone ACK or NAK comes back as a one-character string, which ReadBool
                        // and CheckOK test by its last character.
                        if (data == ACK || data == NAK)
                            return ((char)data).ToString();
                        
                        if (data != STX)
                            throw new PayTermEcrCommunicationException("Zariadenie neodpovedalo správny formát údajov.", TraceEventType.Error) { ErrorCode = 905 };

                        // Reads arrive in chunks of up to 260 bytes and are collected, so an ETX
                        // split across reads is still found in the joined list.
                        byte[] recBuffer = new byte[260];
                        var allData = new List<byte>();
                        int bytes;
                        do
                        {
                            // Each Read waits up to the stream's read timeout; a return of 0 means
                            // the peer closed the link and ends the loop.
                            bytes = Stream.Read(recBuffer, 0, recBuffer.Length);
                            if (bytes > 0)
                            {
                                allData.AddRange(recBuffer.Take(bytes));
                                var etxPos = allData.IndexOf(ETX);
                                // The test is > 0, not >= 0, because STX was already consumed, so
                                // ETX at index 0 would mean an empty body, which does not end the
                                // read. Reading goes on until ETX comes, each read waiting up to
                                // ReadTimeout.
                                if (etxPos > 0)
                                {
                                    // The byte after ETX is the checksum. If it has not arrived in
                                    // this read, it is read next. Bytes after the checksum are dropped.
                                    crc = etxPos + 1 < allData.Count ? allData.Skip(etxPos + 1).Take(1).FirstOrDefault() : Stream.ReadByte();
                                    // Keeps the body plus ETX, with STX already consumed, which is
                                    // exactly the range GetCRC covers.
                                    allData = allData.Take(etxPos + 1).ToList();
                                    if (sendAnswerACK)
                                        SendData(new byte[] { ACK });
                                    break;
                                }
                            }
                        } while (bytes > 0);

                        // A checksum byte of 0 (or -1, the link closed before it) is not checked,
                        // so a frame whose real XOR is 0 is never checked. The XOR runs over the
                        // body plus ETX, which matches how SendPacket builds it.
                        if (crc > 0 && crc != GetCRC(allData.ToArray(), allData.Count))
                        {
                            throw new PayTermEcrCommunicationException("Zariadenie neodpovedá správne. Nesprávne CRC. Pravedepodobne vzniká rušenie na spojení so zariadením.", TraceEventType.Error) { ErrorCode = 902 };
                        }
                        
                        // Count - 1 drops the trailing ETX. If the link closed before ETX, this
                        // drops the last data byte instead, and an empty list would throw here.
                        return encoding.GetString(allData.ToArray(), 0, allData.Count - 1);
                    }
                    catch (Exception)
                    {
                        // Rethrows unchanged, so a TimeoutException reaches the outer handler and
                        // everything else reaches the caller as it is.
                        throw;
                    }
                    finally
                    {
                        // Restores the caller's timeout even when the read threw, so a one-off
                        // timeout does not stick to the shared stream.
                        if (Stream.ReadTimeout != readTimeoutOld)
                            Stream.ReadTimeout = readTimeoutOld;
                    }
                }

                // The serial path mirrors the TCP path: optional one-off timeout, ENQ handling, a
                // lone ACK or NAK, then a STX frame.
                var serialReadTimeoutOld = SerialPort.ReadTimeout;
                if (readTimeout > 0)
                    SerialPort.ReadTimeout = readTimeout;

                try
                {
                    // Each single-byte read waits up to the port's read timeout; a timeout there
                    // becomes the "device not responding" message at the outer catch.
                    data = SerialPort.ReadByte();
                    if (data == ENQ)
                    {
                        SendData(new byte[] { ACK });
                        data = SerialPort.ReadByte();
                    }

                    if (data == ACK || data == NAK)
                        return ((char)data).ToString();
                    
                    if (data != STX)
                        throw new PayTermEcrCommunicationException("Zariadenie neodpovedalo správny formát údajov.", TraceEventType.Error) { ErrorCode = 905 };

                    List<byte> allData = new List<byte>();
                    // Unlike the TCP loop there is no end-of-stream signal, so this loop ends only
                    // at ETX or when a read throws.
                    do
                    {
                        // BytesToRead can be 0 right after STX, so at least one byte is read,
                        // waiting up to ReadTimeout, until ETX has come.
                        List<int> data2 = SerialPort.ReadBytes(Math.Max(SerialPort.BytesToRead, 1));
                        if (data2.Count > 0)
                        {
                            allData.AddRange(data2.Select(x => (byte)x));
                            var etxPos = allData.IndexOf(ETX);
                            if (etxPos > 0)
                            {
                                // Same checksum handling as on TCP: take the byte after ETX if it
                                // is buffered, otherwise wait for it.
                                crc = etxPos + 1 < allData.Count ? allData.Skip(etxPos + 1).Take(1).FirstOrDefault() : SerialPort.ReadByte();
                                allData = allData.Take(etxPos + 1).ToList();
                                if (sendAnswerACK)
                                    SendData(new byte[] { ACK });
                                break;
                            }
                        }
                    } while (true);

                    if (crc > 0 && crc != GetCRC(allData.ToArray(), allData.Count))
                    {
                        throw new PayTermEcrCommunicationException("Zariadenie neodpovedá správne. Nesprávne CRC. Pravedepodobne vzniká rušenie na spojení so zariadením.", TraceEventType.Error) { ErrorCode = 902 };
                    }
                    
                    // Decodes the body without ETX using code page 1250; for example STX 0x41 ETX
                    // 0x42 returns "A".
                    return encoding.GetString(allData.ToArray(), 0, allData.Count - 1);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (SerialPort.ReadTimeout != serialReadTimeoutOld)
                        SerialPort.ReadTimeout = serialReadTimeoutOld;
                }
            }
            catch (TimeoutException ex)
            {
                // A timeout on either link becomes a MessageException with the timeout as inner
                // exception; other exceptions reach the caller unchanged.
                throw new MessageException("Zariadenie neodpovedá.", TraceEventType.Error, ex);
            }
            finally
            {
                stopWatch.Stop();
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"Čakanie na odpoveď: {stopWatch.Elapsed.TotalMilliseconds}ms, odpoveď: '{answer?.ToString()}'");
            }
        }

        /// <summary>
        /// posiela prikaz na zariadenie, v parametroch sa mozu posielat bool (true => ascii 1, false = ascii 0) alebo string
        /// </summary>
        public void SendPacket(params object[] args)
        {
            // Null args sends an empty frame: STX, ETX and checksum 0x03, since the XOR over ETX
            // alone is 0x03.
            if (args == null) { args = new object[0]; }
            List<byte> allData = new List<byte>();
            foreach (var item in args)
            {
                // Null items are skipped and add no bytes.
                if (item == null) continue;

                Type type = item.GetType();
                if (type == typeof(bool))
                {
                    // true becomes ASCII '1' (49) and false becomes '0' (48).
                    allData.Add((bool)item ? (byte)49 : (byte)48);
                }
                else if (type == typeof(decimal) || type == typeof(decimal?))
                {
                    // A comma decimal separator becomes a dot, so 12,50 under a comma culture is
                    // sent as "12.50". A boxed decimal? reports decimal from GetType, so the first
                    // test covers it.
                    allData.AddRange(encoding.GetBytes(item.ToString().Replace(",", ".")));
                }
                else if (type == typeof(int[]))
                {
                    var ints = (int[])item;

                    // Each int is cast to a byte and keeps only its low 8 bits, for example 300
                    // becomes 44.
                    allData.AddRange(ints.Select(x => (byte)x));
                }
                else if (type == typeof(byte))
                {
                    allData.Add((byte)item);
                }
                else
                {
                    // Everything else, strings included, is sent as its ToString text in code page
                    // 1250.
                    allData.AddRange(encoding.GetBytes(item.ToString()));
                }

            }
            allData.Add(ETX); //ETX  (0x03)
            // The checksum is taken after ETX is added but before STX is inserted, so it covers
            // body plus ETX, the same range ReceiveData checks. For "A" it is 0x41 XOR 0x03 =
            // 0x42.
            byte crc = GetCRC(allData.ToArray(), allData.Count);
            allData.Insert(0, STX); //STX  (0x02)
            allData.Add(crc);
            // The finished frame is STX, body, ETX, checksum, for example 0x02 0x41 0x03 0x42 for
            // "A".
            SendData(allData.ToArray());
        }

        /// <summary>
        /// posiela data na zariadenie
        /// </summary>
        public void SendData(byte[] data)
        {
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction($"Prikaz: {encoding.GetString(data)}");

            if (commType == PtcCommType.TCPIP)
            {
                try
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Sending data");
                    Stream.Write(data, 0, data.Length);
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Data sent");
                    // The connection is checked after writing. A dead link throws code 800, which
                    // the catch below turns into a reconnect.
                    if (!IsOpenTCP)
                    {
                        throw new PayTermEcrCommunicationException("TCPIP: Nie je spojenie.", TraceEventType.Error) { ErrorCode = 800 };
                    }

                }
                catch (Exception)
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Stream closed, trying reconnect");
                    // Any failure, including the 800 above, drops the client, reconnects and
                    // writes the same bytes once more; if that fails too, the exception reaches
                    // the caller. When the first write did go out but the link check failed, the
                    // bytes are sent a second time on the new link.
                    CloseTCP();
                    OpenTCP();
                    Stream.Write(data, 0, data.Length);
                }
            }
            else
            {
                // Opens the port if needed and clears pending input, so old bytes are not read as
                // the answer to this write; the port is left open afterwards.
                Open();
                SerialPort.DiscardInBuffer();
                WriteBytes(data, 0, data.Length);
            }
        }

        /// <summary>
        /// vrati true ak je otvorene spojenie na zariadenie pokial je TCP komunikacia
        /// </summary>
        public bool IsOpenTCP
        {
            get
            {
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: IsOpen check start");
                // Connected only reflects the last socket operation, so the deeper checks below
                // follow.
                if (!TcpClient.Connected)
                {
                    return false;
                }

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: IsOpen connected");

                if (!TcpClient.Client.Connected)
                {
                    return false;
                }

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: IsOpen clent connected");

                // The socket must be writable and free of errors right now, with zero-wait polls,
                // before the slower read probe runs.
                if (TcpClient.Client.Poll(0, SelectMode.SelectWrite) && !TcpClient.Client.Poll(0, SelectMode.SelectError))
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: IsOpen trying read");
                    var poleCas = TcpClient.ReceiveTimeout;
                    // Waits up to 1.5 s for data; none by then still counts as open (no resend on
                    // a new link). Readable with 0 bytes to peek means the peer closed the link.
                    TcpClient.ReceiveTimeout = 1500;
                    byte[] buff = new byte[1];
                    // Peek leaves any real data in the socket for ReceiveData to read.
                    if (TcpClient.Client.Poll(1500000, SelectMode.SelectRead) && TcpClient.Client.Receive(buff, SocketFlags.Peek) == 0)
                    {
                        // The receive timeout is restored on both outcomes so the probe's 1500 ms
                        // does not stick to the client.
                        TcpClient.ReceiveTimeout = poleCas;
                        return false;
                    }
                    else
                    {
                        if (GlobalGalviren.IsDebugMode)
                            GlobalGalviren.ServerManager.LogAction($"TCPIP: IsOpen");
                        TcpClient.ReceiveTimeout = poleCas;
                        return true;
                    }
                }
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Not Open end");
                return false;
            }
        }

        /// <summary>
        /// zapisuje pole bajtov na comm port
        /// </summary>
        private void WriteBytes(byte[] data, int offset, int count)
        {
            // Thin wrapper that writes raw bytes, with no framing, to the shared serial port.
            SerialPort.Write(data, offset, count);
        }


        /// <summary>
        /// vypocita CRC pre dane data
        /// </summary>
        private byte GetCRC(string b)
        {
            // Uses ASCII rather than code page 1250, so characters outside ASCII count as '?' in
            // this sum.
            return GetCRC(System.Text.Encoding.ASCII.GetBytes(b), b.Length);
        }

        /// <summary>
        /// vypocita CRC pre dane data
        /// </summary>
        private byte GetCRC(byte[] b, int len)
        {
            // XOR of the first len bytes; the order does not matter, and len 0 gives 0.
            byte crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= b[i];
            }
            return crc;
        }

        /// <summary>
        /// vycisti buffer v porte
        /// </summary>
        public void DiscardInBuffer()
        {
            // The SerialPort getter creates the port on first use, so this call builds a serial
            // port object even when none existed.
            if (SerialPort == null)
                return;
            SerialPort.DiscardInBuffer();
        }

        /// <summary>
        /// otvorenie spojenia, ak je pouzity TCP. Nastavenie IP a portu z configu
        /// </summary>
        public void OpenTCP()
        {
            try
            {
                // Config is checked before connecting: an empty IP address throws code 700 and a
                // port of 0 or below throws code 701.
                if (string.IsNullOrEmpty(Config.IpAddress))
                {
                    throw new PayTermEcrCommunicationException($"Nie je nastavená IP adresa zariadenia.", TraceEventType.Error) { ErrorCode = 700 };
                }
                if (Config.TcpPort <= 0)
                {
                    throw new PayTermEcrCommunicationException($"Nie je nastavený Port spojenia na zariadenie.", TraceEventType.Error) { ErrorCode = 701 };
                }

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Connecting to {Config.IpAddress}:{Config.TcpPort}");
                // Uses the shared lazy client, so a client dropped earlier by CloseTCP is
                // recreated here before connecting.
                TcpClient.Connect(Config.IpAddress, Config.TcpPort);
            }
            catch (SocketException ex)
            {
                // Unknown host and timeout both map to code 702 with different messages; other
                // socket errors are rethrown as they are.
                if (ex.SocketErrorCode == SocketError.HostNotFound)
                {
                    throw new PayTermEcrCommunicationException($"Zadaná IP adresa {Config.IpAddress}:{Config.TcpPort} nebola nájdená.", TraceEventType.Error) { ErrorCode = 702 };
                }
                else if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    throw new PayTermEcrCommunicationException($"Nepodarilo sa spojiť so zariadením. IP adresa {Config.IpAddress}:{Config.TcpPort}.", TraceEventType.Error) { ErrorCode = 702 };
                }
                else if (ex.SocketErrorCode == SocketError.IsConnected)
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication IsConnected");
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// otvorenie spojenia, v pripade vyuzitia COM
        /// </summary>
        public void Open()
        {
            // Only a serial link is opened here; TCP needs OpenTCP.
            if (commType == PtcCommType.RS232)
                SerialPort.OpenPort();
        }

        /// <summary>
        /// zatvaranie spojenia
        /// </summary>
        public void ClosePort()
        {
            Close();
        }

        /// <summary>
        /// zatvaranie spojenia
        /// </summary>
        public void ClosePort(bool controlKeepOpenSettings)
        {
            Close(controlKeepOpenSettings);
        }

        /// <summary>
        /// zatvaranie spojenia, v pripade vyuzitia TCP zatvori TCP spojenie
        /// </summary>
        private void CloseTCP()
        {
            // Reads the field, not the property, so a missing client is not created just to be
            // closed.
            if (tcpClient != null)
            {
                TcpClient.Close();
                // Goes through the setter, which also closes and clears the stream; the next
                // TcpClient access creates a new client.
                TcpClient = null;
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication closed");
            }
            else
            {
                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication object not exist");
            }
        }

        /// <summary>
        /// zatvaranie spojenia
        /// </summary>
        public void Close()
        {
            // On TCP this always drops the connection; the bool overload can keep it.
            if (commType == PtcCommType.TCPIP)
            {
                CloseTCP();
                return;
            }

            // Closes a serial port only when it is open.
            if (!IsOpen)
                return;

            SerialPort.ClosePort();
        }

        /// <summary>
        /// zatvaranie spojenia
        /// </summary>
        public void Close(bool controlKeepOpenSettings)
        {
            if (commType == PtcCommType.TCPIP)
            {
                // With controlKeepOpenSettings true a TCP link stays open; on serial the flag goes
                // to the port's own ClosePort.
                if (!controlKeepOpenSettings)
                {
                    CloseTCP();
                }
                return;
            }

            if (!IsOpen)
                return;

            SerialPort.ClosePort(controlKeepOpenSettings);
        }

        /// <summary>
        /// vracia true, ak je otvorene COM spojenie
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // TCP is always reported as open here; IsOpenTCP gives the real link state.
                if (commType == PtcCommType.TCPIP)
                {
                    return true;
                }
                return SerialPort != null && SerialPort.IsOpen;
            }
        }

        /// <summary>
        /// nastavovanie readTimeout
        /// </summary>
        public int ReadTimeout
        {
            // Write-only; it goes to the TCP client's receive timeout or the serial port's read
            // timeout, depending on the link type.
            set
            {
                if (commType == PtcCommType.TCPIP)
                {
                    // Goes through the lazy property, so setting it with no client yet creates
                    // one.
                    TcpClient.ReceiveTimeout = value;
                    return;
                }
                SerialPort.ReadTimeout = value;
            }
        }

        /// <summary>
        /// throw exception na zaklade return kodu
        /// </summary>
        private void ThrowEx(int code)
        {
            string message = "Neznáma chyba.";
            // Code 21 is NAK (0x15), meaning the device is busy; every other code gets "unknown
            // error".
            if (code == 21)
                message = "Zariadenie je zaneprázdnené.";

            // Always throws, so callers' return false after ThrowEx is never reached.
            throw new PayTermEcrCommunicationException(message) { ErrorCode = code };
        }

        /// <summary>
        /// Exception for link and device failures; ErrorCode carries either a device byte from
        /// ThrowEx or the fixed codes used in this class (700, 701, 702, 800, 900, 902, 905).
        /// </summary>
        [Serializable]
        public class PayTermEcrCommunicationException : MessageException
        {
            public PayTermEcrCommunicationException() { }
            public PayTermEcrCommunicationException(string message) : base(message) { }
            public PayTermEcrCommunicationException(string message, TraceEventType eventType) : base(message, eventType) { }
            public PayTermEcrCommunicationException(string message, Exception inner) : base(message, inner) { }
            /// <summary>
            /// Serialization constructor, passed through to MessageException.
            /// </summary>
            protected PayTermEcrCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

            /// <summary>
            /// Set through object initializers at each throw site; the constructors leave it at 0.
            /// </summary>
            public int ErrorCode { get; set; }
        }
    }
}
