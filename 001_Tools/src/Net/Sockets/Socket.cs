/*
 * Subclass of the framework socket adding a TranslateException flag, Connect overloads that
 * forward to the base class and a helper that maps a SocketException to text. Both constructors
 * run the base constructor and then throw an Exception, so creating an instance ends in that
 * exception.
 */
using System;
using sock = System.Net.Sockets;
using System.Net;

namespace Tools.Net.Sockets
{
	public class Socket : System.Net.Sockets.Socket
	{
		private bool translateException = false;
		public Socket(sock.SocketInformation socketInformation): base(socketInformation)
		{
			throw new Exception("Class Tools.Net.Sockets.Socket is not implement.");
		}
		public Socket(sock.AddressFamily addressFamily, sock.SocketType socketType, sock.ProtocolType protocolType): base(addressFamily,socketType,protocolType)
		{
			throw new Exception("Class Tools.Net.Sockets.Socket is not implement.");
		}

		public bool TranslateException
		{
			set
			{
				translateException = value;
			}
			get
			{
				return translateException;
			}
		}

		/// <summary>
		/// These Connect methods hide the base ones rather than override them, so a call made
		/// through a System.Net.Sockets.Socket reference goes straight to the base implementation.
		/// </summary>
		public void Connect(EndPoint remoteEP)
		{
			base.Connect(remoteEP);
		}

		public void Connect(string host, int port)
		{
			base.Connect(host, port);
		}

		public void Connect(IPAddress ipAddress, int port)
		{
			base.Connect(ipAddress, port);
		}

		/// <summary>
		/// A SocketException from trying the addresses is caught and dropped, so this returns
		/// normally on a failed connect and callers must check Connected; other exceptions still
		/// propagate.
		/// </summary>
		public void Connect(IPAddress[] ipAddresses, int port)
		{
			try
			{
				base.Connect(ipAddresses, port);
			}
			catch(sock.SocketException)
			{
			}
		}

		/// <summary>
		/// Returns an empty string for every code named in the case list; only a code not listed
		/// there falls through to the exception's own Message.
		/// </summary>
		private string GetErrorText(sock.SocketException ex)
		{
			switch(ex.SocketErrorCode)
			{
				case sock.SocketError.SocketError:
				case sock.SocketError.Success:
				case sock.SocketError.OperationAborted:
				case sock.SocketError.IOPending:
				case sock.SocketError.Interrupted:
				case sock.SocketError.AccessDenied:
				case sock.SocketError.Fault:
				case sock.SocketError.InvalidArgument:
				case sock.SocketError.TooManyOpenSockets:
				case sock.SocketError.WouldBlock:
				case sock.SocketError.InProgress:
				case sock.SocketError.AlreadyInProgress:
				case sock.SocketError.NotSocket:
				case sock.SocketError.DestinationAddressRequired:
				case sock.SocketError.MessageSize:
				case sock.SocketError.ProtocolType:
				case sock.SocketError.ProtocolOption:
				case sock.SocketError.ProtocolNotSupported:
				case sock.SocketError.SocketNotSupported:
				case sock.SocketError.OperationNotSupported:
				case sock.SocketError.ProtocolFamilyNotSupported:
				case sock.SocketError.AddressFamilyNotSupported:
				case sock.SocketError.AddressAlreadyInUse:
				case sock.SocketError.AddressNotAvailable:
				case sock.SocketError.NetworkDown:
				case sock.SocketError.NetworkUnreachable:
				case sock.SocketError.NetworkReset:
				case sock.SocketError.ConnectionAborted:
				case sock.SocketError.ConnectionReset:
				case sock.SocketError.NoBufferSpaceAvailable:
				case sock.SocketError.IsConnected:
				case sock.SocketError.NotConnected:
				case sock.SocketError.Shutdown:
				case sock.SocketError.TimedOut:
				case sock.SocketError.ConnectionRefused:
				case sock.SocketError.HostDown:
				case sock.SocketError.HostUnreachable:
				case sock.SocketError.ProcessLimit:
				case sock.SocketError.SystemNotReady:
				case sock.SocketError.VersionNotSupported:
				case sock.SocketError.NotInitialized:
				case sock.SocketError.Disconnecting:
				case sock.SocketError.TypeNotFound:
				case sock.SocketError.HostNotFound:
				case sock.SocketError.TryAgain:
				case sock.SocketError.NoRecovery:
				case sock.SocketError.NoData:
					return "";
			}
			return ex.Message;
		}
	}
}
