using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Galviren.Classes;
using Tools.Text;
using Ionic.Zip;

namespace TorneLio
{
	/// <summary>
	/// Metódy pre jednotlivé balíky použité v komunikácii s pokladnicou TELBETEC.
	/// </summary>
	[ComVisible(false)]
	public class clsPacket
	{
		#region Inicializácia

		internal clsComm euroComm;
		/// <summary>
		/// Trieda pracujúca s komunikáciou s pokladňou.
		/// </summary>
		public clsComm EuroComm { get { return euroComm; } set { euroComm = value; } }

		/// <summary>
		/// Typ pokladnice (Euro200, Euro500FP, Euro2000...).
		/// </summary>
		internal CashType CashType { get { return EuroComm.CashType; } set { EuroComm.CashType = value; } }

		/// <summary>
		/// Inicializuje objekt na prácu s pokladňou.
		/// </summary>
		public clsPacket()
		{
			EuroComm = new clsComm();
		}

        /// <summary>
        /// Inicializuje objekt na pokladňou.
        /// </summary>
        public clsPacket(ConfigRegTelbetec config)
        {
            EuroComm = new clsComm(config);
        }

		#endregion

		#region Premenné

		private DPHCollection dphCollection;

		#endregion

		#region Vlastnosti

		public DPHCollection DPHCollection(int decimalsShowPrice)
		{
			// Rates are cached and reread only when there is no cached set or it has fewer than 4
			// rates. decimalsShowPrice matters only on such a reread.
			if (dphCollection == null || dphCollection.Count < 4)
				dphCollection = ReadDPH(decimalsShowPrice);
			return dphCollection;
		}

		/// <summary>
		/// Sústava príznakov - chybové hlásenia (pri Euro2000M - ignorované).
		/// </summary>
		private SystemFlag systemFlag;
		/// <summary>
		/// Sústava príznakov - chybové hlásenia (pri Euro2000M - ignorované).
		/// </summary>
		public SystemFlag SystemFlag
		{
			get 
			{
				if (systemFlag == null)
					SystemFlag = ReadSystemFlag();
				return systemFlag;
			}
			set 
			{ 
				if (value == null)
				{
					systemFlag = null;
					return;
				}
				// The value is stored before the checks, so it stays cached even when a check
				// below throws.
				systemFlag = value;
				if (EuroComm.ControlSafeMode && value.SafeMode != 0)
					throw new MessageException("Automatická kontrola úsporného režimu zistila, že pokladňa má zapnutý úsporný režim. Ak používate pokladňu na on-line predaj, odporúčame Vám úsporný režim vypnúť.\nAk toto hlásenie nechcete zobrazovať, vypnite kontrolu v Nastavenia->Euro pokladňa->Sys.príznaky.");
				if (CheckDateTime)
					if (Math.Abs((DateTime.Now - systemFlag.Date).TotalMinutes) > CheckDateTimeTolerance)
						throw new MessageException("Na zariadení je nastavený nesprávny čas. Aktuálny čas je: {0}, čas na zariadení je: {1}.", DateTime.Now.ToString(@"dd.MM.yyy HH:mm:ss"), systemFlag.Date.ToString(@"dd.MM.yyy HH:mm:ss"));
			}
		}

		/// <summary>
		/// Názov jednotiek.
		/// </summary>
		private string[] unitItems;
		/// <summary>
		/// Názov jednotiek.
		/// </summary>
		public string[] UnitItems
		{
			get 
			{
				if (unitItems == null)
					UnitItems = ReadUnitItems();
				return unitItems;
			}
			set 
			{ 
				unitItems = value;
			}
		}

		/// <summary>
		/// Konfigurácia komunikácie s pokladňou.
		/// </summary>
		public ConfigRegTelbetec Config { get { return EuroComm.Config; } set { EuroComm.Config = value; } }

		/// <summary>
		/// Zistuje či sa má kontrolovať čas na pokladni.
		/// </summary>
		public bool CheckDateTime { get { return Config.CheckDateTime; } set { Config.CheckDateTime = value; } }

		/// <summary>
		/// Odhýbka v minutách na čase pokladne.
		/// </summary>
		public int CheckDateTimeTolerance { get { return Config.CheckDateTimeTolerance; } set { Config.CheckDateTimeTolerance = value; } }
		#endregion

		#region Predaj

		/// <summary>
		/// Pošle uhradené ukončenie dokladu.
		/// </summary>
		/// <param name="paymentMode">Spôsob uhrady.</param>
		/// <param name="price">Cena.</param>
		/// <param name="currencyCommand">Typ výpisu - zostatok, vydať, príspevok.</param>
		/// <param name="creditCardNo">Číslo banky.</param>
		/// <param name="showDecimalsPrice">Počet desatinných miest pri cene.</param>
		internal void SendPaid(Galviren.MediumOfPayment paymentMode, decimal price, CurrencyCommand currencyCommand, int creditCardNo, int showDecimalsPrice)
		{
			// Every online sale step first asks the cash options whether this register model
			// accepts the online command, so an unsupported model fails before anything is written
			// to the port.
			EuroComm.CashOptions.CanCommand(Commnad.OnLine);

			// No payment medium or no currency command means nothing is sent, and the receipt
			// stays open.
			if (paymentMode == Galviren.MediumOfPayment.None)
				return;

			if (currencyCommand == CurrencyCommand.None)
				return;

			// The price goes as a whole number in the smallest displayed unit. For example, 12.50
			// with two decimals becomes 1250.
			price = clsComm.Round(price * (decimal)Math.Pow(10, showDecimalsPrice), 0);

			int bajt1, bajt2, bajt3, bajt4;
			clsComm.GetByte((int)price, out bajt1, out bajt2, out bajt3, out bajt4);

			// Vytvorenie balíka. 
			var data = new List<int> { bajt1, bajt2, bajt3, bajt4 };
			// Meal tickets and cheques share code 1, cards and partial payments share code 2, and
			// every other medium is sent as 0.
			data.Add(paymentMode == Galviren.MediumOfPayment.EatTicket ? 1 : (paymentMode == Galviren.MediumOfPayment.CreditCard || paymentMode == Galviren.MediumOfPayment.Partial ? 2 : (paymentMode == Galviren.MediumOfPayment.Cheque ? 1 : 0)));
			data.Add((int)currencyCommand);
			data.AddRange(GetCashText(creditCardNo.ToString(), 19));
			var packetlength = GetLengthOnlinePacket();
			// The fixed part so far is 4 price bytes, 1 medium byte, 1 currency byte and 19 text
			// bytes, which makes 25. Zeros fill the rest up to the online packet length.
			data.AddRange(new int[packetlength - 25]);
			// The final byte 0x05 tells the register that this online block is a payment.
			data.Add(0x05);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OnLine);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Ukončuje balík predaja.
		/// </summary>
		internal void SendEndOnLineComm()
		{
			EuroComm.CashOptions.CanCommand(Commnad.OnLine);
			var packetlength = GetLengthOnlinePacket();
			var data = new List<int>();
			// An all-zero body of the full online length followed by 0x04 is the
			// end-of-online-communication block.
			data.AddRange(new int[packetlength]);
			data.Add(0x04);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OnLine);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Ukončuje doklad.
		/// </summary>
		internal void SendEndSale()
		{
			EuroComm.CashOptions.CanCommand(Commnad.OnLine);

			// The Euro2000M has its own raw framing with retries, so it bypasses the packet layer.
			if (CashType == CashType.Euro2000M)
			{
				Euro2000MEndSale();
				return;
			}

			var packetlength = GetLengthOnlinePacket();
			var data = new List<int>();
			// An all-zero body followed by 0x03 closes the receipt. It differs from the payment
			// and end-of-communication blocks only in this last byte.
			data.AddRange(new int[packetlength]);
			data.Add(0x03);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OnLine);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Balík 31H (predaj PLU).
		/// </summary>
		internal void SalePLU(string name, string unitStr, int dptIndex, decimal dphValue, decimal unitPrice, decimal quantity, int pluNo, int dispDecimalsPrice, int amountDecimalsQuantity, CommandType cmdType, bool returnableContainer)
		{
			EuroComm.CashOptions.CanCommand(Commnad.OnLine);

			// Euro2000M gets no unit, PLU number or returnable flag, because its item frame has no
			// room for them.
			if (CashType == CashType.Euro2000M)
			{
				Euro2000MSale(name, quantity, unitPrice, dptIndex, dphValue, dispDecimalsPrice, cmdType);
				return;
			}
			// Mernú jednotku tovaru konvertuje z textu na poradové číslo:
			var unit = 1; // [1] default null alebo string.Empty
			if (string.IsNullOrEmpty(unitStr) || string.IsNullOrEmpty(unitStr.Trim()))
				unitStr = "";
			// Reading UnitItems may query the register the first time, because the property loads
			// lazily.
			for (var i = 0; i < UnitItems.Length; i++)
				if (UnitItems[i] == unitStr)
				{
					unit = i + 1;
					break;
				}

			// The sign of the quantity is dropped here. Returns and voids are expressed through
			// cmdType instead.
			quantity = Math.Abs(quantity);

			var data = new List<int>();
			data.AddRange(GetCashText(name, EuroComm.CashOptions.LengthName));

			// Bit 7 marks a returnable container on top of the unit index. For example, unit 3
			// with a container is sent as 131.
			data.Add(unit + (returnableContainer ? 128 : 0)); // MU nakódovaná + všeobecný vratný kontajner
			data.Add(dptIndex);

			// This throws when the rate is not among the register's rates, and it may first read
			// the rates from the register.
			var dph = DPHCollection(dispDecimalsPrice).GetDPH(dphValue);
			data.Add(dph.DphIndex);

			// The range is checked on the scaled values before rounding, so an item that would
			// overflow the register word fails with its name in the message.
			clsComm.CheckIntRange(unitPrice * (decimal)Math.Pow(10, dispDecimalsPrice), string.Format(@"Cena položky '{0}'.", name));
			clsComm.CheckIntRange(quantity * (decimal)Math.Pow(10, amountDecimalsQuantity), string.Format(@"Množstvo položky '{0}'.", name));

			unitPrice = unitPrice * (decimal)Math.Pow(10, dispDecimalsPrice);
			quantity = quantity * (decimal)Math.Pow(10, amountDecimalsQuantity);
			unitPrice = clsComm.Round(unitPrice, 0);
			quantity = clsComm.Round(quantity, 0);

			data.AddRange(clsComm.GetWord((long)unitPrice));
			data.AddRange(clsComm.GetWord((long)quantity));

			int bajt1 = 0, bajt2 = 0, bajt3 = 0, bajt4;
			clsComm.GetByte(pluNo, out bajt1, out bajt2, out bajt3, out bajt4);
			// HXLO: Low byte
			// HXHI: High byte
			data.Add(bajt1);
			data.Add(bajt2);
			data.Add((int)cmdType);

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OnLine);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Tlačí faktúru.
		/// </summary>
		/// <param name="name">Názov položky v includovej faktúre</param>
		/// <param name="price">Cena</param>
		/// <param name="quantity">Množstvo</param>
		/// <param name="dispDecimalsPrice">Počet desatinných mien pri ukazovaní ceny.</param>
		/// <param name="amountDecimalsQuantity">Počet desatinných mien pri ukazovaní množstva.</param>
		public void SaleInvoice(string name, decimal price, decimal quantity, int dispDecimalsPrice, int amountDecimalsQuantity)
		{
			EuroComm.CashOptions.CanCommand(Commnad.OnLine);

			clsComm.CheckIntRange(price * (decimal)Math.Pow(10, dispDecimalsPrice), string.Format(@"Cena položky '{0}'.", name));

			// The first byte is a sign flag: 1 for a negative quantity, otherwise 0. The quantity
			// itself is not sent.
			var data = new List<int> { quantity < 0 ? 1 : 0 };

			price = clsComm.Round(price * (decimal)Math.Pow(10, dispDecimalsPrice), 0);
			data.AddRange(clsComm.GetWord((long)price));

			// The name takes one byte less than the printer line width.
			data.AddRange(GetCashText(name, EuroComm.CashOptions.LineLength - 1));
			// Zeros fill the body so that the command byte below lands on the last position of the
			// online packet.
			data.AddRange(new int[EuroComm.CashOptions.OnlinePacketLength - data.Count - 1]);

			data.Add((int)CommandType.SaleInvoice);

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OnLine);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Sends one item to a Euro2000M as a raw frame. The frame is written up to three times
		/// until the register acknowledges it, and it throws when all three attempts are rejected.
		/// </summary>
		private void Euro2000MSale(string name, decimal quantity, decimal price, int dpt, decimal dphValue, int decimalsPrice, CommandType cmdType)
		{
			var i = 0;

			// The scaled price is not rounded here, unlike in SalePLU.
			price *= (decimal)Math.Pow(10, decimalsPrice);
			// cnt = cnt * 10000
			quantity = Math.Abs(quantity) * 10000;

			// Every command other than a plain PLU sale is flagged as negative (2).
			var negativ = cmdType != CommandType.SalePLU;

			while (i < 3)
			{
				// 0x60 nasledovane cislom sadzby DPH 1..4
				const int i60H = 0x60;
				// The department number is added to 0x60 to form the rate selector byte.
				var bajt2 = i60H + dpt;

				const int bajt3 = 24;
				var data = new List<int>();
				// The name is padded with spaces to exactly 14 characters.
				data.AddRange(GetCashText(name.PadRight(14, ' '), 14));
				data.Add(bajt2);
				data.Add(bajt3);
				data.AddRange(clsComm.GetWordHigToLow(price));
				data.AddRange(clsComm.GetWord(quantity));
				// These two bytes carry the fifth and sixth bytes of the quantity after the word
				// from GetWord.
				data.Add((int)(quantity / 256 / 256 / 256 / 256 % 256));
				data.Add((int)(quantity / 256 / 256 / 256 / 256 / 256 % 256));
				data.Add(negativ ? 2 : 1);
				// The checksum is the XOR of every byte of the frame before it, and it is appended
				// as the last byte.
				var xor = 0;
				foreach (var d in data)
					xor ^= d;
				data.Add(xor);
				EuroComm.WriteToPort(data);
				if (Euro2000MReadBool())
					return;
				i++;
			}
			throw new MessageException("Nepodarilo sa poslať položku '" + name + "'. Pokladňa položku neprijala.");
		}

		/// <summary>
		/// Closes the receipt on a Euro2000M: 26 zeros followed by two 3s, retried up to three
		/// times.
		/// </summary>
		private void Euro2000MEndSale()
		{
			var i = 0;
			while (i < 3)
			{
				var data = new List<int>(new int[26]);
				data.Add(3);
				data.Add(3);
				EuroComm.WriteToPort(data);
				if (Euro2000MReadBool())
					return;
				i++;
			}
			throw new MessageException("Nepodarilo sa ukončiť doklad. Pokladňa ukončenie dokladu neprijala. Pokúste sa ukončiť doklad ručne.");
		}

		/// <summary>
		/// Returns true only when the reply byte is 0xAA. Any other byte returns false so that the
		/// caller resends. Three read timeouts in a row raise an error instead.
		/// </summary>
		private bool Euro2000MReadBool()
		{
			var attempts = 0;
			while (attempts < 3)
			{
				try
				{
					return EuroComm.SerialPort.ReadByte() == 0xAA;
				}
				catch (TimeoutException)
				{
					attempts++;
				}
			}
			throw new MessageException(@"Pokladňa neodpovedala do stanoveného limitu.");
		}

		/// <summary>
		/// Waits up to 15 seconds for the register's zero sync byte. A nonzero byte fails at once,
		/// because the catch below handles only timeouts.
		/// </summary>
		internal void Euro2000MWaitToSynch()
		{
			var timeout = new TimeSpan(0, 0, 15);

			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();
			while (sw.Elapsed < timeout)
			{
				try
				{
					var b = EuroComm.SerialPort.ReadByte();
					if (b == 0)
						return;
					throw new MessageException(@"Neznámy stav pokladne!");
				}
				catch (TimeoutException)
				{
				}
			}
			throw new MessageException(@"Nepodarilo sa nadviazať komunikáciu s pokladňou - neprišiel synchronizačný impulz.");
		}

		/// <summary>
		/// Vracia dĺžku packetu potrebnú pre posielanie onlinového predaja.
		/// </summary>
		/// <returns>Dĺžku packetu potrebnú pre posielanie onlinového predaja.</returns>
		private int GetLengthOnlinePacket()
		{
			// The online body length is the model's name length plus 13.
			return EuroComm.CashOptions.LengthName + 13;
		}

		#endregion

		#region Uzávierky

		/// <summary>
		/// Vykoná denú uzávierku.
		/// </summary>
		internal void SendDayReport()
		{
			EuroComm.CashOptions.CanCommand(Commnad.DayReport);

			var data = new List<int> { 0x01 };
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.DayReport);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Vykoná X uzávierku.
		/// </summary>
		internal void SendXReport()
		{
			EuroComm.CashOptions.CanCommand(Commnad.DayReport);

			var data = new List<int> { 0x00 };
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.DayReport);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Vykoná mesačnú uzávierku.
		/// </summary>
		internal void SendMonthReport()
		{
			// Cash info is refreshed first so that the version check sees the connected register.
			// Protocol versions below 410 cannot run month reports.
			EuroComm.ReloadCashInfo(false);
			if (EuroComm.CashOptions.CashInfo.ProtocolVersion < 410)
				throw new MessageException(string.Format("Vaša pokladnica nepodporuje mesačnú uzávierku, pretože má starší firmware (ver.kom.p. {0}, potrebná je {1}).", EuroComm.CashOptions.CashInfo.ProtocolVersion, 410));
			EuroComm.CashOptions.CanCommand(Commnad.MonthReport);

			var data = new List<int> { 0x01 };
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.MonthReport);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Vykoná X mesačnú uzávierku.
		/// </summary>
		internal void SendXMonthReport()
		{
			EuroComm.ReloadCashInfo(false);
			if (EuroComm.CashOptions.CashInfo.ProtocolVersion < 410)
				throw new MessageException(string.Format("Vaša pokladnica nepodporuje mesačnú uzávierku, pretože má starší firmware (ver.kom.p. {0}, potrebná je {1}).", EuroComm.CashOptions.CashInfo.ProtocolVersion, 410));
			EuroComm.CashOptions.CanCommand(Commnad.MonthReport);

			var data = new List<int> { 0x00 };
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.MonthReport);
			EuroComm.SendCommand(packet);
		}


		#endregion

		#region PLU tovar

		/// <summary>
		/// Vyčíta PLU tovar.
		/// </summary>
		/// <param name="start">Index prvého načítavaného PLU od 1.</param>
		/// <param name="length">Koľko PLU od prvého tovaru načíta.</param>
		/// <param name="priceDispDecimals">Počet desatinného miesta pri načítaní Spotreba množstva.</param>
		/// <param name="decimalsShowPrice"></param>
		/// <returns>Kolekcia PLU.</returns>
		internal PLUCollection ReadPLU(int start, int length, int priceDispDecimals, int decimalsShowPrice)
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadPLU);
			// Callers pass a 1-based start. The read layer works 0-based, and the collection is
			// numbered back from start + 1.
			start--;
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadPLU);	// prázdny packet
			var plus = PLUCollection.GetCollection(EuroComm.ReadData( packet, start, length, true, EuroComm.CashOptions.CountReadPLUInPacket, length), EuroComm.CashType, start + 1, priceDispDecimals, EuroComm);
			// DPH values are resolved from each item's rate index only when reading or checking of
			// rates is enabled.
			if (EuroComm.AutomaticReadDph || EuroComm.ControlDph)
				foreach (var plu in plus)
				{
					var dph = DPHCollection(decimalsShowPrice).GetDPHByIndex(plu.Flag.DPH);
					if (dph == null)
						throw new MessageException(@"Pri priraďovaní hodnoty DPH k vyčítaným položkám program nedokázal priradiť hodnotu DPH k indexu DPH {0} na položke '{1}'.", plu.Flag.DPH, (object)plu.Name);
					plu.DPH = dph.DphVal;
				}
			return plus;
		}

		/// <summary>
		/// Vyčíta Report PLU tovar.
		/// </summary>
		/// <param name="start">Index prvého načítavaného PLU od 1.</param>
		/// <param name="length">Koľko PLU od prvého tovaru načíta.</param>
		/// <param name="decimalsDispPrice">Počet desatinného miesta pri načítaní Cena.</param>
		/// <param name="decimalsShowPrice"></param>
		/// <returns>Kolekcia PLU.</returns>
		internal SaledPLUCollection ReadReportPLU(int start, int length, int decimalsDispPrice, int decimalsShowPrice)
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadReportPLU);
			start--;
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadReportPLU);
			var salesPLU = SaledPLUCollection.GetCollection(
				EuroComm.ReadData(packet, start, length, true, EuroComm.CashOptions.CountReadReportPLUInPacket, length),
				EuroComm.CashType,
				decimalsDispPrice,
				decimalsShowPrice,
				false,
				start + 1,
				EuroComm);
			FillDPH(salesPLU, decimalsShowPrice);
			return salesPLU;
		}

		/// <summary>
		/// Posielanie balíka PLU cenivkovanie tovaru.
		/// </summary>
		/// <param name="pluCollection">Vybrané položky PLU.</param>
		/// <param name="priceDispDecimals">Počet desatinných miesta pri načítaní Cena.</param>
		internal void SendPLUWithQuantity(PLUCollection pluCollection, int priceDispDecimals, int decimalsShowPrice)
		{
			// Models with stock quantity use command 30, and the others use 29.
			var command = (Commnad)(EuroComm.CashOptions.HasQuantityStock ? 30 : 29);
			EuroComm.CashOptions.CanCommand(command);

			// This runs before the packets are built, because it rewrites each item's rate index
			// from its DPH value.
			CheckDPH(pluCollection, decimalsShowPrice);

			var packets = new List<clsComm.Packet>();
			var i = 0;

			// This changes the caller's items: negative stock quantities are set to 0 unless the
			// register accepts negatives.
			if (!EuroComm.CashOptions.AllowOverwriteNegativeStockQuantity)
				foreach (var plu in pluCollection.Where(x => x.Quantity < 0))
					plu.Quantity = 0;

			packets = new List<clsComm.Packet>();
			i = 0;
			foreach (var plu in pluCollection)
			{
				// Each PLU number and its linked PLU must not exceed the register's PLU count.
				// Nothing is sent if any item fails this check.
				if (plu.PluNumber > EuroComm.CashOptions.CountPLU)
					throw new MessageException(@"PLU " + plu.PluNumber + @", názov '" + plu.Name + @"' má väčšie číslo PLU, ako je najväčšie možné PLU pokladnice.");
				if (plu.Flag.JoinPLU > 0 && plu.Flag.JoinPLU > EuroComm.CashOptions.CountPLU)
					throw new MessageException(@"PLU " + plu.PluNumber + @", názov '" + plu.Name + @"' má väzbové PLU " + plu.Flag.JoinPLU + @", ktoré je väčšie, ako je najväčšie možné PLU pokladnice.");

				var data = plu.GetPLU(EuroComm.CashType, priceDispDecimals, EuroComm);
				// Each packet starts with a two-byte sequence number, counted from 0 in collection
				// order.
				data.Insert(0, clsComm.GetByte(i, 0));
				data.Insert(1, clsComm.GetByte(i, 1));
				var p = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, command);
				// The name identifies the failing item in errors from the sending layer.
				p.Name = @"PLU " + plu.PluNumber + @", názov '" + plu.Name + @"'";
				packets.Add(p);
				i++;
			}

			EuroComm.SendCommandsSafe(packets, command, 1, packets.Count);
		}

		/// <summary>
		/// Čítanie počtu zapísaných PLU položiek.
		/// </summary>
		/// <returns>Počet tovarov s predajom väčším ako 0.</returns>
		internal int CountSaledPLU()
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadCountSaledPLU);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadCountSaledPLU);
			var data = EuroComm.ReadData(packet, 0, 0, false, 1, 1);
			// The count is the first two bytes of the reply.
			return clsComm.GetInt(data[0].Data[0], data[0].Data[1]);
		}

		/// <summary>
		/// Načítanie zapísaných PLU položiek, ktoré sa nedajú nakódovať.
		/// </summary>
		/// <returns>Pole PLU.</returns>
		internal SaledPLUCollection ReadSaledPLU(int decimalsDispPrice, int decimalsShowPrice)
		{
			var length = CountSaledPLU();
			return ReadSaledPLU(length, decimalsDispPrice, decimalsShowPrice);
		}

		/// <summary>
		/// Načítanie zapísaných PLU položiek, ktoré sa nedajú nakódovať.
		/// </summary>
		/// <param name="length">Počet načítaných PLU.</param>
		/// <param name="decimalsDispPrice"></param>
		/// <param name="decimalsShowPrice"></param>
		/// <returns>Pole PLU.</returns>
		internal SaledPLUCollection ReadSaledPLU(int length, int decimalsDispPrice, int decimalsShowPrice)
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadSaledPLU);
			// A count of 0 throws instead of returning an empty collection.
			if (length == 0)
				throw new MessageException("Pokladňa nemá žiadny predaj s nenulovým množstvom.");

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadSaledPLU);
			var salesPLU = SaledPLUCollection.GetCollection(
				EuroComm.ReadData(packet, length, 0, true, EuroComm.CashOptions.CountReadSaledPLUInPacket, length),
				EuroComm.CashType,
				decimalsDispPrice,
				decimalsShowPrice,
				EuroComm);
			FillDPH(salesPLU, decimalsShowPrice);
			return salesPLU;
		}

		/// <summary>
		/// Nuluje načítané PLU.
		/// </summary>
		/// <param name="printReport">Či sa má tlačiť report.</param>
		internal void DeleteSaledPLU(bool printReport)
		{
			EuroComm.CashOptions.CanCommand(Commnad.DeleteSaledPLU);
			var start = 0;
			// The whole PLU range is passed. The comment says the register picks the read index
			// itself.
			var end = EuroComm.CashOptions.CountPLU; // Pokladňa si vyberie konkrétny načítaný index.
			var data = new List<int> { printReport ? 1 : 0 };
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.DeleteSaledPLU);
			EuroComm.SendCommand(packet, start, end);
		}

		#endregion

		#region Elektronický žurnál

		/// <summary>
		/// Zistuje dĺžku žurnálu v pokladni.
		/// </summary>
		/// <returns></returns>
		internal decimal LengthJournalText()
		{
			EuroComm.CashOptions.CanCommand(Commnad.JournalSize);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.JournalSize);
			var data = EuroComm.ReadData(packet, 0, 0, false, 1, 1);
			// The size is decoded from four bytes starting at offset 4 of the reply.
			return (decimal)clsComm.GetDouble(data[0].Data, 4, 4);
		}

		/// <summary>
		/// Načítava elektronický žurnál.
		/// </summary>
		/// <param name="delete">Či sa má po načítaní žurnál zmazať.</param>
		/// <returns>Pole načítaného žurnálu s jednotlivými riadkami.</returns>
		internal Journal ReadTextJournal(bool delete)
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadTextJournal);
			var journalSize = LengthJournalText();
			// An empty journal throws instead of returning no rows.
			if (journalSize == 0)
				throw new MessageException(@"Elektronický žurnál je prázdny.");

			var rows = new Journal();
			const int packetLength = 62;

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, !delete ? Commnad.ReadTextJournal : Commnad.DeleteTextJournal);
			// The size is split into bytes: bytes 2 and 3 form the first range argument, and bytes
			// 0 and 1 form the second.
			foreach (var p in EuroComm.ReadData(
				packet,
				clsComm.GetInt(clsComm.GetByte(journalSize, 2), clsComm.GetByte(journalSize, 3)),
				clsComm.GetInt(clsComm.GetByte(journalSize, 0), clsComm.GetByte(journalSize, 1)),
				false,
				packetLength,
				(int)journalSize))
			{
				// Each packet's first two bytes are skipped, and the rest is split into
				// 24-character journal lines.
				for (var j = 2; j < p.Data.Count; j += 24)
					rows.Add(GetCashString(p.Data, j, 24));
			}
			return rows;
		}

		/// <summary>
		/// Nuluje elektronický žurnál.
		/// </summary>
		/// <param name="textJournal">Nulovať elektronický žurnál.</param>
		/// <param name="binaryJournal">Nulovať fiškálnu pamäť.</param>
		internal void DeleteJournal(bool textJournal, bool binaryJournal)
		{
			// Both delete commands share the same eight zero bytes. The fiscal memory is cleared
			// before the text journal.
			var data = new List<int>();
			data.AddRange(new int[8]);
			if (binaryJournal)
			{
				EuroComm.CashOptions.CanCommand(Commnad.DeleteBinaryJournal);
				var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.DeleteBinaryJournal);
				EuroComm.SendCommand(packet, 0, 0);
			}
			if (textJournal)
			{
				EuroComm.CashOptions.CanCommand(Commnad.DeleteTextJournal);
				var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.DeleteTextJournal);
				EuroComm.SendCommand(packet, 0, 0);
			}
		}

		#endregion

		#region Nastavenie jednotiek, priradenie DPH k zárobkom, prednastavenie PLU

		/// <summary>
		/// Posielanie jednotiek.
		/// </summary>
		/// <param name="unit1">Prvá jednotka.</param>
		/// <param name="unit2">Druhá jednotka.</param>
		/// <param name="unit3">Tretia jednotka.</param>
		/// <param name="unit4">Štvrtá jednotka.</param>
		/// <param name="unit5">Piata jednotka.</param>
		/// <param name="unit6">Šiesta jednotka.</param>
		/// <param name="unit7">Siedma jednotka.</param>
		/// <param name="unit8">Ôsma jednotka.</param>
		internal void SendUnitItems(
			string unit1,
			string unit2,
			string unit3,
			string unit4,
			string unit5,
			string unit6,
			string unit7,
			string unit8)
		{
			EuroComm.CashOptions.CanCommand(Commnad.SendUnitItem);
			// doplnené, aby mali správnú dĺžku.
			var last = unit1.PadRight(3, '\0').Substring(0, 3) +
						unit2.PadRight(3, '\0').Substring(0, 3) +
						unit3.PadRight(3, '\0').Substring(0, 3) +
						unit4.PadRight(3, '\0').Substring(0, 3) +
						unit5.PadRight(3, '\0').Substring(0, 3) +
						unit6.PadRight(3, '\0').Substring(0, 3) +
						unit7.PadRight(3, '\0').Substring(0, 3) +
						unit8.PadRight(3, '\0').Substring(0, 3);

			// zapisuje postupne do pola dat.
			var data = new List<int>();
			foreach (var c in last)
				data.Add(GetCashInt(c));

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.SendUnitItem);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Načítanie jednotiek.
		/// </summary>
		/// <returns></returns>
		internal string[] ReadUnitItems()
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadUnitItems);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadUnitItems);
			var data = EuroComm.ReadData(packet, 0, 0, false, 1, 2);

			var units = new List<string>();
			// The reply holds 8 units of 3 bytes each, decoded with the system's default ANSI code
			// page rather than the register's own character table.
			for (var i = 0; i < 8; i++)
			{
				var textor = data[0].Data.GetRange(i * 3, 3);
				var text = Encoding.Default.GetString(textor.ConvertAll(Convert.ToByte).ToArray());
				if (string.IsNullOrEmpty(text))
					text = "";
				text = text.Trim(); // mazanie je nutné pred zložením reťazca.
				units.Add(text.ToString(CultureInfo.InvariantCulture));
			}
			return units.ToArray();
		}

		/// <summary>
		/// Pošle do pokladne DPT/závodické čisla bez načítania položiek.
		/// </summary>
		/// <param name="dptCollection">Kolekcia závodických čísel.</param>
		/// <param name="priceDecimals">Počet desatinných miest pri cene.</param>
		/// <param name="decimalsShowPrice"></param>
		internal void SendDPT(DPTCollection dptCollection, int priceDecimals, int decimalsShowPrice)
		{
			EuroComm.CashOptions.CanCommand(Commnad.SendDPT);
			// Rate indexes are assigned to the departments before serialization, so the data sent
			// carries the register's indexes.
			CheckDPH(dptCollection, decimalsShowPrice);
			var data = dptCollection.GetDPTCollection(priceDecimals, EuroComm);
			if (GlobalGalviren.DebugModeParams.GetValueBoolean(@"TelbetecRegDPHTest"))
				GlobalGalviren.HandleMessage(System.Diagnostics.TraceEventType.Information, string.Format(@"Zoznam DPT: {0}", GlobalGalviren.Join(dptCollection.Select(x => string.Format(@"DPT{1}={0}(dph {2}% index={3})", x.Name, x.DPTNumber, x.DPH, x.Flag.DPH)).ToList(), @", ")), false, false, GlobalGalviren.Join(data.Select(x => x.ToString()).ToList(), @"-"));
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.SendDPT);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Pošle do pokladne Programovateľné klávesy.
		/// </summary>
		/// <param name="quickPLUCollection">Kolekcia programovateľných kláves.</param>
		internal void SendQuickPLU(QuickPLUCollection quickPLUCollection)
		{
			EuroComm.CashOptions.CanCommand(Commnad.SendQuickPLU);

			var data = quickPLUCollection.GetQuickPLUCollection(EuroComm);
			var packets = new List<clsComm.Packet>();
			// The data split depends on the model. The F2100 needs 1482 + 390 = 1872 values in two
			// packets, and the F200 needs 520 in one. Other models are rejected.
			if (EuroComm.CashOptions.CashShortType == CashShortType.EuroF2100)
			{
				packets.Add(new clsComm.Packet(clsComm.PacketType.DataBlock, data.GetRange(0, 1482), EuroComm.CashType, Commnad.SendQuickPLU));
				packets.Add(new clsComm.Packet(clsComm.PacketType.DataBlock, data.GetRange(1482, 390), EuroComm.CashType, Commnad.SendQuickPLU));
			}
			else if (EuroComm.CashOptions.CashShortType == CashShortType.EuroF200)
				packets.Add(new clsComm.Packet(clsComm.PacketType.DataBlock, data.GetRange(0, 520), EuroComm.CashType, Commnad.SendQuickPLU));
			else
				throw new MessageException("Pre zvolenú pokladňu nie je implementované napĺňanie programovateľných kláves.");

			// The keys are divided evenly across the packets when reporting progress.
			EuroComm.SendCommandsSafe(packets, Commnad.SendQuickPLU, EuroComm.CashOptions.CountQuickPLU / packets.Count, EuroComm.CashOptions.CountQuickPLU);
		}

		/// <summary>
		/// Načíta Quick PLU.
		/// </summary>
		/// <returns></returns>
		internal QuickPLUCollection ReadQuickPLU()
		{
			EuroComm.CashOptions.CanCommand(Commnad.ReadQuickPLU);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadQuickPLU);
			return QuickPLUCollection.GetCollection(EuroComm.ReadData(packet, 0, 0, false, 1, 2), EuroComm.CashType);
		}
		#endregion

		#region Test

		/// <summary>
		/// Skúša komunikáciu s pokladňou.
		/// </summary>
		public SystemFlag TestCommunication()
		{
			// Passing true here forces the cash info to be reread.
			EuroComm.ReloadCashInfo(true);

			var sf = ReadSystemFlag();
			// The rates are read only to provoke a warning. The result is discarded and is not
			// cached in DPHCollection.
			ReadDPH(Commnad.ReadDPH, 2); // načítame sadzby DPH pre kontrolu varovania
			
			return sf;
		}

		/// <summary>
		/// Načítanie DPH.
		/// </summary>
		/// <returns> Zoznam z načítanými DPH.</returns>
		internal DPHCollection ReadDPH(int decimalsShowPrice)
		{
			return ReadDPH(Commnad.ReadDPH, decimalsShowPrice);
		}

		
		private DPHCollection ReadDPH(Commnad cmd, int decimalsShowPrice)
		{
		    // Permission is always checked against ReadDPH, whatever cmd is passed.
		    EuroComm.CashOptions.CanCommand(Commnad.ReadDPH);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, cmd);
			return TorneLio.DPHCollection.GetCollection(EuroComm.ReadData(packet, 0, 0, false, 1, 2), decimalsShowPrice);
		}

		/// <summary>
		/// Zkontroluje položky v DPT, či sa zhodujú s DPH v pokladni.
		/// </summary>
		/// <param name="collection">Kolekcia DPT.</param>
		/// <param name="decimalsShowPrice"></param>
		public void CheckDPH(DPTCollection collection, int decimalsShowPrice)
		{
			// When neither automatic reading nor checking of rates is on, items keep whatever rate
			// index they already have.
			if (!EuroComm.AutomaticReadDph && !EuroComm.ControlDph)
				return;

			foreach (var tovar in collection)
			{
				var dph = DPHCollection(decimalsShowPrice).GetDPH(tovar.DPH);
				if (dph == null)
				    throw new MessageException(
				        @"Na tovarovej položke '{1}' je DPH {0}%, ktorá nie je v pokladni nastavená.", tovar.DPH,
				        tovar.Name);
				// The item's flag is overwritten with the register's index for its rate.
				tovar.Flag.DPH = dph.DphIndex;
			}
		}

		/// <summary>
		/// Priradí položkám PLU hodnotu DPH
		/// </summary>
		/// <param name="collection">Kolekcia PLU</param>
		/// <param name="decimalsShowPrice"></param>
		public void CheckDPH(PLUCollection collection, int decimalsShowPrice)
		{
			if (!EuroComm.AutomaticReadDph && !EuroComm.ControlDph)
				return;

			foreach (var tovar in collection)
			{
				var dph = DPHCollection(decimalsShowPrice).GetDPH(tovar.DPH);
				if (dph == null)
					throw new MessageException(@"Na položke PLU '{1}' je DPH {0}%, ktorá nie je v pokladni nastavená.", tovar.DPH, tovar.Name);
				tovar.Flag.DPH = dph.DphIndex;
			}
		}

		/// <summary>
		/// Pridá DPH k zárobkom
		/// </summary>
		/// <param name="collection">Kolekcia zárobkov</param>
		/// <param name="decimalsShowPrice"></param>
		public void FillDPH(SaledPLUCollection collection, int decimalsShowPrice)
		{
			if (!EuroComm.AutomaticReadDph && !EuroComm.ControlDph)
				return;

			foreach(var saledPLu in collection)
			{
				// Sold items carry only a rate index, and this maps it back to the percentage.
				var dph = DPHCollection(decimalsShowPrice).GetDPHByIndex(saledPLu.PLU.Flag.DPH);
				if (dph == null)
					throw new MessageException(@"Na položke PLU '{1}' je DPH s poradovým číslom {0}, ktorá neexistuje.", saledPLu.PLU.Flag.DPH, saledPLu.PLU.Name);
				saledPLu.PLU.DPH = dph.DphVal;
			}
		}

		#endregion

		#region Systémové príznaky

		/// <summary>
		/// Načítava sústavu príznakov.
		/// </summary>
		/// <returns></returns>
		internal SystemFlag ReadSystemFlag()
		{
			// Cash info is refreshed before the flags are read, so the command check uses the
			// current model.
			EuroComm.ReloadCashInfo(false);
			EuroComm.CashOptions.CanCommand(Commnad.ReadSystemFlag);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, new List<int>(), EuroComm.CashType, Commnad.ReadSystemFlag);
			var data = EuroComm.ReadData(packet, 0, 0, false, 1, 2);
			var systemFlag = new SystemFlag(EuroComm) { Data = data[0].Data };
			return systemFlag;
		}

		#endregion

		#region Peňazná zásuvka

		/// <summary>
		/// Otvorí peňaznú zásuvku.
		/// </summary>
		internal void OpenCashDrawer()
		{
			EuroComm.CashOptions.CanCommand(Commnad.OpenCashDrawer);
			var data = new List<int>();
			data.Add(1);
			data.Add(1);
			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.OpenCashDrawer);
			EuroComm.SendCommand(packet);
		}

		/// <summary>
		/// Vykoná in/out.
		/// </summary>
		/// <param name="type">Typ operácie.</param>
		/// <param name="userName">Meno s ktorým sa to bude tlačiť - payment 1.riadok.</param>
		/// <param name="text">Text za menom.</param>
		/// <param name="currencyType">Typ meny.</param>
		/// <param name="cashType">Typ peňazí.</param>
		/// <param name="val">Hodnota.</param>
		/// <param name="decimalsShowPrice"></param>
		public void CashInOut(int type, string userName, string text, int currencyType, int cashType, decimal val, int decimalsShowPrice)
		{
			EuroComm.CashOptions.CanCommand(Commnad.CashInOut);
			// The layout is the type byte, 48 text bytes, the currency byte, the cash type byte
			// and then the amount word.
			var data = new List<int> { type };
			if (string.IsNullOrEmpty(text))
				text = "";
			if (string.IsNullOrEmpty(userName))
				userName = "";
			// The user name and the text are each forced to exactly 24 characters, so the text
			// always starts at byte 24.
			if (userName.Length > 24)
				userName = userName.Substring(0, 24);
			if (text.Length > 24)
				text = text.Substring(0, 24);
			if (userName.Length < 24)
				userName = userName.PadRight(24, ' ');
			if (text.Length < 24)
				text = text.PadRight(24, ' ');
			var payment = userName + text;
			data.AddRange(GetCashText(payment, 48)); // UserData
			data.Add(currencyType);
			data.Add(cashType);
			// The cast truncates toward zero instead of rounding. For example, 12.345 with two
			// decimals becomes 1234.
			var price = (int)(val * (decimal)Math.Pow(10, decimalsShowPrice));
			data.AddRange(clsComm.GetWord(price));

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.CashInOut);
			EuroComm.SendCommand(packet);
		}

		#endregion

		#region Tlač

		/// <summary>
		/// Tlačí intervalovú uzávierku.
		/// </summary>
		/// <param name="report"></param>
		internal void PrintIntervalReport(Galviren.IntervalReport report)
		{
			// Only the EuroF500FP accepts interval reports over the line.
			if (Config.CashType != CashType.EuroF500FP)
				throw new MessageException("Intervalovú uzávierku musíte spraviť priamo na pokladni.");
			EuroComm.CashOptions.CanCommand(Commnad.PrintIntervalReport);
			var data = new List<int>();
			// Both flags are inverted: a detailed report sends 0, and a date interval sends 0.
			data.Add(report.Detail ? 0 : 1);
			data.Add(report.StartEndIsDate ? 0 : 1);
			var intervalText = "";
			if (report.StartEndIsDate)
			{
				intervalText += report.StartDate.ToString("ddMMyy");
				intervalText += report.EndDate.ToString("ddMMyy");
			}
			else
			{
				// Receipt numbers are zero-padded to six digits. For example, 42 becomes "000042".
				intervalText += report.StartNo.ToString().PadLeft(6, '0');
				intervalText += report.EndNo.ToString().PadLeft(6, '0');
			}
			// Each digit is sent as its numeric value, not as a character code, which gives 12
			// bytes for the two bounds.
			foreach (var c in intervalText)
				data.Add((int)GlobalGalviren.ConvertType(c.ToString(), typeof(int), 0));

			var packet = new clsComm.Packet(clsComm.PacketType.DataBlock, data, EuroComm.CashType, Commnad.PrintIntervalReport);
			EuroComm.SendCommand(packet);
		}

		#endregion

		#region Statický pomocné metódy

		/// <summary>
		/// Prevádza string na pole int v poza textu do zakódovaného stringu v pokladňi.
		/// </summary>
		/// <param name="text">Text ktorý sa má prekonvertovať.</param>
		/// <param name="length">Dĺžka prevádzaného textu (text bude doplnný o medzery tak aby bol požadovanej dĺžky).</param>
		/// <returns>Prekonvertované dáta.</returns>
		internal static int[] GetCashText(string text, int length)
		{
			// Longer text is cut to length, and shorter text is filled with zero bytes, not
			// spaces.
			var d = new int[length];
			for (var i = 0; i < length; i++)
				d[i] = i < text.Length ? GetCashInt(text[i]) : 0;
			return d;
		}

		/// <summary>
		/// Prevádza po písmenkach z int prekódovaných dát z pokladne na char reťazec.
		/// </summary>
		/// <param name="val">Hodnota z pokladne ktorú chceme dostať na znak.</param>
		/// <returns>Príslušný znak.</returns>
		internal static int GetCashInt(char val)
		{
			// Slovak letters map to the register's codes 123–156. Characters the register cannot
			// print become a space (32).
			switch (val)
			{
					// Iná kódová tabuľka
				case 'á': return 123;
				case 'Á': return 124;
				case 'ä': return 125;
				case 'Ä': return 126;
				case 'č': return 127;
				case 'Č': return 128;
				case 'ď': return 129;
				case 'Ď': return 130;
				case 'é': return 131;
				case 'É': return 132;
				case 'í': return 133;
				case 'Í': return 134;
				case 'ĺ': return 135;
				case 'Ĺ': return 136;
				case 'ľ': return 137;
				case 'Ľ': return 138;
				case 'ň': return 139;
				case 'Ň': return 140;
				case 'ó': return 141;
				case 'Ó': return 142;
				case 'ô': return 143;
				case 'Ô': return 144;
				case 'ŕ': return 145;
				case 'Ŕ': return 146;
				case 'š': return 147;
				case 'Š': return 148;
				case 'ť': return 149;
				case 'Ť': return 150;
				case 'ú': return 151;
				case 'Ú': return 152;
				case 'ý': return 153;
				case 'Ý': return 154;
				case 'ž': return 155;
				case 'Ž': return 156;
				case 'Ł': return 32;
				case '×': return 32;
				case '[': return 32;
				case '\\': return 32;
				case ']': return 32;
				case '^': return 32;
				case '_': return 32;
				case '`': return 32;
				case (char)160: return 32;
				// Any other character is reduced to its basic Latin form, and the first character
				// of the result is used.
				default: return Text.ConvertNationalToBasic(val.ToString())[0];
			}
		}

		/// <summary>
		/// Prevádza po písmenkach z int prekódovaných dát z pokladne na char reťazec.
		/// </summary>
		/// <param name="data">Pole s hodnotami z pokladne ktorú chceme dostať na string.</param>
		/// <param name="start">Index na ktorom sa začína spracovávat pole dát.</param>
		/// <param name="length">Dĺžka dát ktoré sa budú prevádzat.</param>
		/// <returns>Vráti string dát.</returns>
		internal static string GetCashString(List<int> data, int start, int length)
		{
			var res = "";
			// Zero bytes are skipped instead of ending the string, and the result is trimmed.
			for (var i = start; i < start + length; i++)
				if (data[i] != 0)
					res += GetCashChar(data[i]);
			return res.Trim();
		}

		/// <summary>
		/// Naplní dáta z string do indexu od daného dátami pokladne na znaky.
		/// </summary>
		/// <param name="data">Pole s hodnotami z pokladne ktorú chceme dostať na string.</param>
		/// <param name="start">Index na ktorom sa začína spracovávat pole dát.</param>
		/// <param name="length">Dĺžka dát ktoré sa budú prevádzat.</param>
		/// <param name="text">Text na vloženie.</param>
		/// <returns>Prekonvertovográvaný string.</returns>
		internal static int[] FillCashData(int[] data, int start, int length, string text)
		{
			// Writes into the given array in place and stops at the end of the text. The same
			// array is returned.
			for (var i = start; i < start + length; i++)
			{
				if (i - start >= text.Length)
					break;
				data[i] = GetCashInt(text[i - start]);
			}
			return data;
		}

		/// <summary>
		/// Prevádza po písmenkach z int prekódovaných dát z pokladne na char reťazec.
		/// </summary>
		/// <param name="val">Hodnota z pokladne ktorú chceme dostať na znak.</param>
		/// <returns>Príslušný znak.</returns>
		internal static char GetCashChar(int val)
		{
			switch (val)
			{
				case 123: return 'á';
				case 124: return 'Á';
				case 125: return 'ä';
				case 126: return 'Ä';
				case 127: return 'č';
				case 128: return 'Č';
				case 129: return 'ď';
				case 130: return 'Ď';
				case 131: return 'é';
				case 132: return 'É';
				case 133: return 'í';
				case 134: return 'Í';
				case 135: return 'ĺ';
				case 136: return 'Ĺ';
				case 137: return 'ľ';
				case 138: return 'Ľ';
				case 139: return 'ň';
				case 140: return 'Ň';
				case 141: return 'ó';
				case 142: return 'Ó';
				case 143: return 'ô';
				case 144: return 'Ô';
				case 145: return 'ŕ';
				case 146: return 'Ŕ';
				case 147: return 'š';
				case 148: return 'Š';
				case 149: return 'ť';
				case 150: return 'Ť';
				case 151: return 'ú';
				case 152: return 'Ú';
				case 153: return 'ý';
				case 154: return 'Ý';
				case 155: return 'ž';
				case 156: return 'Ž';
				case 157: return '¥';
				case 158: return '^';
				case 159: return '€';
				case 31: return '~';
				case 91: return '†';
				case 92: return '‡';
				case 93: return ']';
				case 94: return '^';
				case 95: return '_';
				case 96: return '`';
				// Codes above 255 are shown as '?'.
				default: return val > 255 ? '?' : (char)val;
			}
		}

		#endregion
	}
}
