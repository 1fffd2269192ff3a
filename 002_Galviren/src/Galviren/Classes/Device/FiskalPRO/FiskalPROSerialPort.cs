/*
 * Sends commands to a FiskalPRO fiscal printer and reads its replies, over TCP/IP or a serial COM
 * port; Config.CommunicationType picks the transport again on every call. The TcpClient, its
 * NetworkStream and the serial port are built lazily by private properties, which also apply the
 * read timeout, so no connection or port exists until a send or receive touches one. Binary
 * commands leave through SendPacket inside a length header and XOR checksum, and ReceiveData reads
 * replies framed the same way. SendPacketESC and ReceiveDataLine work with CR LF terminated lines
 * instead. Status bytes from the device become FiskalPROCommunicationException through ThrowEx,
 * and most transport failures become the same exception with codes from 700 to 902.
 */
using Galviren.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;

namespace Galviren.Classes.Device.FiskalPRO
{
    /// <summary>
    /// Komunikácia s FiskalPRO
    /// </summary>
    [ComVisible(false)]
    class FiskalPROSerialPort
    {
        #region Fileds

        /// <summary>
        /// Backing field for the lazy TcpClient property. CloseTCP checks this field rather than
        /// the property, so closing never creates a client only to throw it away.
        /// </summary>
        TcpClient tcpClient;
        /// <summary>
        /// Backing field for the lazy Stream property. It is reset, and the old stream closed,
        /// whenever a new client is assigned or created.
        /// </summary>
        NetworkStream stream;

        /// <summary>
        /// Backing field for the lazy SerialPort property, which creates, configures and flushes
        /// the port on first access.
        /// </summary>
        GalvirenSerialPort serialPort;
        int? serialPortNumber = null;

        const int StartChar = 0x1;
        /// <summary>
        /// Windows code page 1250 is used in both directions: to encode outgoing text arguments and
        /// to decode replies, and it is also set as the serial port encoding.
        /// </summary>
        Encoding encoding = Encoding.GetEncoding(1250);

        #endregion

        /// <summary>
        /// Konfigurácia FiskalPRO
        /// </summary>
        public FiskalPROSerialPort(ConfigFiskalPRO config)
        {
            // Only stores the configuration. No socket or port is opened until the first send or
            // receive.
            Config = config;
        }





        #region Private

        private TcpClient TcpClient
        {
            get
            {
                // A new client is created on first use and again after CloseTCP sets the property
                // to null, so each reconnect starts with fresh timeouts.
                if (tcpClient == null)
                {
                    tcpClient = new TcpClient();
                    tcpClient.SendTimeout = 5 * 1000; // maximálny čas čakania odpovedí pre posielanie dát 
                    // The field is already assigned at this point, so the ReadTimeout setter
                    // reaches this same instance through the property instead of recursing into a
                    // second creation.
                    ReadTimeout = Config.ReadTimeout;
                    // Closes any stream left over from a previous client, so the next Stream
                    // access binds to the new one.
                    Stream = null;
                }

                return tcpClient;
            }
            set
            {
                tcpClient = value;
                // Assigning null here, as CloseTCP does, also closes and clears the stream, so no
                // stream outlives its client.
                Stream = null;
            }
        }

        private NetworkStream Stream
        {
            get
            {
                if (stream == null)
                {
                    // GetStream only works on a connected client. On a client that has never
                    // connected it throws, and SendPacket catches that and connects through
                    // OpenTCP before writing again.
                    stream = TcpClient.GetStream();
                }

                return stream;
            }
            set
            {
                if (stream != null)
                {
                    // The old stream is closed before it is replaced, so a replaced or nulled
                    // stream releases its socket resources.
                    stream.Close();
                }

                stream = value;
            }
        }


        private GalvirenSerialPort SerialPort
        {
            get
            {
                if (serialPort == null)
                {
                    // The port name comes from the configured number; for example, Port 3 gives
                    // "COM3". The line settings are fixed at 8 data bits, no parity and one stop
                    // bit, and the speed comes from Config.
                    serialPort = new GalvirenSerialPort
                    (
                        "COM" + SerialPortNumber.ToString(),
                        Config.Speed,
                        System.IO.Ports.Parity.None,
                        8,
                        System.IO.Ports.StopBits.One
                    );
                    serialPort.Handshake = System.IO.Ports.Handshake.None;
                    serialPort.DtrEnable = true;
                    serialPort.Encoding = encoding;
                    // Writes give up after 5000 ms. Reads use Config.ReadTimeout, which the next
                    // line applies.
                    serialPort.SerialPort.WriteTimeout = 5 * 1000;// maximálny čas čakania pre odosielanie 

                    // The serialPort field is already set, so ReadTimeout and ComClearButffer both
                    // reach this instance through the property rather than creating another.
                    ReadTimeout = Config.ReadTimeout; ;
                    
                    try
                    {
                        // Opens the new port once to drop any bytes waiting from earlier traffic.
                        // A failure is only reported, so the property still returns the port
                        // object.
                        ComClearButffer();
                    }
                    catch (Exception ex)
                    {
                        GlobalGalviren.HandleException(ex);
                    }
                    finally
                    {
                        // The port is left closed after setup whether or not the flush worked.
                        // SendPacket opens it again before writing.
                        serialPort.ClosePort();
                    }

                }

                return serialPort;
            }
            set { serialPort = value; }
        }

        private CommunicationType commType
        {
            // Read from Config on every access, so changing Config.CommunicationType switches
            // transport for the next call without rebuilding this object.
            get { return Config.CommunicationType; }
        }

        public int SerialPortNumber
        {
            // The port number comes from Config.Port and is used to build the COM port name in the
            // SerialPort property.
            get { return Config.Port; }
            set
            {
                serialPortNumber = value;
            }
        }




        private void ComClearButffer()
        {
            // The TCP/IP transport has no input buffer to discard here.
            if (commType == CommunicationType.TCPIP)
            { 

                return;
            }

            SerialPort.OpenPort();

            SerialPort.DiscardInBuffer();

            SerialPort.ClosePort();
        }
        #endregion


        public ConfigFiskalPRO Config { get; set; }


        /// <summary>
        /// Načítanie hodnoty typu bool
        /// </summary>
        public bool ReadBool()
        {
            // The status sits in the last byte of the reply. 0x6 counts as success, and any other
            // value is turned into an exception by ThrowEx, which always throws.
            byte commonByte = ReceiveParams().Last();

            if (commonByte == 0x6)
                return true;

            ThrowEx(commonByte);

            return false;
        }

        /// <summary>
        /// Načítanie hodnoty typu byte
        /// </summary>
        public int ReadByte(bool readESC = false)
        {
            // Returns only the first byte of the reply, widened to int. The rest of the payload is
            // dropped.
            return ReceiveParams(readESC).First();
        }

        /// <summary>
        /// Kontrola potvrdenia odpovede
        /// </summary>
        public bool CheckOK(string item)
        {
            // Same rule as the byte overload: the last character of an already received reply must
            // be 0x6, and any other character is passed to ThrowEx and raised as an exception.
            char commonByte = item.Last();

            if (commonByte == 0x6)
                return true;

            ThrowEx(commonByte);

            return false;
        }

        /// <summary>
        /// Kontrola potvrdenia odpovede
        /// </summary>
        public bool CheckOK(byte[] item)
        {
            byte commonByte = item.Last();

            if (commonByte == 0x6)
                return true;

            ThrowEx(commonByte);

            return false;
        }

        /// <summary>
        /// Načítanie hodnoty typu string
        /// </summary>
        public string[] ReceivePars(char separator, int count, bool readESC = false)
        {
            // The reply is decoded with code page 1250 and then split. For example, "12;34;56"
            // split on ';' with count 3 gives three parts and is returned unchanged.
            string[] pars = ReceiveParamsString(readESC).Split(separator);

            // Having more parts than count is accepted. Having fewer is treated as an error,
            // because the device returned something shorter than the expected field list.
            if (pars.Length < count) {

                // A reply that could not be split is taken as a bare status code, so its first
                // character goes to ThrowEx. That throws even when the code is 0x6.
                if (pars.Length == 1) {
                    byte commonByte = (byte)pars.First().FirstOrDefault();

                    ThrowEx(commonByte);
                }
                else
                    throw new MessageException(String.Format(Resources.FPro_CommBadCountAnswer, count, String.Join(",", pars)));
            }

            return pars;
        }

        /// <summary>
        /// Príjem parametrov odpovede
        /// </summary>
        public byte[] ReceiveParams(bool readESC = false)
        {
            // readESC picks the reader. False reads a length-and-checksum frame through
            // ReceiveData; true reads a CR LF terminated line through ReceiveDataLine.
            byte[] pars = readESC ? ReceiveDataLine() : ReceiveData();

            if (pars == null)
            {
                // Both null and empty replies are turned into MessageException, so callers such as
                // ReadBool and ReadByte can safely call Last or First on the result.
                throw new MessageException(Resources.FPro_CommBadAnswer);
            }
            else if (pars.Length == 0)
            {
                throw new MessageException(Resources.FPro_CommNonReadableAnswer);
            }

            return pars;
        }

        /// <summary>
        /// Príjem parametrov odpovede
        /// </summary>
        /// <returns></returns>
        public string ReceiveParamsString(bool readESC = false)
        {
           
            // Decodes with the same code page 1250 used to encode commands.
            return encoding.GetString(ReceiveParams(readESC)); ;
        }

        /// <summary>
        /// Príjem parametrov odpovede
        /// </summary>
        /// <returns></returns>
        private byte[] ReceiveData()
        {
            // Filled in only in debug mode, and only once a reply is fully read. The finally block
            // logs it, so a failed read logs an empty answer.
            string debugAnswer = null;
            Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {



                if (commType == CommunicationType.TCPIP)
                {
                    // Reaching Stream forces GetStream, which needs a connected client, so on TCP
                    // a command must be sent before any reply is read.
                    if (!Stream.CanRead)
                    {
                        throw new FiskalPROCommunicationException("TCPIP: Nie je možné čítať údaje.", TraceEventType.Error)
                        {
                            ErrorCode = 900
                        };
                    }

                    try
                    { 
                        // 2bajta - začiatok dátovej časti a velkosť dátovej časti
                        int fByte = Stream.ReadByte();
                        int lByte = Stream.ReadByte();
                        // The reply length is big-endian in two bytes. For example, 0x01 and 0x02
                        // give 1 * 256 + 2 = 258 payload bytes.
                        int length = fByte * 256 + lByte;

                        // ReadByte returns -1 at end of stream. Two -1 values give -257, which
                        // fails this range check with error 901 instead of reaching the buffer
                        // allocation.
                        if (length < 1 || length > 65536)
                        {

                            throw new FiskalPROCommunicationException(Resources.FPro_CommLenght, TraceEventType.Error)
                            {
                                ErrorCode = 901
                            };
                        }

                        //data( Length bajtov )
                        byte[] sendData = new byte[length];
                        int readTotal = 0;
                        // A single Read may return fewer bytes than asked, so the loop continues
                        // until the whole payload arrives. If the stream ends early, the rest of
                        // the buffer stays zero and usually fails the checksum below.
                        while (readTotal < length)
                        {
                            int readNow = Stream.Read(sendData, readTotal, length - readTotal); // čítam jeden riadok
                            if (readNow <= 0)
                                break;
                            readTotal += readNow;
                        }

                        // blajt CRC
                        byte check = (byte)(Stream.ReadByte());

                        // The checksum byte after the payload must equal the XOR of all payload
                        // bytes, so any difference is raised as error 902.
                        byte crcByte = GetCRC(sendData, length);

                        if (check != crcByte)
                        {
                            throw new FiskalPROCommunicationException(Resources.FPro_CommCRCBad, TraceEventType.Error)
                            {
                                ErrorCode = 902
                            };
                        }

                        if (GlobalGalviren.IsDebugMode)
                            debugAnswer = encoding.GetString(sendData);

                        return sendData;
                    }
                    catch (Exception)
                    {

                        // Rethrows unchanged, keeping the stack trace, so the outer
                        // TimeoutException handler and the caller see the original exception.
                        throw;
                    }
                }

                // 2bajta - začiatok dátovej časti a velkosť dátovej časti
                int fByte2 = SerialPort.ReadByte();
                int lByte2 = SerialPort.ReadByte();
                // The serial reply uses the same frame as TCP: two length bytes, the payload, then
                // one checksum byte.
                int length2 = fByte2 * 256 + lByte2;

                if (length2 < 1 || length2 > 65536)
                {

                    throw new FiskalPROCommunicationException(Resources.FPro_CommLenght, TraceEventType.Error) {
                        ErrorCode = 901
                    };
                }

                //data( Length bajtov )
                byte[] data = SerialPort.ReadBytes(length2).Select(b => (byte)b).ToArray(); // čítam jeden riadok

                // blajt CRC
                byte check2 = (byte)(SerialPort.ReadByte());

                // The checksum is checked the same way as on TCP, and a mismatch raises error 902.
                byte crcByte2 = GetCRC(data.ToArray(), length2);

                if (check2 != crcByte2)
                {
                    throw new FiskalPROCommunicationException(Resources.FPro_CommCRCBad, TraceEventType.Error)
                    {
                        ErrorCode = 902
                    };
                }


                if (GlobalGalviren.IsDebugMode)
                    debugAnswer = encoding.GetString(data);

               return data;
            }
            catch (TimeoutException ex)
            {
               // Read timeouts are turned into MessageException with a "no answer" message, with
               // the timeout kept as the inner exception.
               throw new MessageException(Resources.FPro_CommNotAnswer, TraceEventType.Error, ex);
            }
            finally
            {
                // Runs on success and on failure alike, so in debug mode every wait time is logged
                // together with whatever reply was captured.
                stopwatch.Stop();

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"Čakanie na odpoveď: {stopwatch.Elapsed.TotalMilliseconds}ms, odpoveď: '{(debugAnswer ?? "")}'");
            }


           
        }

     

        /// <summary>
        /// Príjem parametrov odpovede
        /// </summary>
        /// <returns></returns>
        private byte[] ReceiveDataLine()
        {
            string debugAnswer = null;
            Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
            try
            {

                if (commType == CommunicationType.TCPIP)
                {
                    // As in ReceiveData, touching Stream needs a connected client.
                    if (!Stream.CanRead)
                    {
                        throw new FiskalPROCommunicationException("TCPIP: Nie je možné čítať údaje.", TraceEventType.Error)
                        {
                            ErrorCode = 900
                        };
                    }

                    try
                    { 
                        // read next available data form TCPIP
                        int length = 1024;
                   
                        if (length < 1 || length > 65536)
                        {

                            throw new FiskalPROCommunicationException(Resources.FPro_CommLenght, TraceEventType.Error)
                            {
                                ErrorCode = 901
                            };
                        }

                        //data( Length bajtov )
                        byte[] sendData = new byte[length];
                        // One Read call returns what is available at that moment, so a line split
                        // across TCP segments may come back in pieces.
                        int length2 = Stream.Read(sendData, 0, length); // čítam jeden riadok

                        //read acuall bytes in netwokstream, without the LF at the end (as ReadLine on RS232)
                        sendData = sendData.Take(length2 > 0 && sendData[length2 - 1] == 0x0a ? length2 - 1 : length2).ToArray();

                        if (GlobalGalviren.IsDebugMode)
                            debugAnswer = encoding.GetString(sendData);

                        return sendData;
                    }
                    catch (Exception)
                    {

                        throw;
                    }
                }

                // The read line is encoded back to bytes with code page 1250, the same encoding the
                // port uses to decode it.
                byte[] data = encoding.GetBytes(SerialPort.ReadLine()); // čítam jeden riadok
                if (GlobalGalviren.IsDebugMode)
                    debugAnswer = encoding.GetString(data);

                return data;
            }
            catch (TimeoutException ex)
            {
                // A timeout during ReadLine on the serial port is reported the same way as in
                // ReceiveData.
                throw new MessageException(Resources.FPro_CommNotAnswer, TraceEventType.Error, ex);
            }
            finally
            {
                stopwatch.Stop();

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"Čakanie na odpoveď: {stopwatch.Elapsed.TotalMilliseconds}ms, odpoveď: '{(debugAnswer ?? "")}'");
            }
        }


        /// <summary>
        /// Odesielanie paket na tlačiareň
        /// </summary>
        /// <param name="args">Data</param>
        public void SendPacket(params object[] args)
        {

            // A null params array is treated like no arguments, which still produces a valid frame
            // with length 0 and checksum 0.
            if (args == null)
                args = new object[0];

            List<byte> sendData = new List<byte>();

            foreach (object item in args)
            {
                if (item != null)
                {
                    Type itemType = item.GetType();

                    // True and false are sent as the ASCII digits '1' and '0'.
                    if (itemType == typeof(bool))
                        sendData.Add((bool)item ? (byte)'1' : (byte)'0');
                    else if (itemType == typeof(decimal) || itemType == typeof(decimal?))
                        sendData.AddRange(encoding.GetBytes(item.ToString().Replace(",", ".")));
                    else if (itemType == typeof(int[]))
                        sendData.AddRange(((int[])item).Select(x => (byte)x));
                    else
                        sendData.AddRange(encoding.GetBytes(item.ToString()));
                }
            }

            // The length and checksum cover only the payload, before any header byte is inserted.
            int readed = sendData.Count;
            byte crc = GetCRC(sendData.ToArray(), readed);

            // The frame is two 0x01 bytes, the high and low length bytes, the payload, and then
            // the XOR checksum. For example, "AB" becomes 01 01 00 02 41 42 03, because 0x41 XOR
            // 0x42 = 0x03.
            sendData.Insert(0, (byte)0x01);
            sendData.Insert(1, (byte)0x01);
            // Only 16 bits of length can be written. Division by 256 and remainder give the
            // big-endian pair that ReceiveData expects on replies.
            sendData.Insert(2, (byte)(readed / 256));
            sendData.Insert(3, (byte)(readed % 256));
            sendData.Add(crc);

           

            SendPacket(sendData);
        }


        /// <summary>
        /// Builds an unframed line command: arguments are converted as in SendPacket, but with no
        /// header or checksum, and the line ends with CR LF. The readESC flag on the receive
        /// methods selects ReceiveDataLine, the line-oriented reader for this style.
        /// </summary>
        public void SendPacketESC(params object[] args)
        {
            if (args == null)
                args = new object[0];

            List<byte> sendData = new List<byte>();

            foreach (object item in args)
            {
                if (item != null)
                {
                    Type itemType = item.GetType();

                    if (itemType == typeof(bool))
                        sendData.Add((bool)item ? (byte)'1' : (byte)'0');
                    else if (itemType == typeof(decimal) || itemType == typeof(decimal?))
                        sendData.AddRange(encoding.GetBytes(item.ToString().Replace(",", ".")));
                    else if (itemType == typeof(int[]))
                        sendData.AddRange(((int[])item).Select(x => (byte)x));
                    else if (itemType == typeof(byte))
                        sendData.Add((byte)item);
                    else
                        sendData.AddRange(encoding.GetBytes(item.ToString()));
                }
            }
    
            sendData.Add(0x0d); //\r
            sendData.Add(0x0a); //\n


            SendPacket(sendData);
        }


        public void SendPacket(List<byte> sendData)
        {
            if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction($"Prikaz: {encoding.GetString(sendData.Select(x => x == 0 ? (byte)'0' : x).ToArray())}");

            if (commType == CommunicationType.TCPIP)
            {
                try
                {
                    // On a client that has never connected, this write fails inside GetStream, and
                    // the catch block below makes the first connection.
                    Stream.Write(sendData.ToArray(), 0, sendData.Count);

                    // The write can succeed locally even after the peer has gone, so the
                    // connection is checked afterwards and a dead one raises 800 to force a
                    // reconnect.
                    if (!IsOpenTCP)
                    {
                        throw new FiskalPROCommunicationException(Resources.FPro_CommNotConnection, TraceEventType.Error)
                        {
                            ErrorCode = 800
                        };
                    }
                }
                catch (Exception)
                {
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Stream closed, trying reconnect");

                    // The old client and stream are dropped so that OpenTCP connects a new client
                    // and the retry writes through its new stream.
                    CloseTCP();

                    // pokus o opätovné pripojenie
                    OpenTCP();
                    // Only one reconnect and retry is made. An exception here goes straight to the
                    // caller.
                    Stream.Write(sendData.ToArray(), 0, sendData.Count);

                }


                return;
            }

            Open();
            // Stale bytes are dropped before the command goes out, so the next read sees only the
            // reply to this command.
            SerialPort.DiscardInBuffer();
            WriteBytes(sendData.ToArray(), 0, sendData.Count);
          
        }

        /// <summary>
        /// Vráti true when is Socket connected
        /// https://stackoverflow.com/questions/2661764/how-to-check-if-a-socket-is-connected-disconnected-in-c
        /// </summary>
        public bool IsOpenTCP
        {
            get
            {

                // Connected only reflects the last socket operation, so the polls below check the
                // live state.
                if (!TcpClient.Connected)
                    return false;

                if (!TcpClient.Client.Connected)
                    return false;

                // test to write and check exception for when communication was closed
                if (TcpClient.Client.Poll(0, SelectMode.SelectWrite) && !TcpClient.Client.Poll(0, SelectMode.SelectError))
                {
                    // Writable, with no error and nothing to read, means the connection is alive
                    // and idle.
                    if (!TcpClient.Client.Poll(0, SelectMode.SelectRead))
                        return true;

                    byte[] buffer = new byte[1];
                    // The peek leaves data in the socket for ReceiveData. A readable socket that
                    // gives 0 bytes means the peer closed the connection.
                    if (TcpClient.Client.Receive(buffer, SocketFlags.Peek) == 0)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }

        }

        private void WriteBytes(byte[] data, int offset, int count)
        {
            SerialPort.Write(data, offset, count);
        }

        private byte GetCRC(byte[] b, int len)
        {
            byte crc = (byte)0;

            // XOR of the first len bytes, and 0 when len is 0. For example, 0x41 XOR 0x42 = 0x03.
            for (int i = 0; i < len; i++)
            {
                crc ^= b[i];
            }
            return crc;
        }

        /// <summary>
        ///  Vyprázdnenie vstupného bufferu
        /// </summary>
        public void DiscardInBuffer()
        {
            if (SerialPort == null)
            {
                return;
            }

            // Drops unread serial input, so the next read starts after any leftover reply.
            SerialPort.DiscardInBuffer();
        }

        /// <summary>
        /// Otvorenie portu
        /// </summary>
        public void OpenTCP()
        {
            try
            {
                // The address and port are checked before connecting, so a missing setting raises
                // 700 or 701 instead of a socket error.
                if (String.IsNullOrEmpty(Config.IpAddress))
                    throw new FiskalPROCommunicationException(Resources.FPro_CommNotIP, TraceEventType.Error)
                    {
                        ErrorCode = 700
                    };

                if (Config.TcpPort <= 0)
                    throw new FiskalPROCommunicationException(Resources.FPro_CommNotPort, TraceEventType.Error)
                    {
                        ErrorCode = 701
                    };

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Connecting to {Config.IpAddress}:{Config.TcpPort}");

                // Blocks until connected or failed. Only SocketException is turned into coded
                // errors below, and any other exception goes to the caller unchanged.
                TcpClient.Connect(Config.IpAddress, Config.TcpPort);

            }
            catch (SocketException ex)
            {

                // An unknown host and a connect timeout both give error 702, each with its own
                // message that includes the address and port.
                if (ex.SocketErrorCode == SocketError.HostNotFound)
                {
                    throw new FiskalPROCommunicationException(String.Format(Resources.FPro_CommIPNotFound, Config.IpAddress, Config.TcpPort), TraceEventType.Error)
                    {
                        ErrorCode = 702
                    };
                }
                else if (ex.SocketErrorCode == SocketError.TimedOut)
                {
                    throw new FiskalPROCommunicationException(String.Format(Resources.FPro_CommCantConnect, Config.IpAddress, Config.TcpPort), TraceEventType.Error)
                    {
                        ErrorCode = 702
                    };
                }
                else if (ex.SocketErrorCode == SocketError.IsConnected)
                {
                    // This is error that TCP clien is already connected. it is uggly by its ok.
                    if (GlobalGalviren.IsDebugMode)
                        GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication IsConnected");
                    // A client that is already connected is treated as success, so calling OpenTCP
                    // twice does nothing.
                    return;
                }

                // throw all other
                throw;
            }

        }




        public void Open()
        {
            // Nothing is opened here for TCP/IP. The connection is made inside SendPacket, or by
            // calling OpenTCP.
            if (commType == CommunicationType.TCPIP)
                return;

            SerialPort.OpenPort();
        }

        public void ClosePort()
        {
            Close();
        }

        public void ClosePort(bool controlKeepOpenSettings)
        {
            Close(controlKeepOpenSettings);
        }

        private void CloseTCP()
        {
            if (tcpClient != null)
            {
                // Closing through the property and then assigning null also closes the stream, so
                // the next access builds a new client.
                TcpClient.Close();
                TcpClient = null;

                if (GlobalGalviren.IsDebugMode)
                    GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication closed");
            }
            else if (GlobalGalviren.IsDebugMode)
                GlobalGalviren.ServerManager.LogAction($"TCPIP: Comunication object not exist");
            

        }




        /// <summary>
        /// Zatvorenie portu
        /// </summary>
        public void Close()
        {
            // On TCP/IP the connection is always dropped, and the next send reconnects.
            if (commType == CommunicationType.TCPIP)
            {
                CloseTCP();
                return;
            }

            // Closing a serial port that is not open is a no-op.
            if (!IsOpen)
                return;

            SerialPort.ClosePort();
        }

        /// <summary>
        /// Zatvorenie portu
        /// </summary>
        public void Close(bool controlKeepOpenSettings)
        {
            if (commType == CommunicationType.TCPIP)
            {
                // With controlKeepOpenSettings true, the TCP connection is kept for later
                // commands.
                if (!controlKeepOpenSettings)
                {
                    CloseTCP();
                }

                return;
            }

            if (!IsOpen)
                return;

            // The flag is passed to the serial port wrapper, which decides how to close.
            SerialPort.ClosePort(controlKeepOpenSettings);

        }

        /// <summary>
        /// Indikácia o otvotení rozhrania pre FiskalPRO
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // On TCP/IP this always reports open, without checking the socket. IsOpenTCP holds
                // the real check.
                if (commType == CommunicationType.TCPIP)
                {
                    return true;
                }

                return (SerialPort != null && SerialPort.IsOpen);
            }
        }


        /// <summary>
        /// Časový limit čítania odpovede
        /// </summary>
        public int ReadTimeout
        {
            // Write-only. The value goes to whichever transport is selected at the time of the
            // call, and it is applied again each time a client or port is created.
            set
            {
                if (commType == CommunicationType.TCPIP)
                {
                    // ReceiveTimeout is in milliseconds, so Config.ReadTimeout is taken as
                    // milliseconds as well.
                    TcpClient.ReceiveTimeout = value;
                    return;
                }

                SerialPort.ReadTimeout = value;
            }
        }

        private void ThrowEx(int code)
        {
            // Codes not listed below keep this generic unknown-error message but still carry their
            // numeric code.
            string message = Resources.FPro_CommUnknowError;

            switch (code)
            {
                case 0x1:
                    message = Resources.FPro_CommPaperOut;
                    break;
                case 0x2:
                    message = Resources.FPro_CommPaperError;
                    break;
                case 0x3:
                    message = Resources.FPro_CommFMError;
                    break;
                case 0x4:
                    message = Resources.FPro_CommError;
                    break;
                case 0x5:
                    message = Resources.FPro_CommLastPaperCancel;
                    break;
                // 0x6 is the success status elsewhere in this class, yet reaching this method
                // still ends in an exception, carrying the OK message.
                case 0x6:
                    message = Resources.FPro_CommOK;
                    break;
                case 0x7:
                    message = Resources.FPro_CommNeedZReport;
                    break;
                case 0x8:
                    message = Resources.FPro_CommOpenDay;
                    break;
                case 0xa:
                    message = Resources.FPro_CommErrorTime;
                    break;
                case 0xb:
                    message = Resources.FPro_CommTimeSet;
                    break;
                case 0xc:
                    message = Resources.FPro_CommNotAllowed;
                    break;
                case 0xd:
                    message = Resources.FPro_CommMasterReset;
                    break;
                case 0xe:
                    message = Resources.FPro_CommZReportOne;
                    break;
                case 0xf:
                    message = Resources.FPro_CommPaymentError;
                    break;

                case 0x14:
                    message = Resources.FPro_CommFiscalError;
                    break;
                case 0x15:
                    message = Resources.FPro_CommInfo;
                    break;
                case 0x16:
                    message = Resources.FPro_CommError2;
                    break;
                case 0x17:
                    message = Resources.FPro_CommFatalError;
                    break;
                case 0x18:
                    message = Resources.FPro_CommNeedZReport2;
                    break;
                case 0x10:
                    message = Resources.FPro_CommCardPayment;
                    break;
                case 0x12:
                    message = Resources.FPro_CommCartPaymentSuccess;
                    break;
                case 0x1b:
                    message = Resources.FPro_CommBadRequestParams;
                    break;
            }


            // Always throws, with the device status byte as ErrorCode. Callers can tell these
            // apart from the transport codes 700–902, which are raised elsewhere in this class.
            throw new FiskalPROCommunicationException(message) { ErrorCode = code };
        }


        [Serializable]
        public class FiskalPROCommunicationException : MessageException
        {
            public FiskalPROCommunicationException() { }
            public FiskalPROCommunicationException(string message) : base(message) { }
            public FiskalPROCommunicationException(string message, TraceEventType eventType) : base(message, eventType) { }
            public FiskalPROCommunicationException(string message, Exception inner) : base(message, inner) { }

            /// <summary>
            /// Set through object initializers at the throw sites. Device status values come from
            /// ThrowEx, and transport failures use codes from 700 to 902.
            /// </summary>
            public int ErrorCode { get; set; }

            /// <summary>
            /// Serialization constructor required by the Serializable attribute. It restores only
            /// what the base class stores.
            /// </summary>
            protected FiskalPROCommunicationException(
              SerializationInfo info,
              StreamingContext context) : base(info, context) { }
        }
    }
}
