/*
 * Wraps a serial-connected Euro cash register behind the ICash interface and forwards each device
 * command to a clsPacket, which holds the configuration, the clsComm link and the register's
 * system flags. The decimal-place properties reconcile the application's configured decimals with
 * the register's own flags: they either adopt the register's values or refuse a mismatch. SendBill
 * validates a bill and cross-checks its item total against its payments. It then streams item,
 * payment and end-of-sale commands and reads back the new bill number. Most public operations
 * close the serial port in a finally block, so a call leaves the port closed whether it succeeds
 * or throws.
 */
#region Using

using System;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Galviren;
using Galviren.Classes;
using Galviren.Classes.ProcessingData;
using Tools.ComponentModel.Design;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

#endregion Using

namespace TorneLio
{
	[ComVisible(false)]
	public class clsCash : ICash
	{
		/// <summary>
		/// Backing field for EuroPacket. Some members read it directly and others go through the
		/// property, but both refer to the same packet.
		/// </summary>
		private clsPacket euroPacket;

		public clsCash()
		{
			// The packet is created without a configuration here, so Config and every decimal
			// property depend on what clsPacket provides by default until Config is assigned.
			EuroPacket = new clsPacket();
		}

		/// <summary>
		/// Konštruktor vytvorí inštanciu triedy.
		/// </summary>
		/// <param name="port">Číslo alebo text, ktorý udáva identifikáciu portu, na ktorý je zariadenie pripojené.</param>
		/// <param name="speed">Rýchlosť portu.</param>
		/// <param name="type">Typ Euro pokladnice.</param>
		/// <param name="cashNo">Číslo pokladnice.</param>
		public clsCash(int port, int speed, CashType type, int cashNo, int priceDecimals)
		{
			// The cashNo parameter is not copied into the configuration; only the port, speed,
			// cash type and display decimals are.
			var config = new ConfigRegTelbetec {Port = port, Speed = speed, CashType = type, DecimalsDispPrice = priceDecimals};
			EuroPacket = new clsPacket(config);
			DecimalsDispPrice = config.DecimalsDispPrice;
		    // Both setters write through Config, which is the packet's configuration, so rounding
		    // decimals start out equal to display decimals.
		    DecimalsRoundPrice = config.DecimalsDispPrice;
		}

		public clsCash(ConfigRegTelbetec config)
        {
            EuroPacket = new clsPacket(config);
			DecimalsDispPrice = config.DecimalsDispPrice;
            // As in the other constructor, rounding decimals are seeded from the display decimals,
            // not from config.DecimalsRoundPrice.
            DecimalsRoundPrice = config.DecimalsDispPrice;
        }

		public clsPacket EuroPacket
		{
			get { return euroPacket; }
			set { euroPacket = value; }
		}

		public ConfigRegTelbetec Config
		{
			// Configuration lives on the packet, so replacing EuroPacket also replaces what Config
			// returns.
			get { return EuroPacket.Config; }
			set { EuroPacket.Config = value; }
		}

		public clsComm EuroComm
		{
			get { return EuroPacket.EuroComm; }
		}

		public int DecimalsRoundPrice
		{
			get
			{
			    if (EuroComm.ControlSafeMode || euroPacket.CheckDateTime)
                {
                    var tmp = EuroPacket.SystemFlag.DecimalsRoundPrice;
                }

			    // With automatic control the register's own flag wins and the configured value is
			    // ignored. Only without it does the optional mismatch check below apply.
			    if (EuroComm.AutomaticDecimalsControl) { return EuroPacket.SystemFlag.DecimalsRoundPrice; }
				// Raised only when the count check is enabled and the values differ, for example
				// configured 2 against register 3. Otherwise the configured value is returned even
				// if it differs from the register.
				if (EuroComm.ControlDecimlasCount && Config.DecimalsRoundPrice != EuroPacket.SystemFlag.DecimalsRoundPrice)
					{throw new MessageException($"Aplikácia a pokladňa nemajú rovnako nastavené zaokrúhľovanie ceny položiek (priznak 1, číslica 5). Aplikácia={Config.DecimalsRoundPrice}, Pokladňa={EuroPacket.SystemFlag.DecimalsRoundPrice}.");}
				return Config.DecimalsRoundPrice;
			}
			set { Config.DecimalsRoundPrice = value; }
		}

		public int DecimalsPrice
		{
			// Alias for DecimalsDispPrice, so it shares that property's automatic and mismatch
			// rules.
			get { return DecimalsDispPrice; }
			set { DecimalsDispPrice = value; }
		}

		public int DecimalsDispPrice
		{
			get
			{
                if (EuroComm.ControlSafeMode || euroPacket.CheckDateTime)
                {
                    var tmp = EuroPacket.SystemFlag.DecimalsDispPrice;
                }

			    // Same precedence as DecimalsRoundPrice: the register's flag under automatic
			    // control, otherwise the configured value, optionally checked against the
			    // register.
			    if (EuroComm.AutomaticDecimalsControl) { return EuroPacket.SystemFlag.DecimalsDispPrice; }
				if (EuroComm.ControlDecimlasCount && Config.DecimalsDispPrice != EuroPacket.SystemFlag.DecimalsDispPrice)
					{throw new MessageException($"Aplikácia a pokladňa nemajú rovnako nastavené počet desatinných miest pre zobrazenie ceny položiek (príznak 2, číslica 4). Aplikácia={Config.DecimalsDispPrice}, Pokladňa={EuroPacket.SystemFlag.DecimalsDispPrice}.");}
				return Config.DecimalsDispPrice;
			}
			set { Config.DecimalsDispPrice = value; }
		}

		public int DecimalsShowPrice
		{
			get
			{
                if (EuroComm.ControlSafeMode || euroPacket.CheckDateTime)
                {
                    var tmp = EuroPacket.SystemFlag.DecimalsShowPrice;
                }

                var automaticControl = EuroComm.AutomaticDecimalsControl;
                // The getter reads only the register's flag. A value written through the setter
                // goes into Config and does not change what this getter returns.
                return EuroPacket.SystemFlag.DecimalsShowPrice;
			}
			set { Config.DecimalsShowPrice = value; }
		}

		public int DecimalsQuantity
		{
			get
			{
				if (EuroComm.AutomaticDecimalsControl) { return EuroPacket.SystemFlag.DecimalsInputQuantity; }
				// The configured quantity decimals are compared with the register's input-quantity
				// flag, for example configured 3 against register 2, which throws when the check
				// is on.
				if (EuroComm.ControlDecimlasCount && Config.DecimalsQuantity != EuroPacket.SystemFlag.DecimalsInputQuantity)
					{throw new MessageException($"Aplikácia a pokladňa nemajú rovnako nastavené zaokrúhľovanie množstva. Aplikácia={Config.DecimalsQuantity}, Pokladňa={EuroPacket.SystemFlag.DecimalsInputQuantity}.");}
				return Config.DecimalsQuantity;
			}
			set { Config.DecimalsQuantity = value; }
		}

		public bool PortOpen
		{
			get { return EuroPacket.EuroComm.SerialPort.IsOpen; }
			set
			{
				// Opening and closing go straight to the serial port. Most operations below assign
				// false in their finally block to release the port after each call.
				if (value)
					EuroPacket.EuroComm.SerialPort.OpenPort();
				else
					EuroPacket.EuroComm.SerialPort.ClosePort();
			}
		}

		/// <summary>
		/// Typ Euro pokladnice.
		/// </summary>
		public CashType CashType
		{
			get { return EuroPacket.CashType; }
			set { EuroPacket.CashType = value; }
		}

		public bool MemoryModule
		{
			get { return EuroComm.CashOptions.MemoryModule; }
			set { EuroComm.CashOptions.MemoryModule = value; }
		}

		/// <summary>Fiskálny bloček</summary>
		/// <param name="bill">Predávanej účtenka</param>
		public bool SendBill(Bill bill)
		{
			try
			{
				// Euro nemá nefiskálne doklady
				if (bill.NonFiscal)
					throw new MessageException("Zariadenie nepodporuje tlač nefiskálneho dokladu.");

				// The limit counts every entry in BillItems, including non-Normal items. A bill of
				// 40 entries passes on other types but is rejected on Euro2000M.
				var maxPocetGeneralniTovar = CashType == CashType.Euro2000M ? 36 : 49;
			    if (bill.BillItems.Count > maxPocetGeneralniTovar)
					throw new MessageException("Euro pokladňa nemôže predať viac, ako " + maxPocetGeneralniTovar + " položiek na jednej účtenke.");

				// Cash info is refreshed before reading ProtocolVersion, and that value is reused
				// after the sale when deciding whether to read the fiscal info.
				EuroPacket.EuroComm.ReloadCashInfo(false);
				if (bill.BillType == BillType.PaperPayment && EuroComm.CashOptions.CashInfo.ProtocolVersion < 409)
					throw new MessageException("Aktuálna verzia firmware registračnej pokladnice nepodporuje úhradu faktúry. Pokladnicu je potrebné aktualizovať.");

				foreach (var item in bill.BillItems)
				{
					// A TotalSumar entry ends validation, so items after it are neither checked
					// here nor sent below.
					if (item.ItemType == ItemType.TotalSumar)
						break;
					if (item.ItemType == ItemType.Normal)
					{
						if (item.Dph == null)
							throw new MessageException($"Položka '{item.Name}' nemá zadanú hladinu DPH. Predaj nemôže pokračovať.", TraceEventType.Error);
						if (EuroComm.AutomaticReadDph)
						{
							// The register's VAT table is read on every Normal item, and the
							// item's rate must be found there. A missing rate, or a null Value
							// treated as 0 that is not in the table, stops the sale.
							DPHCollection dphGalviren = euroPacket.DPHCollection(DecimalsShowPrice);
                            if (dphGalviren.GetDPH(item.Dph.Value ?? 0) != null) continue;
                            throw new MessageException($"Na položke '{item.Name}' je DPH {item.Dph.Value}%, ktorá nie je v pokladni nastavená.");
						}
					}
				}

                if (!bill.NonFiscal)
                {
                    // The payment cross-check runs only when at least one payment has a real
                    // medium and a positive value.
                    var paymentsWithValue = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None && x.PaymentValue > 0);

                    if (paymentsWithValue.Count() > 0)
                    {
                        decimal totalPaidGalviren = 0;
                        foreach (var item in bill.BillItems)
                        {
                            if (item.ItemType == ItemType.TotalSumar)
                                break;
                            if (item.ItemType == ItemType.Normal && item.UnitPrice != 0)
                            {
                                // Each line is computed the way the register would print it. For
                                // example, unit 1.235 rounded to 2 display decimals is a midpoint,
                                // so it goes through SqlDecimal and becomes 1.24; with quantity 3
                                // the line is 3.72, rounded to DecimalsRoundPrice.
                                decimal unitPrice = item.UnitPrice ?? 0;
                                unitPrice = Round(unitPrice, DecimalsDispPrice);

                                decimal quantity = Round(item.Quantity ?? 0, DecimalsQuantity);
                                // Outside invoice payments the sign comes from the sale task:
                                // Normal lines count positive, Storno and NegativeItem lines count
                                // negative, whatever sign the quantity had.
                                if (bill.BillType != BillType.PaperPayment)
                                {
                                    if (item.SpecificationSale == SaleItemTask.Normal)
                                        quantity = Math.Abs(quantity);
                                    else if (item.SpecificationSale == SaleItemTask.Storno || item.SpecificationSale == SaleItemTask.NegativeItem)
                                        quantity = -Math.Abs(quantity);
                                }
                                totalPaidGalviren += Round(unitPrice * quantity, DecimalsRoundPrice);
                            }
                        }

                        var paymentsWithoutAuto = bill.Payments.Where(x => x.MediumOfPayment != MediumOfPayment.None);
                        if (paymentsWithoutAuto.Count() > 0 && totalPaidGalviren > 0)
                        {
                            // CashBack is subtracted. For example, Cash 5.00 with CashBack 2.00
                            // totals 3.00, which matches a 3.00 bill.
                            var totalPayments = paymentsWithoutAuto.Sum(x => (x.MediumOfPayment == MediumOfPayment.CashBack ? -1 : 1) * x.PaymentValue);
                            // Absolute values are compared, so a bill and payment sum of equal
                            // size but opposite sign still pass.
                            if (totalPayments != 0 && totalPaidGalviren != 0 && Math.Abs(totalPayments) != Math.Abs(totalPaidGalviren))
                            {
                                var mmExphandle = new MessageException($"Účtenka nemá správne definované platidlá (suma platidiel:{totalPayments.ToString("0.00")}, suma účtenky: {totalPaidGalviren.ToString("0.00")}). Skontrolujte prosím nastavenie zaokrúhľovania.", Config.DeniedTotalPriceWithPaymentsDiff ? TraceEventType.Error : TraceEventType.Warning, bill.OriginalXml);
                                // The same exception is either thrown to stop the sale or only
                                // reported, depending on DeniedTotalPriceWithPaymentsDiff; its
                                // severity is set to match.
                                if (Config.DeniedTotalPriceWithPaymentsDiff) throw mmExphandle;
                                else GlobalGalviren.HandleException(mmExphandle,false);
                            }
                        }
                    }
                }
                if (CashType == CashType.Euro2000M) euroPacket.Euro2000MWaitToSynch();

				// Generovanie bloku
				bool fiskalDataSend = true;
				decimal totalPaid = 0;
				if (!GlobalGalviren.AspNetBackgroundApp) Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 20;

				int startValue = 20;
				int endValue = 75;
				int itemCount = bill.BillItems.Count;
				// Item progress is spread between 20 and 75 with integer truncation. For 4 items
				// the step is 55/4 = 13.75, truncated to 13, giving 33, 46, 59 and 72.
				int progressStep = itemCount != 0 ? (int)((endValue - startValue) / (decimal)itemCount) : (endValue - startValue);
				int itemNumber = 0;
				foreach (var billItem in bill.BillItems)
				{
					itemNumber++;
					if (!GlobalGalviren.AspNetBackgroundApp) Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = startValue + progressStep * itemNumber;
					// The progress counter advances before null and non-sale entries are skipped,
					// so the bar still moves for them.
					if (billItem == null) continue;
					if (billItem.ItemType == ItemType.TotalSumar) break;
					// Normal items with an empty name are skipped silently and never reach the
					// register.
					if (billItem.ItemType == ItemType.Normal && !string.IsNullOrEmpty(billItem.Name))
					{
						if (bill.BillType == BillType.PaperPayment)
                        {
                            // Invoice payments use a separate command that takes no VAT rate,
                            // department or PLU number.
                            EuroPacket.SaleInvoice(billItem.Name, billItem.UnitPrice ?? 0, billItem.Quantity ?? 0, DecimalsDispPrice, DecimalsQuantity);
                            totalPaid += billItem.UnitPrice ?? (billItem.Quantity ?? 0) * 0;
						}
						else
						    if (billItem.SpecificationSale == SaleItemTask.Normal)
						    {
						        EuroPacket.SalePLU(billItem.Name, billItem.UnitText, billItem.Dpt, billItem.Dph.Value ?? 0, billItem.UnitPrice ?? 0, billItem.Quantity ?? 0, billItem.PLU ?? 0, DecimalsDispPrice, DecimalsQuantity, CommandType.SalePLU, billItem.ReturnableContainer);
						        totalPaid += billItem.UnitPrice ?? (billItem.Quantity ?? 0) * 0;
						    }
						    else if (billItem.SpecificationSale == SaleItemTask.Storno || billItem.SpecificationSale == SaleItemTask.NegativeItem)
						    {
						        // Refund lines are sent with absolute price and quantity because
						        // the RefundPLU command carries the negative direction.
						        EuroPacket.SalePLU(billItem.Name, billItem.UnitText, billItem.Dpt, billItem.Dph.Value ?? 0, Math.Abs(billItem.UnitPrice ?? 0), Math.Abs(billItem.Quantity ?? 0), billItem.PLU ?? 0, DecimalsDispPrice, DecimalsQuantity, CommandType.RefundPLU, billItem.ReturnableContainer);
                                totalPaid -= Math.Abs(billItem.UnitPrice ?? 0) * Math.Abs(billItem.Quantity ?? 0);
                            }
					}
				}
				if (!GlobalGalviren.AspNetBackgroundApp) Tools.Windows.Forms.InnerProgress2.Progress.ProgressValue = 80;

                decimal payed = 0;
				bool wasSend = false;

                if (!fiskalDataSend) return false;

			    // PaymentBill sets wasSend once any payment is actually transmitted.
			    foreach (var item in bill.Payments)
                   PaymentBill(item, ref payed, ref wasSend, bill);

                // When no payment was sent, for example on Euro2000M or when every payment was
                // skipped, the sale is closed with an explicit end-of-sale command.
                if (!wasSend) SendEndSale();
                
				// Waits the configured delay before querying the register after the sale.
				Thread.Sleep(Config.DelayAfterSale2);
				if (EuroComm.CashOptions.CashInfo.ProtocolVersion >= 409)
				{
					// The fiscal info read is attempted while the flag is null or true. Success
					// and device error code 66 both set it to true, and any other error is only
					// reported, so the sale still returns success.
					if (NotSupportedCommand155 == null || NotSupportedCommand155.Value)
					{
						try
						{
							var res = euroPacket.EuroComm.ReadFiscalInfo();
							if (res != null)
								bill.NewBillNo = res.LastBillNo;
							NotSupportedCommand155 = true;
						}
						catch (Exception ex)
						{
							if (ex is CashCodeException && (ex as CashCodeException).Code == 66)
								NotSupportedCommand155 = true;
							else
								GlobalGalviren.HandleException(ex,false);
						}
					}
				}
				return fiskalDataSend;
			}
			finally
			{
				// The port is closed even when validation or a device command throws.
				PortOpen = false;
			}
		}

	    public bool? NotSupportedCommand155 { get; set; }

        /// <summary>
        /// Rounds to the nearest half unit by doubling, rounding to an integer and halving. For
        /// example, 3.3 becomes 6.6, then 7, then 3.5, and 3.25 becomes 6.5, a midpoint that Round
        /// lifts to 7, giving 3.5.
        /// </summary>
        private decimal ToCentRound(decimal number)
        {
            number *= new decimal(2);
            number = Round(number, 0);
            number /= new decimal(2);
            return number;
        }

        public decimal Round(decimal number, int decimals)
        {
            // stepMup is 10 to the power of decimals and increment is half of one last-place unit.
            // For 2 decimals these are 100 and 0.005.
            decimal stepMup = (decimal) Math.Pow(0x0A, decimals);
            decimal increment = (new decimal(0x05, 0x0, 0x0, false, 1)) / stepMup;
            // A number that is an exact multiple of the half unit is either already exact or a
            // midpoint. It goes through SqlDecimal.Round, which rounds a midpoint away from zero,
            // while Math.Round without a mode would round 2.345 to the even 2.34 instead of 2.35.
            if (number / increment % 1 == 0)
                number = (decimal)SqlDecimal.Round(new SqlDecimal(number), decimals);
            else
                number = Math.Round(number, decimals);

            return number;
        }

        /// <summary>Odoslanie typu platby</summary>
        /// <param name="payment">Objekt s platidlami</param>
        /// <param name="payed">Dopredu uhradena suma</param>
        private void PaymentBill(Bill.Payment payment, ref decimal payed, ref bool wasSend, Bill bill)
        {
            // No payment command is sent on Euro2000M, so SendBill then falls back to SendEndSale.
            if (CashType == CashType.Euro2000M) return; // nelze platit na Euro2000
			// CashBack is only used in the total check and is never sent as a payment.
			if (payment.MediumOfPayment == MediumOfPayment.None || payment.MediumOfPayment == MediumOfPayment.CashBack) return;
			if (string.IsNullOrEmpty(payment.CurrencySymbol)) return;
			if (payment.PaymentValue <= 0) return;
			// A payment in the primary currency uses the basic currency command and any other
			// symbol uses the second one. Amounts are formatted with the register's show-price
			// decimals.
			EuroPacket.SendPaid(payment.MediumOfPayment, payment.PaymentValue, (payment.CurrencySymbol == GlobalGalviren.PrimaryCurrencySymbol ? CurrencyCommand.Basic : CurrencyCommand.Second), bill.CreditCardNo, DecimalsShowPrice);
			// payed accumulates only the amounts actually sent.
			payed = payed + payment.PaymentValue;
			wasSend = true;
		}

        /// <summary>Ukonci on line komunikaciu</summary>
        public bool EndOnLineCommunication()
		{
			try
			{
				// After the command the finally block closes the port.
				EuroPacket.SendEndOnLineComm();
				return true;
			}
			finally
			{
				PortOpen = false;
			}
		}

        /// <summary>  Vykona cyklus denne hlásenie.</summary>
        public DayReportInfo DayReport()
		{
			try
			{
                DayReportInfo mWillBeReturnValue = new DayReportInfo();
                
                // The day report is sent first. Failures in the follow-up queries below are
                // reported but do not undo a printed report.
                EuroPacket.SendDayReport();
                
                try
                {
                    // The report number is read only from registers with protocol version 409 or
                    // later. Otherwise ReportNo keeps its default.
                    EuroComm.ReloadCashInfo(false);
                    if (EuroComm.CashOptions.CashInfo.ProtocolVersion >= 409)
                    {
                        var res = euroPacket.EuroComm.ReadFiscalInfo();
                        if (res != null)
                        {
                            mWillBeReturnValue.ReportNo = res.LastDayReportNo;
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalGalviren.HandleException(ex, false);
                }
                
                mWillBeReturnValue.ReportPrinted = true;
                // Before the full cash info is reread, the journal check waits 3 seconds after the
                // report.
                if (Config.ControlFreeJournal)
				{
					try
					{
						Thread.Sleep(3000);
						EuroPacket.EuroComm.ReloadCashInfo(true);

						if (EuroComm.CashOptions.CashInfo.Journal)
						{
							double velkost = EuroComm.CashOptions.CashInfo.JournalMemorySize;
							// The free journal share is truncated to a whole percent. For example,
							// 12,900 free out of 100,000 gives 12.9, stored as 12, and that is
							// compared with the configured tolerance.
							int volnapamat = (int)((EuroComm.CashOptions.CashInfo.FreeJournalMemorySize / velkost) * 100);
							mWillBeReturnValue.JournalStateInfo = new JournalStateInfo { BinaryMemoryState = volnapamat };
							if (volnapamat < Config.ControlFreeJournalTolerance)
							{
								mWillBeReturnValue.RerortInfoText = "Pamäť žurnálu je takmer plná. Odporúčame Vám vyčítať ju" + " (voľná pamäť: " + volnapamat.ToString("0") + "%).";
								mWillBeReturnValue.ReportInfoType = TraceEventType.Warning;
								GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(mWillBeReturnValue.RerortInfoText, ToolTipIcon.Warning);
							}
						}
					}
					catch (Exception ex)
					{
                        GlobalGalviren.HandleException(ex, false);
						// A failed journal check turns into a warning text on the result instead
						// of failing the day report.
						mWillBeReturnValue.RerortInfoText = string.Format("Denná uzávierka bola vykonaná, ale pri zistení stavu žurnálu nastal problém: {0}", ex.Message);
						mWillBeReturnValue.ReportInfoType = TraceEventType.Warning;
						GlobalGalviren.GalvirenNotifyIcon.ShowBalloonTip(mWillBeReturnValue.RerortInfoText, ToolTipIcon.Warning);
					}
				}
                
                return mWillBeReturnValue;
            }
			finally
			{
				PortOpen = false;
			}
		}

		public MonthReportInfo MonthReport()
		{
			try
			{
                MonthReportInfo mWillBeReturnValue = new MonthReportInfo();

                // Only the print command is sent, and ReportPrinted is set once it returns without
                // throwing.
                EuroPacket.SendMonthReport();

                mWillBeReturnValue.ReportPrinted = true;
                return mWillBeReturnValue;
            }
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>  Vyvola X sestavu. </summary>
		public bool XReport()
		{
            try
            {
                // The X report is printed before the journal is checked, so the exception below is
                // raised after printing.
                EuroPacket.SendXReport();

                if (Config.ControlFreeJournal)
                {
                    Thread.Sleep(3000);
                    EuroPacket.EuroComm.ReloadCashInfo(true);

                    // Registers without a journal skip the free-memory check.
                    if (!EuroComm.CashOptions.CashInfo.Journal)
                        return true;

                    double velkost = EuroComm.CashOptions.CashInfo.JournalMemorySize;
                    int volnapamat = (int) ((EuroComm.CashOptions.CashInfo.FreeJournalMemorySize/velkost)*100);
                    // Unlike DayReport, a low journal here is signalled by throwing a
                    // warning-level MessageException that asks for a balloon.
                    if (volnapamat < Config.ControlFreeJournalTolerance)
                        throw new MessageException(
                            "Pamäť žurnálu je takmer plná. Odporúčame Vám vyčítať ju" + " (voľná pamäť: " +
                            volnapamat.ToString("0") + "%).", TraceEventType.Warning)
                        {ShowBallon = true, EventTypeApp = TraceEventType.Warning};
                }

                return true;
            }
            finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Vrati blokovu pamat</summary>
		public JournalStateInfo GetJournalMemoryState()
		{
            try
            {
                JournalStateInfo mWillBeReturnValue = new JournalStateInfo();

                EuroPacket.EuroComm.ReloadCashInfo(true);
                // Without a journal an empty JournalStateInfo is returned and no message is set.
                if (!EuroComm.CashOptions.CashInfo.Journal)
                    return mWillBeReturnValue;

                double velkost = EuroComm.CashOptions.CashInfo.JournalMemorySize;
                // Same truncated percentage as in DayReport. The message below depends on whether
                // it falls under the configured tolerance.
                int volnapamat = (int) ((EuroComm.CashOptions.CashInfo.FreeJournalMemorySize/velkost)*100);
                mWillBeReturnValue.BinaryMemoryState = volnapamat;
                if (volnapamat < Config.ControlFreeJournalTolerance)
                    mWillBeReturnValue.Message = "Pamäť žurnálu je takmer plná. Odporúčame Vám vyčítať ju" +
                                                 " (voľná pamäť: " + volnapamat.ToString("0") + "%).";
                else
                    mWillBeReturnValue.Message = "Voľná pamäť žurnálu: " + volnapamat.ToString("0") + "%.";

                return mWillBeReturnValue;
            }
			finally
			{
				PortOpen = false;
			}
		}

        /// <summary>Vklad do pokladnice.</summary>
        /// <param name="val">Hodnota vkladu.</param>
        /// <param name="text">Popis vkldu do pokladnice.</param>
		public CommandReturnInfo CashIn(decimal val, string text, MediumOfPayment? mop)
		{
			try
			{
				// The first argument, 0 here and 1 in CashOut, selects the direction. Cheque maps
				// to 1 and every other medium, including null, maps to 0.
				EuroPacket.CashInOut(0, "", text, 0, mop == MediumOfPayment.Cheque ? 1 : 0, val, DecimalsShowPrice);
				return new CommandReturnInfo ();
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Vyber z pokladnice</summary>
		/// <param name="val">Hodnota výberu.</param>
		/// <param name="text">Popis výberu z pokladnice.</param>
		public CommandReturnInfo CashOut(decimal val, string text, MediumOfPayment? mop)
		{
			try
			{
				// Same call as CashIn except the first argument is 1.
				EuroPacket.CashInOut(1, "", text, 0, mop == MediumOfPayment.Cheque ? 1 : 0, val, DecimalsShowPrice);
				return new CommandReturnInfo ();
			}
			finally
			{
				PortOpen = false;
			}
		}
		/// <summary>Posle ukoncenie predaja</summary>
		public bool SendEndSale()
		{
            try
			{
				// The configured delay runs before the end-of-sale command. Because this method
				// closes the port, calling it from SendBill also closes the port there.
				Thread.Sleep(Config.DelayBeforeEndingSale);
				EuroPacket.SendEndSale();
				return true;
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Precita PLU tovar zo zariadenia</summary>
		/// <param name="start">Number of first item which will be returned</param>
		/// <param name="length">Maximum count of returned objects</param>
		public PLUCollection ReadPLU(int start, int length)
		{
			try
			{
				// Prices are converted with both the display and show-price decimal settings, so
				// the decimal checks above may throw before the read starts.
				PLUCollection coll = EuroPacket.ReadPLU(start, length, DecimalsDispPrice, DecimalsShowPrice);
                return coll;
            }
			finally
			{
				PortOpen = false;
			}
		}

        /// <summary>Přečte z pokladny prodané položky (nemusí obsahovat všechny položky)</summary>
        /// <param name="start">Number of first item which will be returned</param>
        /// <param name="length">Maximum count of returned objects</param>
        public SaledPLUCollection ReadReportPLU(int start, int length)
        {
			try
			{
				var coll = EuroPacket.ReadReportPLU(start, length, DecimalsDispPrice, DecimalsShowPrice);
                return coll;
            }
			finally
			{
				PortOpen = false;
			}
		}

		public void SendPLUWithQuantity(PLUCollection pluColl)
		{
			try
			{
				EuroPacket.SendPLUWithQuantity(pluColl, DecimalsDispPrice, DecimalsShowPrice);
			}
			finally
			{
				PortOpen = false;
			}
		}

		public void DeletePLU(PLUCollection pluColl)
		{
			try
			{
				// Deletion is expressed as an overwrite. Each PLU in the caller's collection gets
				// SaleKind 0 and an empty barcode, and the modified items are then sent with the
				// usual upload.
				foreach (PLU item in pluColl)
                {
                    item.Flag.SaleKind = 0;
                    item.BarCode = "";
                }
				EuroPacket.SendPLUWithQuantity(pluColl, DecimalsDispPrice, DecimalsShowPrice);
			}
			finally
			{
				PortOpen = false;
			}
		}

		public int CountSaledPLU()
		{
			try
			{
				return EuroPacket.CountSaledPLU();
			}
			finally
			{
				PortOpen = false;
			}
		}
		public SaledPLUCollection ReadSaledPLUCollection()
		{
			try
			{
				return EuroPacket.ReadSaledPLU(DecimalsDispPrice, DecimalsShowPrice);
			}
			finally
			{
				PortOpen = false;
			}
		}
		public void DeleteSaledPLU(bool printReport)
		{
			try
			{
				// Cash info is refreshed before the sold-PLU data is deleted.
				EuroPacket.EuroComm.ReloadCashInfo(false);
				EuroPacket.DeleteSaledPLU(printReport);
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Zisti kolko volneho miesta je na PLU texty.</summary>
		public decimal LengthJournalText()
		{
			try
			{
				return EuroPacket.LengthJournalText();
			}
			finally
			{
				PortOpen = false;
			}
		}
		/// <summary>Odosle jednotky poloziek</summary>
		public void SendUnitItems(string unit1, string unit2, string unit3, string unit4, string unit5, string unit6, string unit7, string unit8)
		{
			try
			{
				EuroPacket.SendUnitItems(unit1, unit2, unit3, unit4, unit5, unit6, unit7, unit8);
			}
			finally
			{
				PortOpen = false;
			}
		}
		public void SendDPTCollection(DPTCollection dptCollection, int decimalsPrice, int decimalsShowPrice)
		{
			try
			{
				EuroPacket.SendDPT(dptCollection, decimalsPrice, decimalsShowPrice);
			}
			finally
			{
				PortOpen = false;
			}
		}
		public void SendQuickPLU(QuickPLUCollection quickPLUCollection, bool mergeExistQPLU)
		{
			try
			{
				if (mergeExistQPLU)
				{
					// The merge reads the stored quick-PLU table first. ReadQuickPLU closes the
					// port in its own finally block before the send below.
					var storedQuickPlu = ReadQuickPLU();
					foreach (QuickPLU item in storedQuickPlu)
					{
						bool nastavene = false;
						foreach (QuickPLU item2 in quickPLUCollection)
						{
							// A stored entry counts as replaced when the incoming collection has
							// the same number with no keys at all, or with at least one key other
							// than Empty and Empty2.
							if (item2.QuickPLUNumber == item.QuickPLUNumber)
							{
								if (item2.QuickPLUKeys.Count > 0)
								{
									foreach (QuickPLUKey key in item2.QuickPLUKeys)
									{
										if (key == QuickPLUKey.Empty)
											continue;
										if (key == QuickPLUKey.Empty2)
											continue;
										nastavene = true;
										break;
									}
								}
								else
								{
									nastavene = true;
								}
							}
						}
						if (!nastavene)
						{
							// Stored entries that are not replaced are appended to the caller's
							// collection, so an incoming entry holding only Empty keys leaves the
							// stored one in the upload as well.
							quickPLUCollection.Add(item);
						}
					}
				}
				EuroPacket.SendQuickPLU(quickPLUCollection);
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Vrati textovy výpis žurnálu.</summary>
		/// <param name="delete">
		/// Pri true Prečitaj všeobecný žurnál. Následne zmaž všečko.
		/// Pri false Prečitaj všeobecný žurnál.
		/// </param>
		public Journal ReadTextJournal(bool delete)
		{
			try
			{
				return EuroPacket.ReadTextJournal(delete);
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Metóda vymaže žurnál.</summary>
		/// <param name="binaryJournal">Vymaže binárný žurnál.</param>
		/// <param name="textJournal">
		/// Vymazať textový žurnál. Vo všeobecnosti sa môže deliť na rôzne typy textových žurnálov.
		/// V prípade pokladníc Euro-profi je to jeden textový žurnál.
		/// </param>
		public void DeleteJournal(bool textJournal, bool binaryJournal)
		{
			try
			{
				EuroPacket.DeleteJournal(textJournal, binaryJournal);
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Precita PLU tovar zo zariadenia</summary>
		public QuickPLUCollection ReadQuickPLU()
		{
			try
			{
				return EuroPacket.ReadQuickPLU();
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Testuje pokladňu</summary>
		public bool TestDevice()
		{
			try
			{
				SystemFlag systemFlag = null;
				// Delegates to the overload and discards the returned flags.
				return TestDevice(out systemFlag);
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Testuje pokladňu</summary>
		public bool TestDevice(out SystemFlag receivedSystemFlags)
		{
			receivedSystemFlags = null;
			try
			{
				// When real actions are skipped the test reports success without contacting the
				// register and leaves the flags null.
				if (GlobalGalviren.SkipRealAction) return true;
				// A successful test returns the register's system flags. A communication failure
				// propagates as an exception, not as false.
				receivedSystemFlags = EuroPacket.TestCommunication();
				return true;
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Otvori zasuvku pokladnice.</summary>
		public bool OpenCashDrawer()
		{
			try
			{
				EuroPacket.OpenCashDrawer();
				return true;
			}
			finally
			{
				PortOpen = false;
			}
		}

		/// <summary>Nacita data DPH v pokladnici.</summary>
		public DPHCollection ReadDPH()
		{
			try
			{
				// The VAT table is read using the show-price decimals.
				return EuroPacket.ReadDPH(DecimalsShowPrice);
			}
			finally
			{
				PortOpen = false;
			}
		}

		public void SendDPH(DPHCollection dphCollection)
		{
		}

		public SystemFlag ReadSystemFlag()
		{
			try
			{
				return EuroPacket.ReadSystemFlag();
			}
			finally
			{
				PortOpen = false;
			}
		}

		public void PrintIntervalReport(IntervalReport report)
		{
			try
			{
				EuroPacket.PrintIntervalReport(report);
			}
			finally
			{
				PortOpen = false;
			}
		}

		public void TestSale200(string name, decimal quantity, decimal price)
		{
			// The price is scaled to an integer by the display decimals. For example, 1.25 with 2
			// decimals becomes 125.
			price *= (decimal)Math.Pow(10, DecimalsDispPrice);

			var buffer = new List<int>();
			// The frame starts with the name fitted to 14 characters, followed by two fixed
			// values.
			buffer.AddRange(clsPacket.GetCashText(name, 14));
			buffer.Add(97);
			buffer.Add(24);
			buffer.AddRange(clsComm.GetWord(price));
			bool isNegativeQuantity = quantity < 0;
			// The quantity is scaled by 10,000, so 2.5 becomes 25,000. The two values below take
			// bytes 5 and 4 of that number by repeated division by 256, ahead of the lower word.
			quantity = Math.Abs(quantity) * 10000;
			buffer.Add((int)(quantity / 256 / 256 / 256 / 256 / 256 % 256));
			buffer.Add((int)(quantity / 256 / 256 / 256 / 256 % 256));
			buffer.AddRange(clsComm.GetWord(quantity));
			// The sign travels in a separate value: 1 for a negative quantity and 2 otherwise.
			buffer.Add(isNegativeQuantity ? 1 : 2);

			int by = 0;
			// The last value is the XOR of every preceding value. Unlike the other device
			// operations, this method does not close the port afterwards.
			foreach (int id in buffer)
				by ^= id;

			buffer.Add(by);
			EuroPacket.EuroComm.WriteToPort(buffer);
		}

		public void TestEnd200()
		{
			// Sends 26 zero values followed by two 3s, without a checksum and without closing the
			// port.
			var buffer = new List<int>(new int[26]);
			buffer.Add(3);
			buffer.Add(3);
			EuroPacket.EuroComm.WriteToPort(buffer);
		}

		public int CashNo
		{
			get { return Config.CashNo; }
			set { Config.CashNo = value; }
		}

		public bool CheckPortIdentity(PortChangeEventArgs e)
		{
			// Matches port-change notifications against the configured port number.
			return Config.Port == e.COMPortNo;
		}

		public bool TestPrinter()
		{
			return true;
		}

		public bool CopyLastBill()
		{
			return true;
		}

		public int GetLastBillNo()
		{
			return 0;
		}

		public bool IsDrawerOpened()
		{
			return false;
		}

		public bool SetTime(DateTime dateTime)
		{
			return true;
		}

		public DeviceType DeviceType
		{
			// The device type and name are fixed for this class and do not depend on the
			// configuration.
			get { return DeviceType.TelbetecReg; }
		}

		public string MyDeviceName
		{
			get { return EnumTypeConverter.GetDescription(DeviceType.TelbetecReg); }
		}

		public bool CopyLastDayReport()
		{
			return true;
		}

		public bool CopyLastMonthReport()
		{
			return true;
		}

		public bool PrintFreeText(string text)
		{
			return false;
		}

        #region Zariadenia pre zobrazovanie

        public void DisplayRunDemo()
		{
			// Targets are output devices whose configured codes, lower-cased through
			// ToLowerOrDefault, contain any code from ExternDisplayCodes split on "," and ";".
			// Each device handles its own exception, so one failing display does not stop the
			// others.
			foreach (OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(GlobalGalviren.ToLowerOrDefault(y)))))
			{
				try
				{
					if (item.OutputDriver != null) item.OutputDriver.DisplayRunDemo();
				}
				catch (Exception error)
				{
					item.HandleException(error, false);
				}
			}
		}

		public void DisplayText(int position, string text)
		{
			// Same device selection as DisplayRunDemo. Devices without a driver are skipped.
			foreach (OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(GlobalGalviren.ToLowerOrDefault(y)))))
			{
				try
				{
					if (item.OutputDriver != null) item.OutputDriver.DisplayText(position, text);
				}
				catch (Exception error)
				{
					item.HandleException(error, false);
				}
			}
		}

		public void DisplayClear()
		{
			// Same device selection as DisplayRunDemo.
			foreach (OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(GlobalGalviren.ToLowerOrDefault(y)))))
			{
				try
				{
					if (item.OutputDriver != null) item.OutputDriver.DisplayClear();
				}
				catch (Exception error)
				{
					item.HandleException(error, false);
				}
			}
		}

        public void DisplayData(DisplayData data)
        {
            // A null payload returns without touching any device.
            if (data == null) return;

			foreach (OutputDevice item in GlobalGalviren.OutputDevices.Where(x => GlobalGalviren.SplitToString(Config.ExternDisplayCodes, ",", ";").Any(y => x.ConfigDevice.Codes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(GlobalGalviren.ToLowerOrDefault(y)))))
			{
				try
				{
					if (item.OutputDriver != null) item.OutputDriver.DisplayData(data);
				}
				catch (Exception error)
				{
					item.HandleException(error, false);
				}
			}
		}

        #endregion

		/// <summary>
		/// Vráti informáciu či je touto komunikáciou vykonávaný test.
		/// </summary>
		public bool GetTestModeState()
		{
			return false; // Euro nemá test
		}

		public void AffirmCurrentInspectionRequest()
		{
		}

        public void ExportJournalToExternDevice()
        {
            // Export is refused by throwing a MessageException.
            throw new MessageException("Funkcia nie je podporovaná.");
        }

        public event ShowProgressEventHandler ShowProgress;

		public void Dispose()
		{
            // The null checks let Dispose run on a partially built instance. The port is closed by
            // the overload that takes false.
            if (EuroPacket != null && EuroPacket.EuroComm != null && EuroPacket.EuroComm.SerialPort != null)
			    EuroPacket.EuroComm.SerialPort.ClosePort(false);
		}
	}
}
