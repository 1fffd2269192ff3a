/*
 * Lists and queries Remote Desktop sessions through the Windows Terminal Services API in
 * wtsapi32.dll. ListSessions opens a server handle and enumerates the session array that the API
 * allocates. It asks for each session's client address, formats one text line per session, and
 * frees the array before a finally block closes the handle. The instance methods query the
 * caller's own session on the current server by passing a zero handle and WTS_CURRENT_SESSION, and
 * return its user name, session id or client address. Both paths decode IPv4 and IPv6 client
 * addresses from the raw bytes of WTS_CLIENT_ADDRESS in the same way.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Runtime.InteropServices;

namespace Galviren.Classes.Device.ServerService
{
    public class TSManager
    {
        #region Values
        /// <summary>
        /// The API reads this session id as the session of the calling process; the instance
        /// methods pair it with a zero server handle, which stands for the current server.
        /// </summary>
        public const Int32 WTS_CURRENT_SESSION = -1;
 
        #endregion
 
        #region WTS_INFO_CLASS enum
        /// <summary>
        /// The members use implicit ordinals 0, 1, 2 and so on, which go unchanged to native code
        /// as the info class. Inserting or reordering members changes which value is requested;
        /// WTSClientAddress, for example, is sent as 14.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType
        }
        #endregion
 
        #region WTS_CONNECTSTATE_CLASS enum
        /// <summary>
        /// The ordinals must match the native connection state values, because
        /// WTS_SESSION_INFO.State is marshalled straight from the native integer. ListSessions
        /// prints the member name, such as WTSActive.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }
        #endregion

        #region Wtsapi32.dll - OpenServer	
        [DllImport("wtsapi32.dll")]
        static extern IntPtr WTSOpenServer([MarshalAs(UnmanagedType.LPStr)] String pServerName);
        [DllImport("wtsapi32.dll")]
        static extern void WTSCloseServer(IntPtr hServer);
        #endregion
 
        #region Wtsapi32.dll - EnumerateSessions
        /// <summary>
        /// Returns nonzero on success, with count set to the number of entries; the API allocates
        /// the session array, and ListSessions releases it with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        static extern Int32 WTSEnumerateSessions(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.U4)] Int32 Reserved,
            [MarshalAs(UnmanagedType.U4)] Int32 Version,
            ref IntPtr ppSessionInfo,
            [MarshalAs(UnmanagedType.U4)] ref Int32 pCount);
        #endregion
 
        #region Wtsapi32.dll - QuerySessionInformation
        /// <summary>
        /// No CharSet is given, so the default ANSI marshalling applies and string results are read
        /// as ANSI text. On success, ppBuffer points to memory that the API allocated.
        /// </summary>
        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSQuerySessionInformation(
            System.IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out System.IntPtr ppBuffer, out uint pBytesReturned);
        #endregion
 
        #region wtsapi32.dll - WTSFreeMemory
        [DllImport("wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pMemory);
        #endregion

        //**********************************************
        // OpenServer is used to open handle of target server
        //**********************************************
        public static IntPtr OpenServer(String Name)
        {
            IntPtr server = WTSOpenServer(Name);
            return server;
        }

        /// <summary>
        /// Only handles from OpenServer belong here; the instance methods pass a zero handle and
        /// never open or close one.
        /// </summary>
        public static void CloseServer(IntPtr ServerHandle)
        {
            WTSCloseServer(ServerHandle);
        }

        /// <summary>
        /// Of these fields, ListSessions sets only IpAddress; the others keep their default values.
        /// </summary>
        public struct TsSession
        {
            public int SessionID; 
            public string StationName;
            public string ConnectionState;
            public string UserName;
            public string DomainName;
            public string ClientName;
            public string IpAddress;
        }


        /// <summary>
        /// Mirrors the native client address layout: a family code, then a fixed byte buffer. IPv4
        /// octets sit at indices 2 to 5, and an IPv6 address fills indices 2 to 17.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_CLIENT_ADDRESS
        {
            public Int32 AddressFamily;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)] // 20 is maximum size of Internet address
            public byte[] Address;
        }

        /// <summary>
        /// The sequential layout must match the native entry, because ListSessions steps through
        /// the array by Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WTS_SESSION_INFO
        {
            public Int32 SessionID;
            [MarshalAs(UnmanagedType.LPStr)]
            public String pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

       /// <summary>
        /// Retrieves a list of all sessions on a Remote Desktop Session Host (RD Session Host) server
        /// </summary>
        /// <param name="ServerName">Name of Remote server, to get list of sessions.
        /// For local host, pass null as ServerName parameter
        /// </param>
        /// <returns>List of Remote Desktop sessions</returns>
        public static List<string> ListSessions(string ServerName)
        {
            //******************  Session List ******
            IntPtr server = IntPtr.Zero;
            List<string> ret = new List<string>();
 
            server = OpenServer(ServerName);
            try
            {
                IntPtr ppSessionInfo = IntPtr.Zero;
                Int32 count = 0;
                // The API requires Reserved to be 0 and Version to be 1 for this call.
                Int32 retval = WTSEnumerateSessions(server, 0, 1, ref ppSessionInfo, ref count);
                Int32 dataSize = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                // The pointer is walked as a 64-bit integer, so the stepping works in both 32-bit
                // and 64-bit processes.
                Int64 current = ppSessionInfo.ToInt64();
 
 
                // When enumeration fails, nothing was allocated, so freeing is skipped and an
                // empty list is returned.
                if (retval != 0)
                {
                   for (int i = 0; i < count; i++)
                    {
                        WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure((System.IntPtr)current, typeof(WTS_SESSION_INFO));
                        // Moves to the next array entry; with 12-byte entries, for example, the
                        // third entry starts at the base address plus 24.
                        current += dataSize;
 
                        uint bytes_returned = 0;
                        TsSession ts_session = new TsSession();
                        IntPtr ppBuffer = IntPtr.Zero;

                        if (WTSQuerySessionInformation(server, si.SessionID, WTS_INFO_CLASS.WTSClientAddress, out ppBuffer, out bytes_returned))
                        {
                            WTS_CLIENT_ADDRESS clAddress = new WTS_CLIENT_ADDRESS();
                            clAddress = (WTS_CLIENT_ADDRESS)Marshal.PtrToStructure(ppBuffer, clAddress.GetType());
                            AddressFamily addrFamily = (AddressFamily)clAddress.AddressFamily;

                            if (addrFamily == AddressFamily.InterNetworkV6)
                            {
                                ts_session.IpAddress = new IPAddress(clAddress.Address.Skip(2).Take(16).ToArray()).ToString();
                            }
                            else if (addrFamily == AddressFamily.InterNetwork)
                            {
                                ts_session.IpAddress = string.Format("{0}.{1}.{2}.{3}", clAddress.Address[2], clAddress.Address[3],
                                      clAddress.Address[4], clAddress.Address[5]);
                            }
                            // This runs for every family, so an unrecognised family leaves only a
                            // space and the family name, such as " Unspecified".
                            ts_session.IpAddress += " " + addrFamily.ToString();
                        }
                        ret.Add(si.SessionID + " " + si.State + " " + si.pWinStationName + "  " + ts_session.IpAddress);
                    }
 
                    // The array is freed only after the loop, because every si was copied out of
                    // this buffer.
                    WTSFreeMemory(ppSessionInfo);
                }            
            }
            finally
            {
                // The handle is closed even when marshalling inside the loop throws.
                CloseServer(server);
            }
 
            return ret;
}

        /// <summary>
        /// User's name
        /// </summary>
        public string GetCurrentUserName()
        {
            uint ret = 0;
            IntPtr pBuffer =IntPtr.Zero;
 
            //*********** Now looking for user's name
                    if (WTSQuerySessionInformation( IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSUserName, out pBuffer, out ret))
                    {
                        // The returned byte count includes the terminating null, which the next
                        // line strips along with surrounding whitespace.
                        String userName = Marshal.PtrToStringAnsi(pBuffer,(int)ret);
                        return userName.Replace("\0","").Trim();
                    }
            
            return "";
        }

        /// <summary>
        /// Current session id
        /// </summary>
        public int? GetCurrentSessionId()
        {
            uint ret = 0;
            IntPtr pBuffer = IntPtr.Zero;

            if (WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId, out pBuffer, out ret))
            {
                // The buffer holds the id as an unsigned 32-bit value, which is read as uint and
                // then converted to int. The null below signals a failed query.
                return Convert.ToInt32(Marshal.PtrToStructure(pBuffer, typeof (uint)));
            }

            return null;
        }

        public ClientAddress GetCurrentClientAddress()
        {
            uint bytes_returned = 0;
            IntPtr ppBuffer = IntPtr.Zero;

            if (WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSClientAddress,
            out ppBuffer, out bytes_returned))
            {
                WTS_CLIENT_ADDRESS clAddress = new WTS_CLIENT_ADDRESS();
                clAddress = (WTS_CLIENT_ADDRESS) Marshal.PtrToStructure(ppBuffer, clAddress.GetType());
                AddressFamily addrFamily = (AddressFamily) clAddress.AddressFamily;
                
                if (addrFamily == AddressFamily.InterNetworkV6)
                {
                    return new ClientAddress
                    {
                        AddressFamily = addrFamily,
                        Address =
                            new IPAddress(clAddress.Address.Skip(2).Take(16).ToArray()).ToString()
                    };
                }

                if (addrFamily == AddressFamily.InterNetwork)
                {
                    return new ClientAddress
                    {
                        AddressFamily = addrFamily,
                        Address = string.Format("{0}.{1}.{2}.{3}", clAddress.Address[2], clAddress.Address[3], clAddress.Address[4], clAddress.Address[5])
                    };
                }
            }

            // Reached when the query fails or the family is neither IPv4 nor IPv6, so callers must
            // handle null.
            return null;
        }

        public class ClientAddress
        {
            public string Address { get; set; }
            public AddressFamily AddressFamily { get; set; }
        }
    }
}
