/*
 * Implements the cash-register interface for a device reached through a remote server instead of a
 * local port. Requests become a Bill, either an XML copy of a caller's bill or a new one holding a
 * single command text, and are wrapped in an XmlTask optionally aimed at the first code in
 * ServerDeviceCodes. They are sent through the POSClient property, which builds a fresh client
 * whenever the previous one is missing or no longer open. SendXml and SendCommand copy the
 * asynchronous and progress settings of an active job queue item onto the task. Answers are mapped
 * back into bill answers, report objects, a bill number or a flag, and several interface members
 * just return fixed values or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using Galviren.Classes.Device.ServerService;
using Galviren.Classes.ProcessingData;
using Galviren.Properties;
using Tools;
using Tools.ComponentModel.Design;

// ReSharper disable once CheckNamespace
namespace Galviren.Classes.Device.ServerService {
	[ComVisible(false)]
	public class POSServerDevice : ICash {

		#region Fields
		/// <summary>
		/// Owning output device; POSClient reads the client config from its ConfigDevice, and
		/// Dispose and TestDevice report through it.
		/// </summary>
		private OutputDevice outputDevice;
		/// <summary>
		/// Current server client; the POSClient getter replaces it and Dispose clears it.
		/// </summary>
		private POSClient posClient;
		/// <summary>
		/// Created on the first read of ServerDevicesStates, so that property never returns null;
		/// assigning null just makes the next read create a new empty list.
		/// </summary>
		private List<DeviceState4> serverDevicesStates;
		/// <summary>
		/// Guards the creation and replacement of posClient so that concurrent callers end up
		/// sharing one client.
		/// </summary>
		private Object posClientInitializationLock = new object();
		#endregion // Fields

		private Version serverVersion = new Version(1, 2, 0, 0);

		public POSServerDevice(OutputDevice outputDevice) {
			OutputDevice = outputDevice;
		}

		#region Properties
		#region OutputDevice
		public OutputDevice OutputDevice {
			get { return outputDevice; }
			set { outputDevice = value; }
		}
		#endregion // OutputDevice
		#region POSClient
		public POSClient POSClient {
			get {
				// Fast check outside the lock; the same test is repeated inside so that a thread
				// that waited does not replace a client another thread has just opened.
				if (posClient == null || !posClient.IsOpen) {
					lock (posClientInitializationLock) {
						if (posClient == null || !posClient.IsOpen) {
							if (posClient != null) {
								// Copied to a local because posClient is overwritten below; a
								// delegate reading the field would dispose the new client instead
								// of the old one.
								POSClient clientToDispose = posClient;
								// Disposal runs on a background task so the getter returns without
								// waiting for the old connection to shut down.
								GlobalGalviren.RunTask(delegate {
									clientToDispose.Dispose();
								});
							}
							// The replacement gets the client config from
							// outputDevice.ConfigDevice, along with the output device and this
							// driver, so outputDevice has to be set before the first send.
							posClient = POSClient.GetNewClient(true, outputDevice.ConfigDevice.ConfigPOSClient, outputDevice, this);
						}
					}
				}
				return posClient;
			}
		}
		#endregion // POSClient
		#region ServerVersion
		public Version ServerVersion {
			get { return serverVersion; }
			set { serverVersion = value; }
		}
		#endregion // ServerVersion
		#region ServerDevicesStates
		public List<DeviceState4> ServerDevicesStates {
			get { return serverDevicesStates ?? (serverDevicesStates = new List<DeviceState4>()); }
			set { serverDevicesStates = value; }
		}
		#endregion // ServerDevicesStates
		/// <summary>
		/// Only the first entry is used, as DeviceInfo.Code; a null or empty list sends requests
		/// without DeviceInfo.
		/// </summary>
		public List<String> ServerDeviceCodes { get; set; }
		#endregion // Properties

		#region ICash Members
		#region DeviceType
		public DeviceType DeviceType {
			get { return DeviceType.POSServerClient; }
		}
		#endregion // DeviceType
		#region MyDeviceName
		public string MyDeviceName {
			get { return EnumTypeConverter.GetDescription(this.DeviceType); }
		}
		#endregion // MyDeviceName
		#region CashNo
		/// <summary>
		/// Fixed values: CashNo reads 0 and PortOpen reads true, and both setters discard whatever
		/// they are given.
		/// </summary>
		public int CashNo {
			get { return 0; }
			set { }
		}
		#endregion // CashNo
		#region PortOpen
		public Boolean PortOpen {
			get { return true; }
			set { }
		}
		#endregion // PortOpen
		#region void Dispose()
		/// <summary>
		/// Runs outside posClientInitializationLock. An exception from Dispose goes to
		/// HandleException instead of escaping, and the field is cleared in both cases, so a later
		/// POSClient read builds a new client.
		/// </summary>
		public void Dispose() {
			if (posClient != null) {
				try {
					posClient.Dispose();
				} catch (Exception exception) {
					OutputDevice.HandleException(exception, false);
				}
				posClient = null;
			}
		}
		#endregion // void Dispose()
		#region bool CheckPortIdentity(PortChangeEventArgs e)
		/// <summary>
		/// Always false; this driver has no local port to compare.
		/// </summary>
		public Boolean CheckPortIdentity(PortChangeEventArgs e) {
			return false;
		}
		#endregion // bool CheckPortIdentity(PortChangeEventArgs e)
		#region OpenCashDrawer()
		/// <summary>
		/// The Command overload of SendCommand discards the answers and returns true, so this and
		/// the other Boolean command wrappers either return true or let an exception from the send
		/// propagate.
		/// </summary>
		public Boolean OpenCashDrawer() {
			return SendCommand(Command.OpenDrawer,false, true);
		}
		#endregion // OpenCashDrawer()
		#region SendBill(Bill bill)
		public Boolean SendBill(Bill bill) {
			// OutputDevice.SendBill runs the bill's commands through this driver's command calls,
			// so only the sale itself goes to the server.
			return SendXml(bill, false);
		}

		/// <summary>
		/// Runs a copy of the bill on the server's device (the first ServerDeviceCode; with none,
		/// the server picks it); the answers go into the bill's answers, the bill number the server
		/// adds after a sale into NewBillNo. False when an answer is an error.
		/// </summary>
		internal Boolean SendXml(Bill bill, Boolean withCommands) {
			// The round trip through XML gives a separate Bill, so clearing commands and setting
			// DeviceInfo below leave the caller's bill untouched; only its NewBillNo and
			// ReturnedAnswerCollection change.
			Bill task = Bill.BillFromXml(bill.BillToXml());
			if (!withCommands)
				task.Commands.Clear();
			// Count > 0 is checked before First(); with no codes DeviceInfo becomes null,
			// replacing any the copied bill carried.
			task.DeviceInfo = ServerDeviceCodes != null && ServerDeviceCodes.Count > 0 ? new DeviceInfo { Code = ServerDeviceCodes.First() } : null;
			XmlTask xmlTask = new XmlTask { Bill = task };
			if (GlobalGalviren.ServerManager.JobQueue.ActiveItem != null) {
				xmlTask.IsAsync = GlobalGalviren.ServerManager.JobQueue.ActiveItem.Item.IsAsync;
				xmlTask.ShowProgress = GlobalGalviren.ServerManager.JobQueue.ActiveItem.Item.ShowProgress;
			}

			POSClient client = POSClient;
			POSServerAnswer[] answers;
			try {
				// A null result becomes an empty array, so the loop adds nothing and the method
				// returns true.
				answers = client.SendXml(xmlTask, false, false) ?? new POSServerAnswer[0];
			} finally {
				client.Close();
			}
			foreach (POSServerAnswer answer in answers) {
				// A GetLastBillNo answer with a positive number counts as the new bill number only
				// when the copy has bill items. For example, with three items and BillNo 57,
				// NewBillNo becomes 57 and the answer is not added; with no items, the same answer
				// goes into ReturnedAnswerCollection.
				if (task.BillItems.Count > 0 && answer.Command == Command.GetLastBillNo && answer.BillNo > 0)
					bill.NewBillNo = answer.BillNo;
				else
					bill.ReturnedAnswerCollection.Add(answer.ToOdpoved());
			}
			// True when no answer carries TraceEventType.Error; answers of other event types do
			// not count.
			return !answers.Any(x => x.EventType == TraceEventType.Error);
		}
		#endregion // SendBill(Bill bill)
		#region XReport()
		public Boolean XReport() {
			return SendCommand(Command.XReport, false, true);
		}
		#endregion // XReport()
		#region DayReport()
		/// <summary>
		/// Returns the info of the first non-null answer whose Command is DayReport, even if that
		/// info is null. With no such answer, including a null or empty result, it throws the
		/// connection-failed MessageException. MonthReport and GetJournalMemoryState follow the
		/// same pattern.
		/// </summary>
		public DayReportInfo DayReport() {
			POSServerAnswer[] answers = SendCommand(GlobalGalviren.ServerManager.GetCmdText(Command.DayReport), false, true);
			if (answers != null && answers.Length > 0) {
				foreach (POSServerAnswer answer in answers) {
					if (answer != null && answer.Command == Command.DayReport) {
						return answer.DayReportInfo;
					}
				}
			}

			throw new MessageException(Resources.MSS_ConnectionFailed6, TraceEventType.Error, true);
		}
		#endregion // DayReport()
		#region MonthReport()
		public MonthReportInfo MonthReport() {
			POSServerAnswer[] answers = SendCommand(GlobalGalviren.ServerManager.GetCmdText(Command.MonthReport), false, true);
			if (answers != null && answers.Length > 0) {
				foreach (POSServerAnswer answer in answers) {
					if (answer != null && answer.Command == Command.MonthReport) {
						return answer.MonthReportInfo;
					}
				}
			}

			throw new MessageException(Resources.MSS_ConnectionFailed6, TraceEventType.Error, true);
		}
		#endregion // MonthReport()
		#region TestDevice()
		public Boolean TestDevice() {
			// Unlike the other requests, the test always runs synchronously and without progress,
			// whatever the active job item says.
			XmlTask xmlTask = new XmlTask {
				ShowProgress = false,
				IsAsync = false,
				Bill = new Bill()
			};

			if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0) {
				xmlTask.Bill.DeviceInfo = new DeviceInfo {
					Code = ServerDeviceCodes.FirstOrDefault()
				};
			}

			POSClient client = POSClient;
			try {
				// The device code goes both into the bill and as a separate argument.
				client.TestDevice(xmlTask, (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0) ? ServerDeviceCodes.FirstOrDefault() : null);
			} finally {
				client.Close();
			}
			// The outcome is read from OutputDevice.DeviceState after the call, not from a return
			// value. Both DeviceConnected and DeviceReadyToSale must be true; otherwise the
			// state's event text and type are thrown as a MessageException.
			if (OutputDevice.DeviceState.DeviceConnected && OutputDevice.DeviceState.DeviceReadyToSale) return true;
			throw new MessageException(OutputDevice.DeviceState.EventText, OutputDevice.DeviceState.EventType);
		}
		#endregion // TestDevice()
		#region TestPrinter()
		public Boolean TestPrinter() {
			return true;
		}
		#endregion // TestPrinter()
		#region GetLastBillNo()
		public int GetLastBillNo() {
			// Returns the first positive BillNo from any answer, whatever its Command; for
			// example, answers with BillNo 0 and 12 give 12. When no answer has one, it returns 0
			// instead of throwing.
			POSServerAnswer[] answers = SendCommand(GlobalGalviren.ServerManager.GetCmdText(Command.GetLastBillNo), false, true);
			if (answers != null && answers.Length > 0) {
				foreach (POSServerAnswer answer in answers) {
					if (answer != null && answer.BillNo > 0) {
						return answer.BillNo;
					}
				}
			}

			return 0;
		}
		#endregion // GetLastBillNo()
		#region IsDrawerOpened()
		public Boolean IsDrawerOpened() {
			POSServerAnswer[] answers = SendCommand(GlobalGalviren.ServerManager.GetCmdText(Command.IsDrawerOpened), false, true);
			if (answers != null && answers.Length > 0) {
				foreach (POSServerAnswer answer in answers) {
					// The loop returns on its first pass, so only the first answer's Data is
					// converted to Boolean and later answers are never examined; a null or empty
					// result gives false.
					return (Boolean) GlobalGalviren.ConvertType(answer.Data, typeof(Boolean), false);
				}
			}

			return false;
		}

		#endregion // IsDrawerOpened()
		#region CopyLastBill()
		public Boolean CopyLastBill() {
			return SendCommand(Command.PrintCopyBill, false, true);
		}
		#endregion // CopyLastBill()
		#region SetTime(DateTime dateTime)
		/// <summary>
		/// Returns false without contacting the server.
		/// </summary>
		public Boolean SetTime(DateTime dateTime) {
			return false;
		}
		#endregion // SetTime(DateTime dateTime)
		#region CopyLastDayReport()
		public Boolean CopyLastDayReport() {
			return SendCommand(Command.CopyDayReport, false, true);
		}
		#endregion // CopyLastDayReport()
		#region CopyLastMonthReport()
		public Boolean CopyLastMonthReport() {
			return SendCommand(Command.CopyMonthReport, false, true);
		}
		#endregion // CopyLastMonthReport()
		#region GetJournalMemoryState()
		public JournalStateInfo GetJournalMemoryState() {
			POSServerAnswer[] answers = SendCommand(GlobalGalviren.ServerManager.GetCmdText(Command.GetJournalMemoryState), false, true);
			if (answers != null && answers.Length > 0) {
				foreach (POSServerAnswer answer in answers) {
					if (answer != null && answer.Command == Command.GetJournalMemoryState) {
						return answer.JournalStateInfo;
					}
				}
			}

			throw new MessageException(Resources.MSS_ConnectionFailed6, TraceEventType.Error, true);
		}

		#endregion // GetJournalMemoryState()
		#region ExportJournalToExternDevice()
		public void ExportJournalToExternDevice() {
			SendCommand(Command.ExportJournalToExternDevice, false, true);
		}
		#endregion // ExportJournalToExternDevice()
		#region AffirmCurrentInspectionRequest()
		public void AffirmCurrentInspectionRequest() {
			SendCommand(Command.ConfirmInspectionRequest, false, true);
		}
		#endregion // AffirmCurrentInspectionRequest()
		#region PrintFreeText(string text)
		/// <summary>
		/// Reports success without sending anything; the display methods below do nothing, CashIn
		/// and CashOut return null, and GetTestModeState returns false.
		/// </summary>
		public Boolean PrintFreeText(string text) {
			return true;
		}
		#endregion // PrintFreeText()
		#region DisplayRunDemo()
		public void DisplayRunDemo() {}
		#endregion // DisplayRunDemo()
		#region DisplayText(int position, string text)
		public void DisplayText(int position, string text) {}
		#endregion // DisplayText(int position, string text)
		#region DisplayClear()
		public void DisplayClear() {}
		#endregion // DisplayClear()
		#region CashIn(decimal val, string text, MediumOfPayment? mop)
		public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop) {
			return null;
		}
		#endregion // CashIn(decimal val, string text, MediumOfPayment? mop)
		#region CashOut(decimal val, string text, MediumOfPayment? mop)
		public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop) {
			return null;
		}
		#endregion // CashOut(decimal val, string text, MediumOfPayment? mop)
		#region DisplayData(DisplayData data)
		public void DisplayData(DisplayData data) {}
		#endregion // DisplayData(DisplayData data)
		#region GetTestModeState()
		public Boolean GetTestModeState() {
			return false;
		}
		#endregion // GetTestModeState()
		#region PrintIntervalReport(IntervalReport report)
		public void PrintIntervalReport(IntervalReport report) {
			// The report builds its own command text, which goes straight to the string overload;
			// the answers are discarded.
			SendCommand(report.ToGalvirenXmlCommand(), false, true);
		}
		#endregion // PrintIntervalReport(IntervalReport report)
		#endregion // ICash Members

		#region Custom Methods
		#region SendCommand(Command command,Boolean showMessage,Boolean throwEx)
		private Boolean SendCommand(Command command, Boolean showMessage, Boolean throwEx) {
			// GetCmdText turns the enum value into the command text sent to the server; the
			// answers are dropped and true is returned.
			SendCommand(GlobalGalviren.ServerManager.GetCmdText(command), showMessage, throwEx);
			return true;
		}
		#endregion // SendCommand(Command command,Boolean showMessage,Boolean throwEx)
		#region SendCommand(String command,Boolean showMessage,Boolean throwEx)
		/// <summary>
		/// Wraps one command text in a new bill: a single CommandDef carrying it with Command.None,
		/// plus DeviceInfo for the first server device code when there is one. Unlike SendXml, the
		/// task carries the bill as a serialized Xml string, not as a Bill object.
		/// </summary>
		private POSServerAnswer[] SendCommand(String command, Boolean showMessage, Boolean throwEx) {
			Bill bill = new Bill();
			bill.Commands.Add(new CommandDef(true, Command.None, 1, null, true) { CommandText = command });
			if (ServerDeviceCodes != null && ServerDeviceCodes.Count > 0) {
				bill.DeviceInfo = new DeviceInfo {
					Code = ServerDeviceCodes.FirstOrDefault()
				};
			}
			String prepareXml = bill.BillToXml();
			// The defaults are synchronous with no progress; an active job queue item overrides
			// both below.
			XmlTask xmlTask = new XmlTask {
				Xml = prepareXml,
				ShowProgress = false,
				IsAsync = false
			};

			if (GlobalGalviren.ServerManager.JobQueue.ActiveItem != null) {
				xmlTask.IsAsync = GlobalGalviren.ServerManager.JobQueue.ActiveItem.Item.IsAsync;
				xmlTask.ShowProgress = GlobalGalviren.ServerManager.JobQueue.ActiveItem.Item.ShowProgress;
			}

			// The connection is closed after every command, also a failed one; the next POSClient
			// access finds it closed and builds a new client.
			POSClient client = POSClient;
			try {
				return client.SendXml(xmlTask, showMessage, throwEx);
			} finally {
				client.Close();
			}
		}
		#endregion // POSServerAnswer SendCommand(String command,Boolean showMessage,Boolean throwEx)
		#region ShowProgressMethod(int progress)
		public delegate void ShowProgressEventHandler(int progress);
		public event Galviren.Classes.ShowProgressEventHandler ShowProgress;

		/// <summary>
		/// Raises the event only when there are subscribers; with none, the call does nothing
		/// instead of throwing a NullReferenceException.
		/// </summary>
		private void ShowProgressMethod(int progress) {
			if (ShowProgress != null) {
				ShowProgress(progress);
			}
		}
		#endregion // ShowProgressMethod(int progress)
		#endregion // Custom Methods
	}

}
