using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Galviren;
using Galviren.Classes;
using Tools.ComponentModel.Design;

namespace TorneLio
{
	/// <summary>
	/// Komunikácia (linková vrstva) so staršími pokladnicami Euro. Nastavenia sú skutočné,
	/// prenos po linke (rámcovanie, potvrdenia) zatiaľ nie je implementovaný (issue 11).
	/// </summary>
	[ComVisible(false)]
	public class clsComm
	{
		#region Packet

		public enum PacketType
		{
			DataBlock
		}

		/// <summary>
		/// Jeden blok dát posielaný do pokladne alebo z nej prijatý.
		/// </summary>
		[ComVisible(false)]
		public class Packet
		{
			public Packet(PacketType type, List<int> data, CashType cashType, Commnad command)
			{
				Type = type;
				Data = data;
				CashType = cashType;
				Command = command;
			}

			public PacketType Type { get; set; }
			public List<int> Data { get; set; }
			public CashType CashType { get; set; }
			public Commnad Command { get; set; }
			/// <summary>
			/// Popis bloku pre chybové hlásenia.
			/// </summary>
			public string Name { get; set; }
		}

		#endregion

		#region Inicializácia a nastavenia

		private ConfigRegTelbetec config;
		private CashOptions cashOptions;
		private GalvirenSerialPort serialPort;

		public clsComm() : this(new ConfigRegTelbetec())
		{
		}

		public clsComm(ConfigRegTelbetec config)
		{
			Config = config;
		}

		public ConfigRegTelbetec Config
		{
			get { return config; }
			set
			{
				config = value ?? new ConfigRegTelbetec();
				cashOptions = null;
				if (serialPort != null && !serialPort.IsOpen)
				{
					serialPort.PortName = "COM" + config.Port;
					serialPort.BaudRate = config.Speed;
				}
			}
		}

		public CashType CashType
		{
			get { return Config.CashType; }
			set
			{
				Config.CashType = value;
				cashOptions = null;
			}
		}

		public CashOptions CashOptions
		{
			get { return cashOptions ?? (cashOptions = new CashOptions(Config)); }
		}

		public int CashNo { get { return Config.CashNo; } set { Config.CashNo = value; } }

		public int Timeout { get { return Config.Timeout; } set { Config.Timeout = value; } }

		public bool AutomaticDecimalsControl { get { return Config.AutomaticDecimalsControl; } set { Config.AutomaticDecimalsControl = value; } }

		public bool ControlSafeMode { get { return Config.ControlSafeMode; } set { Config.ControlSafeMode = value; } }

		public bool ControlDecimlasCount { get; set; } = true;

		public bool AutomaticReadDph { get { return true; } }

		public bool ControlDph { get { return true; } }

		public GalvirenSerialPort SerialPort
		{
			get { return serialPort ?? (serialPort = new GalvirenSerialPort("COM" + Config.Port, Config.Speed, Parity.None, 8, StopBits.One)); }
		}

		#endregion

		#region Komunikácia

		public void ReloadCashInfo(bool force)
		{
			throw new NotImplementedException();
		}

		public CashFiscalInfo ReadFiscalInfo()
		{
			throw new NotImplementedException();
		}

		public void SendCommand(Packet packet)
		{
			throw new NotImplementedException();
		}

		public void SendCommand(Packet packet, int from, int to)
		{
			throw new NotImplementedException();
		}

		public void SendCommandsSafe(List<Packet> packets, Commnad command, int step, int total)
		{
			throw new NotImplementedException();
		}

		public List<Packet> ReadData(Packet request, int from, int to, bool multiPacket, int perPacket, int total)
		{
			throw new NotImplementedException();
		}

		public void WriteToPort(List<int> data)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region Statické pomocné metódy

		public static string GetDescription(Enum value)
		{
			return EnumTypeConverter.GetDescription(value);
		}

		public static decimal Round(decimal value, int decimals)
		{
			throw new NotImplementedException();
		}

		public static void GetByte(int value, out int byte1, out int byte2, out int byte3, out int byte4)
		{
			throw new NotImplementedException();
		}

		public static int GetByte(decimal value, int index)
		{
			throw new NotImplementedException();
		}

		public static int[] GetWord(decimal value)
		{
			throw new NotImplementedException();
		}

		public static int[] GetWordHigToLow(decimal value)
		{
			throw new NotImplementedException();
		}

		public static int GetInt(int low, int high)
		{
			throw new NotImplementedException();
		}

		public static double GetDouble(List<int> data, int offset, int length)
		{
			throw new NotImplementedException();
		}

		public static double GetDouble8(List<int> data, int offset)
		{
			throw new NotImplementedException();
		}

		public static void CheckIntRange(decimal value, string name)
		{
			throw new NotImplementedException();
		}

		public static void CheckPozitiveIntRange(decimal value, string name)
		{
			throw new NotImplementedException();
		}

		public static int[] ConvertStringToBCD(string text, int length)
		{
			throw new NotImplementedException();
		}

		public static string ConvertBCDToString(List<int> data, int offset, int length)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
