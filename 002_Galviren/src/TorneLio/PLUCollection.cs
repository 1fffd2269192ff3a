/*
 * Models one PLU item of the cash register and a list of them, and converts between a PLU and its
 * byte record in both directions. Outgoing, the instance GetPLU writes the PLU number, the BCD bar
 * code, the name, the flag bytes, the scaled price and, when CashOptions.HasQuantityStock is set,
 * the scaled stock quantity. Incoming, PLUCollection.GetCollection drops the first two bytes of
 * each packet and cuts the rest into fixed-size records. It hands each record to the static
 * GetPLU, which reads the same fields except the number. Flag objects come from CreatePLUFlag, so
 * their byte count follows the register's options.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using Galviren.Classes;
using System.Runtime.InteropServices;

using Galviren.Classes;
using Galviren.Database;

namespace TorneLio
{
	[ProgId("Kelp.Galviren.TorneLioRegister.PLUCollection")]
	[Guid("CC69E3BA-355E-3DE1-9E0E-EEE5904F1E2C")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PLUCollection : List<PLU>
	{
		public PLUCollection()
		{
		}

		public PLUCollection(PLU[] array)
			: base(array)
		{
		}

		public new void Add(PLU plu)
		{
			base.Add(plu);
		}

		public new void Clear()
		{
			base.Clear();
		}

		public PLU Create(CashType cashType)
		{
			return new PLU(cashType);
		}

		#region internal functions
		/// <summary>
		/// Record size is bar code + name + flag bytes + 4 price bytes, plus 4 stock bytes when
		/// HasQuantityStock is set; for example 7 + 18 + 5 + 4 gives 34. Incoming records carry no
		/// PLU number, so numbers are assigned from startPlu upward, one per record, across all
		/// packets.
		/// </summary>
		internal static PLUCollection GetCollection(List<clsComm.Packet> packets, CashType cashType, int startPlu, int priceDispDecimals, clsComm euroComm)
		{
			PLUCollection plus = new PLUCollection();

			int countPluBytes = euroComm.CashOptions.LengthBarCode + euroComm.CashOptions.LengthName + euroComm.CashOptions.CreatePLUFlag().Data.Count + 4 + (euroComm.CashOptions.HasQuantityStock ? 4 : 0);

			foreach (clsComm.Packet packet in packets)
			{
				// This removes bytes from the caller's packet itself, so the packets are changed
				// and must not be parsed twice.
				packet.Data.RemoveRange(0, 2);
				// GetRange copies each record, so the static GetPLU can consume its slice without
				// touching the packet. A trailing remainder shorter than one record makes GetRange
				// throw.
				for (int i = 0; i < packet.Data.Count; i += countPluBytes)
					plus.Add(PLU.GetPLU(cashType, packet.Data.GetRange(i, countPluBytes), startPlu++, priceDispDecimals, euroComm));
			}

			return plus;
		}
		#endregion
	}

	[ProgId("Kelp.Galviren.TorneLioRegister.PLU")]
	[Guid("3FD1F429-9C43-37C0-8F36-D6EDE71613F6")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class PLU
	{
		#region Memebers
		private int plu;
		private string name;
		private string barCode = "";
		private decimal price = 0;
		private decimal quantity = 0;
		private PLUFlag flag = null;

		/// <summary>
		/// Totals and DPH are plain stored values, separate from the flag, and neither GetPLU
		/// method reads or writes them.
		/// </summary>
		private decimal totalSum = 0;
		private decimal totalQuantity = 0;
		private decimal dph = 0;
		#endregion

		#region ctor
		public PLU(CashType cashType)
		{
			this.InitializeFlags(cashType);
		}

		private void InitializeFlags(CashType cashType)
		{
			this.flag = CashOptions.CreatePLUFlag(cashType);
		}

		public PLU(int plu, string name, decimal price, decimal quantity, CashType cashType)
		{
			this.plu = plu;
			this.name = name;
			this.price = price;
			this.quantity = quantity;

			this.InitializeFlags(cashType);
		}
		#endregion
		#region Properties

		public int PluNumber
		{
			get { return plu; }
			set { plu = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public decimal Price
		{
			get { return price; }
			set { price = value; }
		}

		public decimal Quantity
		{
			get { return quantity; }
			set { quantity = value; }
		}

		public string BarCode
		{
			get { return barCode.Trim(); }
			// Both accessors trim; assigning null throws from Trim.
			set { barCode = value.Trim(); }
		}

		public PLUFlag Flag
		{
			get { return flag; }
			set { flag = value; }
		}

		public decimal TotalSum
		{
			get { return totalSum; }
			set { totalSum = value; }
		}

		public decimal TotalQuantity
		{
			get { return totalQuantity; }
			set { totalQuantity = value; }
		}

		public decimal DPH
		{
			get { return dph; }
			set { dph = value; }
		}
		#endregion

		#region Public functions

		/// <summary>
		/// Starts from a fresh default flag for euroComm.CashType, so any earlier flag bits are
		/// discarded. Each setter checks its range and throws MessageException, which can leave the
		/// flag partly set. Some flag kinds ignore certain arguments, for example
		/// FragmentaryQuantity.
		/// </summary>
		public void SetFlags(bool descriptivePLU, bool saleOneItemOnly
			, bool printQuantityByReport, bool saleUnderStock, bool fragmentaryQuantity
			, int unitItem, int dpt, int dph, int saleKind, int joinPLU, int priceLimit
			, clsComm euroComm)
		{
			this.InitializeFlags(euroComm.CashType);

			this.flag.DescriptivePLU = descriptivePLU;
			this.flag.SaleOneItemOnly = saleOneItemOnly;
			this.flag.PrintQuantityByReport = printQuantityByReport;
			this.flag.SaleUnderStock = saleUnderStock;
			this.flag.FragmentaryQuantity = fragmentaryQuantity;

			this.flag.UnitItem = unitItem;
			this.flag.DPT = dpt;
			this.flag.DPH = dph;
			this.flag.SaleKind = saleKind;
			this.flag.JoinPLU = joinPLU;

			this.flag.PriceLimit = priceLimit;
		}
		#endregion

		#region Internal functions

		/// <summary>
		/// The output order must match what the static GetPLU reads, after the two number bytes.
		/// The bar code limit is twice LengthBarCode because BCD packs two digits per byte. Price
		/// is scaled to an integer, so 12.50 with 2 decimals becomes 1250, and it is range-checked
		/// before the cast. Quantity is scaled by 1000 and checked even when HasQuantityStock
		/// leaves it out.
		/// </summary>
		internal List<int> GetPLU(CashType cashType, int priceDispDecimals, clsComm euroComm)
		{
			try
			{

				List<int> data = new List<int>();

				data.Add(clsComm.GetByte(plu, 0));
				data.Add(clsComm.GetByte(plu, 1));

				if (barCode.Length > euroComm.CashOptions.LengthBarCode * 2)
					throw new MessageException("Položka '" + name + "', PLU " + PluNumber.ToString() + " má príliš dlhý " +
						"čiarový kód '" + barCode + "'. ");

				try
				{
					data.AddRange(clsComm.ConvertStringToBCD(barCode, euroComm.CashOptions.LengthBarCode));
				}
				catch (Exception ex)
				{
					throw new MessageException(ex.Message + "Chyba pri konverzii čiarového kódu položky '" + name + "', PLU " + PluNumber.ToString() + ".", ex);
				}

				data.AddRange(clsPacket.GetCashText(name, euroComm.CashOptions.LengthName));

				data.AddRange(flag.Data);

				clsComm.CheckPozitiveIntRange(price * (decimal)Math.Pow(10, priceDispDecimals), "Cena položky '" + name + "', PLU '" + PluNumber + "'");
				int intPrice = (int)(price * (decimal)Math.Pow(10, priceDispDecimals));
				data.AddRange(clsComm.GetWord(intPrice));
				clsComm.CheckIntRange(quantity * 1000, "Množstvo položky '" + name + "', PLU '" + PluNumber + "'");

				if (euroComm.CashOptions.HasQuantityStock)
					data.AddRange(clsComm.GetWord((int)(quantity * 1000)));

				return data;
			}
			catch (Exception ex)
			{
				// Wraps any failure, including the inner MessageException, so the message grows
				// with the item name and number.
				throw new MessageException(ex.Message + " Problém nastal pri príprave položky '" + name + "' (číslo PLU " + PluNumber.ToString() + ").", ex);
			}

		}

		/// <summary>
		/// Consumes data from the front as it reads, so each RemoveRange must match the field just
		/// read. The flag built from cashType in the constructor is replaced by one from
		/// CashOptions, whose Data length decides how many flag bytes are taken. Price is divided
		/// by 10^priceDispDecimals and stock by 1000, mirroring the writer.
		/// </summary>
		internal static PLU GetPLU(CashType cashType, List<int> data, int pluNo, int priceDispDecimals, clsComm euroComm)
		{
			PLU plu = new PLU(cashType);

			plu.plu = pluNo;

			plu.flag = euroComm.CashOptions.CreatePLUFlag();

			try
			{
				plu.barCode = clsComm.ConvertBCDToString(data, 0, euroComm.CashOptions.LengthBarCode);
			}
			catch (Exception ex)
			{
				throw new MessageException(ex.Message + "Chyba pri konverzii čiarového kódu pri príjme položky '" + plu.Name + "', PLU " + plu.PluNumber + ".", ex);
			}
			data.RemoveRange(0, euroComm.CashOptions.LengthBarCode);

			plu.Name = clsPacket.GetCashString(data, 0, euroComm.CashOptions.LengthName);
			data.RemoveRange(0, euroComm.CashOptions.LengthName);

			plu.flag.Data = data.GetRange(0, plu.flag.Data.Count);
			data.RemoveRange(0, plu.flag.Data.Count);

			plu.price = ((decimal)clsComm.GetDouble(data, 0, 4)) / (decimal)Math.Pow(10, priceDispDecimals);

			if (euroComm.CashOptions.HasQuantityStock)
				plu.quantity = ((decimal)clsComm.GetDouble(data, 4, 4)) / 1000;

			return plu;
		}

		#endregion

		#region base coldes

		public override string ToString()
		{
			return base.ToString() + " {PluNo:" + plu + ",Name:" + name + "}";
		}

		/// <summary>
		/// MemberwiseClone alone would share the flag and its Data list; cloning the flag gives the
		/// copy its own bytes.
		/// </summary>
		internal object Clone()
		{
			PLU CloneObj = this.MemberwiseClone() as PLU;
			if (CloneObj.flag != null)
				CloneObj.flag = flag.Clone() as PLUFlag;

			return CloneObj;
		}
		#endregion
	}
}
