/*
 * Wraps a System.IO.Ports.SerialPort so that callers can open, read and write a device by a
 * logical name. It adds a keep-open switch that turns the usual close call into a no-op. The
 * constructor and the PortName setter pass the logical name through MapPortName, but PortName
 * returns the logical name, and the other properties forward straight to the inner port. ReadBytes
 * is built on ReadByte, so a timeout on any byte becomes a ReadBytesTimeoutException that says how
 * many bytes arrived. Static helpers list the available ports, through WMI on Windows and from
 * device names elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Galviren.Classes
{
    /// <summary>
    /// Sériový port aplikácie: obal System.IO.Ports.SerialPort s podporou nastavenia
    /// "nechaj port otvorený". Mimo Windows sa meno "COMn" mapuje na cestu zariadenia
    /// (premenná prostredia GALVIREN_COMn, inak /dev/ttyS(n-1)); cesta sa použije bez zmeny.
    /// </summary>
    [ComVisible(false)]
    public class GalvirenSerialPort
    {
        /// <summary>
        /// The inner port holds the mapped device name, while portName keeps the logical one, so
        /// PortName gives back exactly what the caller set.
        /// </summary>
        private readonly System.IO.Ports.SerialPort serialPort;
        private string portName;

        public GalvirenSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            this.portName = portName;
            // The name is mapped before the inner port is built, so outside Windows "COM3" opens
            // /dev/ttyS2 unless an environment override exists.
            serialPort = new System.IO.Ports.SerialPort(MapPortName(portName), baudRate, parity, dataBits, stopBits);
            // The Config getter can load from disk and throw. That failure, like a null config,
            // leaves KeepSerialPortOpen false, so ClosePort() really closes.
            try { KeepSerialPortOpen = GlobalGalviren.Config != null && GlobalGalviren.Config.KeepSerialPortOpen; }
            catch (Exception) { KeepSerialPortOpen = false; }
        }

        /// <summary>
        /// Vnútorný port (napr. pre WriteTimeout).
        /// </summary>
        public System.IO.Ports.SerialPort SerialPort { get { return serialPort; } }

        /// <summary>
        /// Ak je true, ClosePort() port nezatvorí; zatvorí ho až ClosePort(false).
        /// </summary>
        public bool KeepSerialPortOpen { get; set; }

        /// <summary>
        /// Logické meno portu ("COMn" alebo cesta), nie mapovaná cesta.
        /// </summary>
        public string PortName
        {
            get { return portName; }
            // The inner name is set first. If the SerialPort setter throws (it does while the port
            // is open), the logical name stays unchanged.
            set { serialPort.PortName = MapPortName(value); portName = value; }
        }

        public int BaudRate { get { return serialPort.BaudRate; } set { serialPort.BaudRate = value; } }
        public int ReadTimeout { get { return serialPort.ReadTimeout; } set { serialPort.ReadTimeout = value; } }
        public string NewLine { get { return serialPort.NewLine; } set { serialPort.NewLine = value; } }
        public Encoding Encoding { get { return serialPort.Encoding; } set { serialPort.Encoding = value; } }
        public Handshake Handshake { get { return serialPort.Handshake; } set { serialPort.Handshake = value; } }

        public bool DtrEnable { get { return serialPort.DtrEnable; } set { serialPort.DtrEnable = value; } }

        public bool IsOpen { get { return serialPort.IsOpen; } }

        public int BytesToRead { get { return serialPort.BytesToRead; } }

        public void OpenPort()
        {
            // Opening an already open SerialPort throws InvalidOperationException, so a repeated
            // OpenPort, as happens when the port is kept open, does nothing.
            if (IsOpen) return;
            serialPort.Open();
        }

        public void ClosePort()
        {
            // The parameterless close honours KeepSerialPortOpen; shutdown paths that must release
            // the port call ClosePort(false).
            ClosePort(true);
        }

        /// <summary>
        /// controlKeepOpenSettings=false zatvorí port vždy, inak len ak sa nemá nechať otvorený.
        /// </summary>
        public void ClosePort(bool controlKeepOpenSettings)
        {
            if (controlKeepOpenSettings && KeepSerialPortOpen) return;
            if (serialPort.IsOpen) serialPort.Close();
        }

        public void DiscardInBuffer()
        {
            serialPort.DiscardInBuffer();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            serialPort.Write(buffer, offset, count);
        }

        /// <summary>
        /// Jeden bajt; po ReadTimeout vyhodí TimeoutException.
        /// </summary>
        public int ReadByte()
        {
            return serialPort.ReadByte();
        }

        /// <summary>
        /// Prečíta presne count bajtov, každý s ReadTimeout.
        /// </summary>
        public List<int> ReadBytes(int count)
        {
            // Math.Max guards the capacity, because a negative count would make the List
            // constructor throw. With a count of zero or less the loop does not run and an empty
            // list is returned.
            var data = new List<int>(Math.Max(count, 0));
            try
            {
                // Each ReadByte waits up to ReadTimeout on its own, so the whole call can wait up
                // to count times ReadTimeout.
                while (data.Count < count)
                    data.Add(ReadByte());
            }
            catch (TimeoutException ex)
            {
                // The message reports the bytes received so far, for example "3 z 8" when the
                // fourth of eight bytes timed out. The TimeoutException is kept as the inner
                // exception, and because the new type derives from TimeoutException, callers that
                // catch TimeoutException still catch it.
                throw new ReadBytesTimeoutException(string.Format("Zariadenie neodpovedalo do stanoveného času (prijatých {0} z {1} bajtov).", data.Count, count), ex);
            }
            return data;
        }

        public string ReadLine()
        {
            return serialPort.ReadLine();
        }

        #region Port names

        /// <summary>
        /// Windows is recognised by the backslash directory separator, not by an OS API.
        /// </summary>
        static bool IsWindows { get { return Path.DirectorySeparatorChar == '\\'; } }

        /// <summary>
        /// Na Windows bez zmeny; inak "COMn" -> GALVIREN_COMn alebo /dev/ttyS(n-1), cesta bez zmeny.
        /// </summary>
        public static string MapPortName(string name)
        {
            // Null or empty names are returned as given.
            if (IsWindows || string.IsNullOrEmpty(name)) return name;
            // Only a whole "COM" plus digits, in any letter case, is mapped; "COM3x" or
            // "/dev/ttyUSB0" pass through unchanged.
            var m = Regex.Match(name, @"^COM(\d+)$", RegexOptions.IgnoreCase);
            if (!m.Success) return name;
            // The environment variable wins. Otherwise the number is lowered by one, because ttyS
            // counts from 0, so "com1" gives /dev/ttyS0 and "COM0" is clamped to /dev/ttyS0. A
            // digit string too long for int makes int.Parse throw OverflowException.
            return Environment.GetEnvironmentVariable("GALVIREN_COM" + m.Groups[1].Value) ?? "/dev/ttyS" + Math.Max(int.Parse(m.Groups[1].Value) - 1, 0);
        }

        /// <summary>
        /// One listed port; PortNo is the COM number, or null when none can be derived from the
        /// name.
        /// </summary>
        [ComVisible(false)]
        public class SerialPortDTO
        {
            public int? PortNo { get; set; }
            public string PortName { get; set; }
            public string PortFriendlyName { get; set; }
        }

        /// <summary>
        /// Zoznam portov s popisným menom (Windows: WMI, inak mená zariadení).
        /// </summary>
        public static List<SerialPortDTO> GetPortNamesFromWIN()
        {
            try
            {
                if (IsWindows) return GetPortNamesWmi();
                return System.IO.Ports.SerialPort.GetPortNames().Select(p =>
                {
                    var m = Regex.Match(p, @"^/dev/ttyS(\d+)$");
                    // This reverses the fallback of MapPortName: /dev/ttyS0 gets PortNo 1, and
                    // other device names such as /dev/ttyUSB0 get no number. Environment overrides
                    // are not consulted here.
                    return new SerialPortDTO { PortName = p, PortFriendlyName = p, PortNo = m.Success ? int.Parse(m.Groups[1].Value) + 1 : (int?)null };
                }).ToList();
            }
            catch (Exception ex)
            {
                // A failure is logged without a message box, and an empty list is returned, so
                // callers get no null from this method.
                GlobalGalviren.HandleException(ex, false);
                return new List<SerialPortDTO>();
            }
        }

        static List<SerialPortDTO> GetPortNamesWmi()
        {
            var ports = new List<SerialPortDTO>();
            // Selects plug-and-play entities whose display name contains "(COM", the form such
            // devices show, for example "USB Serial Port (COM4)".
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                foreach (var mo in searcher.Get())
                {
                    var name = mo["Name"] as string ?? "";
                    // From "(COM4)" this takes "COM4" as PortName and 4 as PortNo. Entries that
                    // match the LIKE filter but lack a full "(COMn)" are skipped.
                    var m = Regex.Match(name, @"\((COM(\d+))\)");
                    if (m.Success)
                        ports.Add(new SerialPortDTO { PortName = m.Groups[1].Value, PortNo = int.Parse(m.Groups[2].Value), PortFriendlyName = name });
                }
            return ports;
        }

        #endregion

        [Serializable]
        public class ReadBytesTimeoutException : TimeoutException
        {
            public ReadBytesTimeoutException(string message, Exception inner) : base(message, inner) { }
        }

    }
}
