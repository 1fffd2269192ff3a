/*
 * Plain data holders for the messaging layer: an error message with a trace severity, a client's
 * registration state overall and per destination group, and the server's name, version and state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace Galviren.Classes.Device.ServerService
{
	/// <summary>
	/// Does not derive from Exception, so it carries an error as data and is never thrown; severity
	/// defaults to Error.
	/// </summary>
	public class MessagingSystemException
	{
		public MessagingSystemException(string message)
		{
			Message = message;
			EventType = TraceEventType.Error;
		}
		public string Message { get; set; }
		public TraceEventType EventType { get; set; }
	}

	public class ClientStateData
	{
		public ClientStateData()
		{
			// Only DestinationGroupsState starts as an empty dictionary;
			// DestinationGroupsStateValues stays null until assigned.
			this.DestinationGroupsState = new Dictionary<string, ClientState>();
		}

		/// <summary>
		/// Stav pre daný kľúč User.UserName + HFZ.Guid
		/// </summary>
		public ClientState ClientKeyState { get; set; }

		/// <summary>
		/// Stavy definované pre jednotlivé DestinationGroups
		/// </summary>
		public Dictionary<string, ClientState> DestinationGroupsState { get; set; }

		public Dictionary<string, Dictionary<string, object>> DestinationGroupsStateValues { get; set; }

		public bool ReregistrationRequired { get; set; }
	}


	public class ServerStateData
	{
		public const string ServerSourceKey = "server";

		public string ServerName { get; set; }
		public string ServerVersion { get; set; }
		public string ServerState { get; set; }
	}
}
