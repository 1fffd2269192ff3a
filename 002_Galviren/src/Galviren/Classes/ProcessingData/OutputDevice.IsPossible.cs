/*
 * Answers, for each device type and operation, whether the configured output device can perform
 * that operation. OutputDevice.IsFunctionAllow joins this answer with the country rule, and most
 * device methods check it before they act. IsPossible(operation) reads the configured device type
 * and passes it to the three-argument IsPossible, which hands it to one capability table per type.
 * Most tables are fixed switches, but some read live state: the Telbetec register's cash type, the
 * FiskalPRO application mode and the Elfp driver's protocol flag. For a POS server client the
 * answer comes from the device states its server reported, so it changes whenever the
 * POSServerDevice updates them.
 */
#region Using Directives

using System;
using System.Linq;

using Galviren.Core;
using Galviren.Classes.Device.ServerService;

#endregion

namespace Galviren.Classes.ProcessingData
{
    public partial class OutputDevice : IDisposable
    {
        #region Is Possible METHODS

        /// <summary>
        /// Picks the capability table for the configured device type. For Telbetec registers the
        /// cash type is passed too, but IsPossibleEuro reads it from the configuration itself.
        /// </summary>
        public bool IsPossible(Operation operation)
		{		
            // The type is read from ConfigDevice on every call, so a changed configuration changes
            // the answer at once, even before InitializeDevice builds a matching driver.
            DeviceType dt = GetUseDevice();

            TorneLio.CashType? cashTypeE = null;

            // The null check keeps this lookup from throwing when a TelbetecReg has no register
            // configuration; every other type leaves cashTypeE null.
            if (dt == DeviceType.TelbetecReg && ConfigDevice.ConfigReqTelbetec != null)
            {
                cashTypeE = ConfigDevice.ConfigReqTelbetec.CashType;
            }

            return IsPossible(operation, dt, cashTypeE);
        }

        /// <summary>
        /// Decides from the server-side device states when the driver is a POSServerDevice. Any
        /// other driver, and a missing driver, gets true, so this check never restricts local
        /// devices.
        /// </summary>
        public bool IsPossibleServerDevice(Operation operation)
        {
            if (this.OutputDriver is POSServerDevice)
            {
                POSServerDevice driver = this.OutputDriver as POSServerDevice;
                
                // With no states, or only null states and states of type None, nothing is known
                // about the server side, so every operation is allowed. For example, the states
                // [null, None] give true.
                if (driver.ServerDevicesStates.Count < 1 || !driver.ServerDevicesStates.Any(x=> x != null && x.DeviceType != DeviceType.None))
                {
                    return true;
                }
                
                // When device codes are set, the first non-null state whose DeviceCodes contain
                // one of those codes picks the device. Both sides pass through
                // GlobalGalviren.ToLowerOrDefault before they are compared.
                if (driver.ServerDeviceCodes != null && driver.ServerDeviceCodes.Count > 0)
                {
                    DeviceState4 ds = driver.ServerDevicesStates.Where(x => x != null && driver.ServerDeviceCodes.Any(y => x.DeviceCodes.Select(c => GlobalGalviren.ToLowerOrDefault(c)).Contains(GlobalGalviren.ToLowerOrDefault(y)))).FirstOrDefault();
                    // A matched state of a real type decides alone. A match of type None, or no
                    // match, falls through to the scan of all states below, which allows the
                    // operation if any one state allows it.
                    if (ds != null && ds.DeviceType != DeviceType.None)
                    {
                        // A POSServerClient state gives true without asking any table, which keeps
                        // this method from recursing through IsPossiblePOSServerClient. For a
                        // matched TelbetecReg, IsPossibleEuro reads this object's own
                        // ConfigReqTelbetec, not anything from the server state.
                        return ds.DeviceType == DeviceType.POSServerClient || IsPossible(operation, ds.DeviceType, null);
                    }
                }

                // A server's own POS server client forwards further, and its server decides.
                return driver.ServerDevicesStates.Where(x => x != null).Any(x => x.DeviceType == DeviceType.POSServerClient || IsPossible(operation, x.DeviceType, null));
            }
            else
            {
                // Any driver other than POSServerDevice, including no driver yet, leaves the
                // decision to the caller's own table.
                return true;
            }
        }

        /// <summary>
        /// telbetecCashType is not used by any branch. Unlisted types, FM2000, TriPos, Axis and
        /// EasyPos included, return false because they have no case here.
        /// </summary>
        public bool IsPossible(Operation operation, DeviceType device, TorneLio.CashType? telbetecCashType)
		{
			// Each case hands over to one table method. Two pairs share a table: PayTermEcr with
			// PayTermEcrTB, and FiskalPROTerminal with PayFiskalPRO.
			switch (device)
			{
				case DeviceType.TelbetecReg:
					return IsPossibleEuro(operation);
				case DeviceType.FM4000:
					return IsPossibleFM4000(operation);
                case DeviceType.TelbetecFP:
					return IsPossibleTelbetecFP(operation);
                // A POS server client has no table of its own; its answer comes from the server's
                // device states.
                case DeviceType.POSServerClient:
                    return IsPossiblePOSServerClient(operation);
                case DeviceType.CashPrinter:
                    return IsPossibleCashPrinter(operation);
                case DeviceType.EET:
                    return IsPossibleEET(operation);
                case DeviceType.Display:
                    return IsPossibleDisplay(operation);
                case DeviceType.PegasFM06:
                    return IsPossiblePegasFM06(operation);
                case DeviceType.FiskalPRO:
                    return IsPossibleFiskalPRO(operation);
                case DeviceType.FiskalPROTerminal:
                    return IsPossibleFiskalPROTerminal(operation);
                case DeviceType.PayTermEcr:
                    return IsPossiblePayTermEcr(operation);
                case DeviceType.PayTermEcrTB:
                    return IsPossiblePayTermEcr(operation);
                // PayFiskalPRO takes the terminal table, not IsPossibleFiskalPRO, so it accepts
                // only PAY whatever ConfigFiskalPRO holds. InitializeDevice also forces its driver
                // into PT mode.
                case DeviceType.PayFiskalPRO:
                    return IsPossibleFiskalPROTerminal(operation);
				default:
					return false;
			}
		}

        

        /// <summary>
        /// FM4000 is the only table that allows CopyDocument, which OutputDevice.CopyDocument then
        /// sends to FM4000Comm. It refuses month reports and their copies. Operations it does not
        /// list, such as EET, PAY, IsDrawerOpened and journal export, fall to the default false.
        /// </summary>
        public bool IsPossibleFM4000(Operation operation)
        {
            switch (operation)
            {
                case Operation.CopyDayReport:
                    return true;
                case Operation.CopyLastBill:
                    return true;
                case Operation.DayReport:
                    return true;
                case Operation.MonthReport:
                    return false;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
                    return true;
                case Operation.XReport:
                    return true;
                case Operation.OpenCashDrawer:
                    return true;
                case Operation.SaleBill:
                    return true;
                case Operation.ReadLastBillNo:
                    return true;
                case Operation.ReadLastBillDate:
                    return true;
                case Operation.PortOpen:
                    return true;
                case Operation.PrintFreeText:
                    return true;
                case Operation.CopyDocument:
                    return true;
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.CashIn:
                    return true;
                case Operation.CashOut:
                    return true;
                case Operation.DisplayData:
                    return true;
                case Operation.PrintIntervalReport:
                    return true;
                case Operation.GetJournalMemoryState:
                    return true;
                case Operation.GetTestModeState:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// PortOpen is allowed before the server is asked, so OutputDevice.PortOpen keeps passing
        /// open and close requests to the POSServerDevice. Every other operation depends on the
        /// server-side states.
        /// </summary>
        public bool IsPossiblePOSServerClient(Operation operation)
        {
            if (operation == Operation.PortOpen)
            {
                return true;
            }
            return IsPossibleServerDevice(operation);
        }

        /// <summary>
        /// This table lists no reports, no time setting and no bill-number or bill-date reads.
        /// After a sale, SendBill therefore sets NewBillNo to 0 and NewBillSaleDate to the current
        /// time for this type.
        /// </summary>
        public bool IsPossibleCashPrinter(Operation operation)
        {
            switch (operation)
            {
                case Operation.SaleBill:
                    return true;
                case Operation.OpenCashDrawer:
                    return true;
                case Operation.CopyLastBill:
                    return true;
                case Operation.PortOpen:
                    return true;
                case Operation.PrintFreeText:
                    return true;
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.DisplayData:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// EET adds its own operation on top of the cash printer table, so an EET device also
        /// accepts sales, drawer opening and display calls.
        /// </summary>
        public bool IsPossibleEET(Operation operation)
        {
            if (operation == Operation.EET)
            {
                return true;
            }
            return IsPossibleCashPrinter(operation);
        }

        /// <summary>
        /// Only PortOpen and the four display operations are accepted. Sales, reports and drawer
        /// opening are all refused for a plain display.
        /// </summary>
        public bool IsPossibleDisplay(Operation operation)
        {
            switch (operation)
            {
                case Operation.PortOpen:
                    return true;            
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.DisplayData:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compared with FM4000, this table refuses free text and day report copies. It adds
        /// journal export, the drawer state query and confirmation of inspection requests.
        /// </summary>
        public bool IsPossibleTelbetecFP(Operation operation)
        {
            switch (operation)
            {
                case Operation.CopyDayReport:
                    return false;
                case Operation.CopyLastBill:
                    return true;
                case Operation.DayReport:
                    return true;
                case Operation.MonthReport:
                    return false;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
                    return true;
                case Operation.XReport:
                    return true;
                case Operation.OpenCashDrawer:
                    return true;
                case Operation.SaleBill:
                    return true;
                case Operation.ReadLastBillNo:
                    return true;
                case Operation.ReadLastBillDate:
                    return true;
                case Operation.PortOpen:
                    return true;
                case Operation.PrintFreeText:
                    return false;
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.DisplayData:
                    return true;
                case Operation.GetJournalMemoryState:
                    return true;
                case Operation.ExportJournalToExternDevice:
                    return true;
                case Operation.PrintIntervalReport:
                    return true;
                case Operation.CashIn:
                    return true;
                // CashOut depends on the live driver. It is allowed only when OutputDriver is an
                // Elfp whose IsProtocol50 is true, so it is false while OutputDriver is still
                // null.
                case Operation.CashOut:
                    if (!(this.OutputDriver is Galviren.Classes.Device.Elfp.Elfp))
                    {
                        return false;
                    }
                    return (this.OutputDriver as Galviren.Classes.Device.Elfp.Elfp).IsProtocol50;
                case Operation.IsDrawerOpened:
                    return true;
                case Operation.ConfirmInspectionRequest:
                    return true;
                case Operation.GetTestModeState:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// This table differs from TelbetecFP in refusing ReadLastBillDate, journal export and
        /// IsDrawerOpened. It also allows CashOut without any protocol check.
        /// </summary>
        public bool IsPossiblePegasFM06(Operation operation)
        {
            switch (operation)
            {
                case Operation.CopyDayReport:
                    return false;
                case Operation.CopyLastBill:
                    return true;
                case Operation.DayReport:
                    return true;
                case Operation.MonthReport:
                    return false;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
                    return true;
                case Operation.XReport:
                    return true;
                case Operation.OpenCashDrawer:
                    return true;
                case Operation.SaleBill:
                    return true;
                case Operation.ReadLastBillNo:
                    return true;
                case Operation.ReadLastBillDate:
                    return false;
                case Operation.PortOpen:
                    return true;
                case Operation.PrintFreeText:
                    return false;
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.DisplayData:
                    return true;
                case Operation.GetJournalMemoryState:
                    return true;
                case Operation.ExportJournalToExternDevice:
                    return false;
                case Operation.PrintIntervalReport:
                    return true;
                case Operation.CashIn:
                    return true;
                case Operation.CashOut:
                    return true;
                case Operation.IsDrawerOpened:
                    return false;
                case Operation.ConfirmInspectionRequest:
                    return true;
                case Operation.GetTestModeState:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compared with FM4000, reading the last bill number or date is refused, and nothing is
        /// allowed beyond the basic sale, report, drawer, time and port operations.
        /// </summary>
        public bool IsPossibleFM2000(Operation operation)
		{
			switch (operation)
			{
				case Operation.CopyDayReport:
                    return true;
				case Operation.CopyLastBill:
                    return true;
				case Operation.DayReport:
                    return true;
				case Operation.MonthReport:
					return false;
				case Operation.CopyMonthReport:
					return false;
				case Operation.SetTime:
                    return true;
				case Operation.XReport:
                    return true;
				case Operation.OpenCashDrawer:
                    return true;
				case Operation.SaleBill:
                    return true;
				case Operation.ReadLastBillNo:
					return false;
				case Operation.ReadLastBillDate:
					return false;
                case Operation.PortOpen:
                    return true;
				default:
					return false;
			}
		}

		public bool IsPossibleEuro(Operation operation)
		{
			// isEuropN is true for the three newer Euro models (F50 Cash, F150 Flexy, F50 Mini).
			// They gain copy and set time but lose the month report and journal state. Throws if
			// ConfigReqTelbetec is null.
			bool isEuropN = ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF50Cash || ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF150Flexy || ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF50Mini;
            switch (operation)
			{
				// For example, EuroF50Mini gets CopyLastBill and SetTime but not MonthReport or
				// GetJournalMemoryState, and a cash type outside the three newer models gets the
				// reverse.
				case Operation.CopyDayReport:
					return false;
				case Operation.CopyLastBill:
                    return isEuropN;
				case Operation.DayReport:
					return true;
				case Operation.MonthReport:
					return !isEuropN;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
                    return isEuropN;
				case Operation.XReport:
                    return true;
				case Operation.OpenCashDrawer:
                    // The drawer is refused only for EuroF50Cash, even though the other two newer
                    // models open it.
                    return ConfigDevice.ConfigReqTelbetec.CashType != TorneLio.CashType.EuroF50Cash;
				case Operation.SaleBill:
                    return true;
				case Operation.ReadLastBillNo:
					return true;
				case Operation.ReadLastBillDate:
					return false;
                case Operation.PortOpen:
                    return true;
                case Operation.DisplayClear:
                    return true;
                case Operation.DisplayRunDemo:
                    return true;
                case Operation.DisplayShowText:
                    return true;
                case Operation.DisplayData:
                    return true;
                case Operation.PrintIntervalReport:
                    // The interval report, CashIn and CashOut depend on one model alone. They are
                    // allowed only for EuroF500FP, and every other cash type, newer or older, gets
                    // false.
                    return ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF500FP;
                case Operation.GetJournalMemoryState:
                    return !isEuropN;
                case Operation.CashIn:
                    return ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF500FP;
                case Operation.CashOut:
                    return ConfigDevice.ConfigReqTelbetec.CashType == TorneLio.CashType.EuroF500FP;
                default:
					return false;
			}
		}

		/// <summary>
		/// This table matches EasyPos, except that SetTime, ReadLastBillNo and PortOpen are allowed
		/// here.
		/// </summary>
		public bool IsPossibleTriPos(Operation operation)
		{
			switch (operation)
			{
				case Operation.CopyDayReport:
					return false;
				case Operation.CopyLastBill:
					return true;
				case Operation.DayReport:
					return true;
				case Operation.MonthReport:
					return false;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
                    return true;
				case Operation.XReport:
					return true;
				case Operation.OpenCashDrawer:
					return true;
				case Operation.SaleBill:
					return true;
				case Operation.ReadLastBillNo:
					return true;
				case Operation.ReadLastBillDate:
					return false;
                case Operation.PortOpen:
                    return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// This table allows no copies or bill-date reads. It is the only table besides EasyPos
		/// that refuses PortOpen.
		/// </summary>
		public bool IsPossibleAxis(Operation operation)
		{
			switch (operation)
			{
				case Operation.CopyDayReport:
					return false;
				case Operation.CopyLastBill:
					return false;
				case Operation.DayReport:
					return true;
				case Operation.MonthReport:
					return false;
                case Operation.CopyMonthReport:
                    return false;
				case Operation.SetTime:
					return true;
				case Operation.XReport:
					return true;
				case Operation.OpenCashDrawer:
					return true;
				case Operation.SaleBill:
					return true;
				case Operation.ReadLastBillNo:
					return true;
				case Operation.ReadLastBillDate:
					return false;
				// With PortOpen refused, OutputDevice.PortOpen reports an open port and ignores
				// writes, so port handling is skipped for this table.
				case Operation.PortOpen:
					return false;
				default:
					return false;
			}
		}

		/// <summary>
		/// Like Axis, this table refuses PortOpen. It also refuses SetTime and the bill-number
		/// read, but it allows a copy of the last bill.
		/// </summary>
		public bool IsPossibleEasyPos(Operation operation)
		{
			switch (operation)
			{
				case Operation.CopyDayReport:
					return false;
				case Operation.CopyLastBill:
					return true;
				case Operation.DayReport:
					return true;
				case Operation.MonthReport:
					return false;
                case Operation.CopyMonthReport:
                    return false;
                case Operation.SetTime:
					return false;
				case Operation.XReport:
					return true;
				case Operation.OpenCashDrawer:
					return true;
				case Operation.SaleBill:
					return true;
				case Operation.ReadLastBillNo:
					return false;
				case Operation.ReadLastBillDate:
					return false;
				case Operation.PortOpen:
					return false;
				default:
					return false;
			}
        }

        /// <summary>
        /// Every operation except PortOpen, GetTestModeState and PAY needs FP mode. A device
        /// configured in PT mode can still open its port, report its test mode and take payments,
        /// but it cannot sell or print reports.
        /// </summary>
        public bool IsPossibleFiskalPRO(Operation operation)
        {
            // A server's FiskalPRO checked by a POS server client has no config here: its defaults apply.
            var config = this.ConfigDevice.ConfigFiskalPRO ?? new Galviren.Classes.Device.FiskalPRO.ConfigFiskalPRO();
            switch (operation)
            {
                case Operation.CopyLastBill:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.DayReport:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.SetTime:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.XReport:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.OpenCashDrawer:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.SaleBill:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.ReadLastBillNo:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.PortOpen:
                    return true;
                case Operation.DisplayClear:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.DisplayRunDemo:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.DisplayShowText:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.DisplayData:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.GetJournalMemoryState:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.PrintIntervalReport:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.CashIn:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.CashOut:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.ConfirmInspectionRequest:
                    return config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.FP;
                case Operation.GetTestModeState:
                    return true;
                // PAY is allowed in PT mode, or in any mode when UsePayTerminal is set. For
                // example, FP mode with UsePayTerminal false refuses PAY, and FP mode with it true
                // allows both sales and PAY.
                case Operation.PAY:
                    return config.UsePayTerminal || config.AppMode == Galviren.Classes.Device.FiskalPRO.FiskalPROMode.PT;
                default:
                    return false;
            }
        }

        /// <summary>
        /// PAY is the only operation this table allows, so PortOpen is refused and
        /// OutputDevice.PortOpen leaves the terminal's port to the driver.
        /// </summary>
        public bool IsPossibleFiskalPROTerminal(Operation operation)
        {
            switch (operation)
            {
                case Operation.PAY:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Both PayTermEcr and PayTermEcrTB use this table, and like the FiskalPRO terminal table
        /// it accepts only PAY.
        /// </summary>
        public bool IsPossiblePayTermEcr(Operation operation)
        {
            switch (operation)
            {
                case Operation.PAY:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}
