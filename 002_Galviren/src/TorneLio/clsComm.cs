using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using Galviren;
using Galviren.Classes;
using Tools.ComponentModel.Design;

namespace TorneLio
{
	/// <summary>
	/// Komunikácia (linková vrstva) so staršími pokladnicami Euro: blokové rámce s adresou pokladne,
	/// potvrdenia ACK/NAK, kódy chýb pokladne (CashCodeException) a časovanie z ConfigRegTelbetec.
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

		// Rámcovanie linky (blokový prenos):
		//   PC -> pokladňa: STX adresa(CashNo) príkaz od(2) do(2) dĺžka(2) dáta XOR; čísla sú little-endian,
		//   XOR je XOR všetkých bajtov medzi STX a XOR. Pred každým rámcom ide impulz na DTR
		//   (DelayBeforeImpulse, ImpulseTime, DelayAfterImpulse).
		//   pokladňa -> PC: ACK (vykonané), NAK (poškodený rámec - PC ho pošle znova, najviac 3x),
		//   ESC kód (príkaz odmietnutý, kód chyby pokladne) alebo dátové bloky STX adresa príkaz dĺžka(2) dáta XOR,
		//   každý potvrdený ACK (pri zlom XOR NAK, pokladňa ho zopakuje) a ukončené EOT.
		public const int STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, ESC = 0x1B;
		private const int Attempts = 3;

		/// <summary>
		/// Načíta parametre pokladne (príkaz 255) do CashOptions.CashInfo; bez force len ak ešte nie sú načítané.
		/// </summary>
		public void ReloadCashInfo(bool force)
		{
			if (!force && CashOptions.CashInfo != null)
				return;
			CashOptions.CanCommand(Commnad.ReadInfo);
			var data = ReadData(new Packet(PacketType.DataBlock, new List<int>(), CashType, Commnad.ReadInfo), 0, 0, false, 1, 1);
			CashOptions.CashInfo = new CashInfo(data[0].Data);
		}

		public CashFiscalInfo ReadFiscalInfo()
		{
			CashOptions.CanCommand(Commnad.ReadFiscalInfo);
			var data = ReadData(new Packet(PacketType.DataBlock, new List<int>(), CashType, Commnad.ReadFiscalInfo), 0, 0, false, 1, 1);
			return new CashFiscalInfo(data[0].Data);
		}

		public void SendCommand(Packet packet)
		{
			SendCommand(packet, 0, 0);
		}

		/// <summary>
		/// Pošle príkaz s rozsahom od-do a počká na potvrdenie pokladne.
		/// </summary>
		public void SendCommand(Packet packet, int from, int to)
		{
			for (var attempt = 1; ; attempt++)
			{
				SendFrame(packet, from, to);
				var answer = ReadAnswer(packet.Command);
				if (answer == ACK)
					return;
				if (answer != NAK)
					throw new MessageException("Pokladňa na príkaz '{0}' poslala neočakávanú odpoveď {1}.", GetDescription(packet.Command), answer);
				if (attempt == Attempts)
					throw new MessageException("Pokladňa {0}x odmietla poškodený blok príkazu '{1}'.", Attempts, GetDescription(packet.Command));
			}
		}

		/// <summary>
		/// Pošle bloky jeden po druhom (od = poradie bloku, do = posledný blok), každý až po potvrdení
		/// predošlého; chyba nesie názov bloku. step/total sú pre priebeh.
		/// </summary>
		public void SendCommandsSafe(List<Packet> packets, Commnad command, int step, int total)
		{
			for (var i = 0; i < packets.Count; i++)
			{
				try
				{
					SendCommand(packets[i], i, packets.Count - 1);
				}
				catch (Exception ex) when (!string.IsNullOrEmpty(packets[i].Name) && ex is MessageException)
				{
					if (ex is CashCodeException)
						throw new CashCodeException(packets[i].Name + ": " + ex.Message, ((CashCodeException)ex).Code);
					throw new MessageException(packets[i].Name + ": " + ex.Message, ex);
				}
				ShowProgress(command, Math.Min(total, (i + 1) * step), total);
			}
		}

		/// <summary>
		/// Pošle požiadavku na čítanie a prijme dátové bloky až po EOT (multiPacket=false: práve jeden blok).
		/// perPacket/total sú pre priebeh (koľko jednotiek nesie jeden blok, spolu).
		/// </summary>
		public List<Packet> ReadData(Packet request, int from, int to, bool multiPacket, int perPacket, int total)
		{
			var packets = new List<Packet>();
			for (var attempt = 1; ; attempt++)
			{
				SendFrame(request, from, to);
				var answer = ReadAnswer(request.Command);
				if (answer == STX)
					break;
				if (answer != NAK || attempt == Attempts)
					throw new MessageException("Pokladňa na príkaz '{0}' neposlala dáta (odpoveď {1}).", GetDescription(request.Command), answer);
			}
			for (var answer = STX; answer != EOT; answer = ReadAnswer(request.Command))
			{
				if (answer != STX)
					throw new MessageException("Pokladňa pri príkaze '{0}' poslala neočakávaný bajt {1}.", GetDescription(request.Command), answer);
				var head = ReadBytes(4);
				var data = ReadBytes(GetInt(head[2], head[3]));
				var xor = head.Concat(data).Aggregate(0, (x, y) => x ^ y);
				if (xor != ReadBytes(1)[0] || head[0] != CashNo || head[1] != (int)request.Command)
				{
					WriteBytes(new List<int> { NAK });
					continue;
				}
				WriteBytes(new List<int> { ACK });
				packets.Add(new Packet(PacketType.DataBlock, data, CashType, request.Command));
				ShowProgress(request.Command, Math.Min(total, packets.Count * perPacket), total);
			}
			if (!multiPacket && packets.Count != 1)
				throw new MessageException("Pokladňa na príkaz '{0}' poslala {1} blokov dát.", GetDescription(request.Command), packets.Count);
			if (Config.DelayAfterAnswer > 0)
				Thread.Sleep(Config.DelayAfterAnswer);
			return packets;
		}

		/// <summary>
		/// Zapíše bajty na port bez rámca (priame povely, napr. Euro2000M).
		/// </summary>
		public void WriteToPort(List<int> data)
		{
			WriteBytes(data);
		}

		private void SendFrame(Packet packet, int from, int to)
		{
			var frame = new List<int> { CashNo, (int)packet.Command, GetByte(from, 0), GetByte(from, 1), GetByte(to, 0), GetByte(to, 1) };
			frame.AddRange(GetWord(packet.Data.Count).Take(2));
			frame.AddRange(packet.Data.Select(x => x < 0 || x > 255 ? '?' : x));
			frame.Add(frame.Aggregate(0, (x, y) => x ^ y));
			frame.Insert(0, STX);
			OpenPort();
			SerialPort.DiscardInBuffer();
			Impulse();
			WriteBytes(frame);
		}

		/// <summary>
		/// Prebudí rozhranie pokladne impulzom na DTR.
		/// </summary>
		private void Impulse()
		{
			Thread.Sleep(Config.DelayBeforeImpulse);
			try
			{
				SerialPort.DtrEnable = true;
				Thread.Sleep(Config.ImpulseTime);
				SerialPort.DtrEnable = false;
			}
			catch (System.IO.IOException) { }
			Thread.Sleep(Config.DelayAfterImpulse);
		}

		/// <summary>
		/// Prvý bajt odpovede (čaká najviac CashOptions.Timeout); ESC kód vyhodí CashCodeException.
		/// </summary>
		private int ReadAnswer(Commnad command)
		{
			var answer = ReadBytes(1)[0];
			if (answer == ACK && Config.DelayAfterAnswer > 0)
				Thread.Sleep(Config.DelayAfterAnswer);
			if (answer != ESC)
				return answer;
			var code = ReadBytes(1)[0];
			throw new CashCodeException(code == 66
				? string.Format("Pokladňa nepodporuje príkaz '{0}' (kód chyby {1}).", GetDescription(command), code)
				: string.Format("Pokladňa odmietla príkaz '{0}', kód chyby {1}.", GetDescription(command), code), code);
		}

		private List<int> ReadBytes(int count)
		{
			OpenPort();
			SerialPort.ReadTimeout = CashOptions.Timeout;
			var data = new List<int>(count);
			try
			{
				while (data.Count < count)
					data.Add(SerialPort.ReadByte());
			}
			catch (TimeoutException ex)
			{
				throw new TimeoutException(string.Format("Pokladňa {0} ({1}) neodpovedala do {2} ms.", CashNo, SerialPort.PortName, CashOptions.Timeout), ex);
			}
			return data;
		}

		private void WriteBytes(List<int> data)
		{
			OpenPort();
			var bytes = data.Select(x => (byte)x).ToArray();
			SerialPort.Write(bytes, 0, bytes.Length);
		}

		private void OpenPort()
		{
			if (!SerialPort.IsOpen)
				SerialPort.OpenPort();
		}

		private void ShowProgress(Commnad command, int value, int total)
		{
			if (total <= 0)
				return;
			try
			{
				Tools.Windows.Forms.Progress.ProgressForm.ProgressMaximum = total;
				Tools.Windows.Forms.Progress.ProgressForm.ProgressValue = Math.Max(0, Math.Min(total, value));
			}
			catch (Exception) { }
			Tools.Windows.Forms.Progress.CheckReguestToCloseAndThrowException();
			Cash.Progress(value, total, GetDescription(command));
		}

		#endregion

		#region Statické pomocné metódy

		public static string GetDescription(Enum value)
		{
			return EnumTypeConverter.GetDescription(value);
		}

		/// <summary>
		/// Zaokrúhli polovicu smerom od nuly (1.235 -> 1.24).
		/// </summary>
		public static decimal Round(decimal value, int decimals)
		{
			return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Rozloží číslo na 4 bajty, od najnižšieho.
		/// </summary>
		public static void GetByte(int value, out int byte1, out int byte2, out int byte3, out int byte4)
		{
			var word = GetWord(value);
			byte1 = word[0];
			byte2 = word[1];
			byte3 = word[2];
			byte4 = word[3];
		}

		/// <summary>
		/// Bajt index (0 = najnižší) celej časti čísla.
		/// </summary>
		public static int GetByte(decimal value, int index)
		{
			return (int)(((long)value >> (8 * index)) & 0xFF);
		}

		/// <summary>
		/// 4 bajty čísla (little-endian, záporné v doplnkovom kóde).
		/// </summary>
		public static int[] GetWord(decimal value)
		{
			return new[] { GetByte(value, 0), GetByte(value, 1), GetByte(value, 2), GetByte(value, 3) };
		}

		/// <summary>
		/// 4 bajty čísla od najvyššieho.
		/// </summary>
		public static int[] GetWordHigToLow(decimal value)
		{
			return GetWord(value).Reverse().ToArray();
		}

		public static int GetInt(int low, int high)
		{
			return low + high * 256;
		}

		/// <summary>
		/// Číslo z length bajtov od offset (little-endian); 2 bajty bez znamienka, 4 a 8 so znamienkom.
		/// </summary>
		public static double GetDouble(List<int> data, int offset, int length)
		{
			long value = 0;
			for (var i = length - 1; i >= 0; i--)
				value = (value << 8) | (long)(data[offset + i] & 0xFF);
			if (length == 4)
				value = (int)value;
			return value;
		}

		public static double GetDouble8(List<int> data, int offset)
		{
			return GetDouble(data, offset, 8);
		}

		public static void CheckIntRange(decimal value, string name)
		{
			if (value < int.MinValue || value > int.MaxValue)
				throw new MessageException("{0} Hodnota {1} je mimo rozsah pokladne ({2} až {3}).", name, value, int.MinValue, int.MaxValue);
		}

		public static void CheckPozitiveIntRange(decimal value, string name)
		{
			if (value < 0 || value > int.MaxValue)
				throw new MessageException("{0} Hodnota {1} je mimo rozsah pokladne (0 až {2}).", name, value, int.MaxValue);
		}

		/// <summary>
		/// Číslice po dvoch v bajte (prvá vo vyššej polovici), zvyšok doplnený 0xF.
		/// </summary>
		public static int[] ConvertStringToBCD(string text, int length)
		{
			text = (text ?? "").Trim();
			if (text.Any(c => c < '0' || c > '9'))
				throw new MessageException("Čiarový kód '{0}' môže obsahovať len číslice.", text);
			if (text.Length > length * 2)
				throw new MessageException("Čiarový kód '{0}' je dlhší ako {1} číslic.", text, length * 2);
			var nibbles = text.Select(c => c - '0').Concat(Enumerable.Repeat(0xF, length * 2 - text.Length)).ToList();
			return Enumerable.Range(0, length).Select(i => nibbles[2 * i] * 16 + nibbles[2 * i + 1]).ToArray();
		}

		public static string ConvertBCDToString(List<int> data, int offset, int length)
		{
			var text = "";
			foreach (var nibble in data.Skip(offset).Take(length).SelectMany(b => new[] { b >> 4 & 0xF, b & 0xF }))
			{
				if (nibble > 9)
					break;
				text += (char)('0' + nibble);
			}
			return text;
		}

		#endregion
	}
}
