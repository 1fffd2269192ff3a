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
    /// Keď Mono port neotvorí (pseudo-terminál nemá modemové signály), číta sa cez libc.
    /// </summary>
    [ComVisible(false)]
    public class GalvirenSerialPort
    {
        private readonly System.IO.Ports.SerialPort serialPort;
        private string portName;
        private PosixLink posix;

        public GalvirenSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            this.portName = portName;
            serialPort = new System.IO.Ports.SerialPort(MapPortName(portName), baudRate, parity, dataBits, stopBits);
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
            set { serialPort.PortName = MapPortName(value); portName = value; }
        }

        public int BaudRate { get { return serialPort.BaudRate; } set { serialPort.BaudRate = value; } }
        public int ReadTimeout { get { return serialPort.ReadTimeout; } set { serialPort.ReadTimeout = value; } }
        public string NewLine { get { return serialPort.NewLine; } set { serialPort.NewLine = value; } }
        public Encoding Encoding { get { return serialPort.Encoding; } set { serialPort.Encoding = value; } }
        public Handshake Handshake { get { return serialPort.Handshake; } set { serialPort.Handshake = value; } }

        public bool DtrEnable { get { return serialPort.DtrEnable; } set { serialPort.DtrEnable = value; } }

        public bool IsOpen { get { return posix != null || serialPort.IsOpen; } }

        public int BytesToRead { get { return posix != null ? posix.BytesToRead : serialPort.BytesToRead; } }

        public void OpenPort()
        {
            if (IsOpen) return;
            try
            {
                serialPort.Open();
            }
            catch (IOException)
            {
                if (IsWindows) throw;
                // Mono requires modem signals (TIOCMGET); a pseudo-terminal has none.
                posix = PosixLink.Open(serialPort.PortName);
                if (posix == null) throw;
            }
        }

        public void ClosePort()
        {
            ClosePort(true);
        }

        /// <summary>
        /// controlKeepOpenSettings=false zatvorí port vždy, inak len ak sa nemá nechať otvorený.
        /// </summary>
        public void ClosePort(bool controlKeepOpenSettings)
        {
            if (controlKeepOpenSettings && KeepSerialPortOpen) return;
            if (posix != null) { posix.Close(); posix = null; }
            if (serialPort.IsOpen) serialPort.Close();
        }

        public void DiscardInBuffer()
        {
            if (posix != null) posix.Discard(); else serialPort.DiscardInBuffer();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (posix != null) posix.Write(buffer, offset, count); else serialPort.Write(buffer, offset, count);
        }

        /// <summary>
        /// Jeden bajt; po ReadTimeout vyhodí TimeoutException.
        /// </summary>
        public int ReadByte()
        {
            return posix != null ? posix.ReadByte(ReadTimeout) : serialPort.ReadByte();
        }

        /// <summary>
        /// Prečíta presne count bajtov, každý s ReadTimeout.
        /// </summary>
        public List<int> ReadBytes(int count)
        {
            var data = new List<int>(Math.Max(count, 0));
            try
            {
                while (data.Count < count)
                    data.Add(ReadByte());
            }
            catch (TimeoutException ex)
            {
                throw new ReadBytesTimeoutException(string.Format("Zariadenie neodpovedalo do stanoveného času (prijatých {0} z {1} bajtov).", data.Count, count), ex);
            }
            return data;
        }

        public string ReadLine()
        {
            if (posix == null) return serialPort.ReadLine();
            var newLine = Encoding.GetBytes(NewLine);
            var data = new List<byte>();
            while (data.Count < newLine.Length || !data.Skip(data.Count - newLine.Length).SequenceEqual(newLine))
                data.Add((byte)posix.ReadByte(ReadTimeout));
            return Encoding.GetString(data.ToArray(), 0, data.Count - newLine.Length);
        }

        #region Port names

        static bool IsWindows { get { return Path.DirectorySeparatorChar == '\\'; } }

        /// <summary>
        /// Na Windows bez zmeny; inak "COMn" -> GALVIREN_COMn alebo /dev/ttyS(n-1), cesta bez zmeny.
        /// </summary>
        public static string MapPortName(string name)
        {
            if (IsWindows || string.IsNullOrEmpty(name)) return name;
            var m = Regex.Match(name, @"^COM(\d+)$", RegexOptions.IgnoreCase);
            if (!m.Success) return name;
            return Environment.GetEnvironmentVariable("GALVIREN_COM" + m.Groups[1].Value) ?? "/dev/ttyS" + Math.Max(int.Parse(m.Groups[1].Value) - 1, 0);
        }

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
                    return new SerialPortDTO { PortName = p, PortFriendlyName = p, PortNo = m.Success ? int.Parse(m.Groups[1].Value) + 1 : (int?)null };
                }).ToList();
            }
            catch (Exception ex)
            {
                GlobalGalviren.HandleException(ex, false);
                return new List<SerialPortDTO>();
            }
        }

        static List<SerialPortDTO> GetPortNamesWmi()
        {
            var ports = new List<SerialPortDTO>();
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                foreach (var mo in searcher.Get())
                {
                    var name = mo["Name"] as string ?? "";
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

        /// <summary>
        /// Priamy prístup k zariadeniu cez libc (Linux), keď ho Mono SerialPort neotvorí.
        /// </summary>
        private class PosixLink
        {
            [StructLayout(LayoutKind.Sequential)]
            struct PollFd { public int fd; public short events; public short revents; }

            [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
            [DllImport("libc")] static extern int close(int fd);
            [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
            [DllImport("libc", SetLastError = true)] static extern int poll([In, Out] PollFd[] fds, uint nfds, int timeout);
            [DllImport("libc")] static extern int ioctl(int fd, uint request, out int value);
            [DllImport("libc")] static extern int tcflush(int fd, int queue);
            [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
            [DllImport("libc")] static extern int tcsetattr(int fd, int action, byte[] termios);
            [DllImport("libc")] static extern void cfmakeraw(byte[] termios);

            const int O_RDWR = 2, O_NOCTTY = 0x100;
            const uint FIONREAD = 0x541B;
            int fd;

            public static PosixLink Open(string path)
            {
                try
                {
                    int fd = open(path, O_RDWR | O_NOCTTY);
                    if (fd < 0) return null;
                    var termios = new byte[256];
                    if (tcgetattr(fd, termios) == 0) { cfmakeraw(termios); tcsetattr(fd, 0, termios); }
                    return new PosixLink { fd = fd };
                }
                catch (Exception) { return null; }
            }

            public int BytesToRead { get { int n; return ioctl(fd, FIONREAD, out n) == 0 ? n : 0; } }

            public void Discard() { tcflush(fd, 0); }

            public void Close() { close(fd); }

            public void Write(byte[] buffer, int offset, int count)
            {
                var data = buffer.Skip(offset).Take(count).ToArray();
                for (int done = 0; done < data.Length;)
                {
                    var part = data.Skip(done).ToArray();
                    long n = (long)write(fd, part, (IntPtr)part.Length);
                    if (n < 0) throw new IOException("Zápis na port zlyhal (errno " + Marshal.GetLastWin32Error() + ").");
                    done += (int)n;
                }
            }

            public int ReadByte(int timeout)
            {
                const int EINTR = 4;
                var fds = new[] { new PollFd { fd = fd, events = 1 } };
                int ready;
                while ((ready = poll(fds, 1, timeout < 0 ? -1 : timeout)) < 0 && Marshal.GetLastWin32Error() == EINTR) { }
                if (ready == 0) throw new TimeoutException("Vypršal čas čítania zo sériového portu.");
                var buf = new byte[1];
                long n;
                while ((n = (long)read(fd, buf, (IntPtr)1)) < 0 && Marshal.GetLastWin32Error() == EINTR) { }
                if (ready < 0 || n != 1)
                    throw new IOException("Čítanie z portu zlyhalo (errno " + Marshal.GetLastWin32Error() + ").");
                return buf[0];
            }
        }
    }
}
