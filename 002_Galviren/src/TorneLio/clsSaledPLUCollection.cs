/*
 * Parses sales records read from the register into SaledPLU objects, each pairing a PLU with its
 * sold total and sold quantity. GetCollection drops the first two bytes of each packet, slices the
 * rest into fixed-size records and hands each to GetSaledPLU, which reads fields from the front of
 * the slice. Whether a record starts with a two-byte PLU number decides both the record size and
 * how numbers are assigned.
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
	[ProgId("Kelp.Galviren.TorneLioRegister.SaledPLUCollection")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("211EB4C1-E180-37C5-A686-0BD1AAD4401E")]
	public class SaledPLUCollection : List<SaledPLU>
	{
		#region ctor

		public SaledPLUCollection()
		{

		}

		public SaledPLUCollection(SaledPLU[] array)
			: base(array)
		{
		}
		#endregion

		#region internal	

		/// <summary>
		/// Defaults to records that carry their own PLU number, so the firstPlu of 0 is never used.
		/// </summary>
		internal static SaledPLUCollection GetCollection(List<clsComm.Packet> packets, CashType cashType, int decimalsDispPrice, int decimalsShowPrice, clsComm euroComm)
		{
			return GetCollection(packets, cashType, decimalsDispPrice, decimalsShowPrice, true, 0, euroComm);
		}

		internal static SaledPLUCollection GetCollection(List<clsComm.Packet> packets, CashType cashType, int decimalsDispPrice, int decimalsShowPrice, bool isPluNumber, int firstPlu, clsComm euroComm)
		{
			SaledPLUCollection plus = new SaledPLUCollection();

			// Record size: 2 optional number bytes + bar code + name + flag bytes + 4 price + 8
			// total + 4 sold quantity, plus 4 stock bytes when HasQuantityStock is set.
			int countPluBytes = (isPluNumber ? 2 : 0) + euroComm.CashOptions.LengthBarCode +
				euroComm.CashOptions.LengthName + euroComm.CashOptions.CreatePLUFlag().Data.Count +
				4 /*price*/ + 8 /*value*/ + 4 + (euroComm.CashOptions.HasQuantityStock ? 4 : 0);

			int pluIndex = 0;

			foreach (clsComm.Packet packet in packets)
			{
				packet.Data.RemoveRange(0, 2);
				for (int i = 0; i < packet.Data.Count; i += countPluBytes)
				{
					plus.Add(SaledPLU.GetSaledPLU(cashType, packet.Data.GetRange(i, countPluBytes), decimalsDispPrice, decimalsShowPrice, isPluNumber, euroComm));

					// Without a number in the record, numbers run from firstPlu across all
					// packets; with firstPlu 1 the third record gets 3.
					if (!isPluNumber)
						plus[pluIndex].PLU.PluNumber = pluIndex + firstPlu;

					pluIndex++;
				}
			}

			return plus;
		}

		#region Interface Members

		public new void Add(SaledPLU saledPlu)
		{
			base.Add(saledPlu);
		}

		public new void Clear()
		{
			base.Clear();
		}

		public SaledPLU Create()
		{
			return new SaledPLU();
		}
		#endregion
		#endregion
	}

	[ProgId("Kelp.Galviren.TorneLioRegister.SaledPLU")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("BA436068-FB5C-39D9-AF4D-597EF2BA490B")]
	public class SaledPLU
	{
		#region Members
		private PLU plu = null;
		private decimal totalSum = 0;
		private decimal totalQuantity = 0;
		#endregion

		#region Properties

		public PLU PLU
		{
			get { return plu; }
			set { plu = value; }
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
		#endregion

		#region internal functions

		internal static SaledPLU GetSaledPLU(CashType cashType, List<int> data, int decimalsDispPrice, int decimalsShowPrice, bool isPluNumber, clsComm euroComm)
		{
			try
			{
				SaledPLU saledPLU = new SaledPLU();

				saledPLU.plu = new PLU(cashType);

				if (isPluNumber)
				{
					// The number read is increased by one, so a stored 0 becomes PLU 1.
					saledPLU.PLU.PluNumber = (int)clsComm.GetDouble(data, 0, 2) + 1;
					data.RemoveRange(0, 2);
				}

				saledPLU.plu.BarCode = clsComm.ConvertBCDToString(data, 0, euroComm.CashOptions.LengthBarCode);
				data.RemoveRange(0, euroComm.CashOptions.LengthBarCode);

				saledPLU.PLU.Name = clsPacket.GetCashString(data, 0, euroComm.CashOptions.LengthName);
				data.RemoveRange(0, euroComm.CashOptions.LengthName);

				saledPLU.PLU.Flag = euroComm.CashOptions.CreatePLUFlag();
				saledPLU.PLU.Flag.Data = data.GetRange(0, saledPLU.PLU.Flag.Data.Count);
				data.RemoveRange(0, saledPLU.PLU.Flag.Data.Count);

				// Offsets after the flag bytes are price at 0 (4 bytes), total at 4 (8 bytes),
				// sold quantity at 12 and stock at 16. Price and total use different decimal
				// counts: a raw total of 123456 with decimalsShowPrice 2 gives 1234.56.
				saledPLU.PLU.Price = ((decimal)clsComm.GetDouble(data, 0, 4)) / (decimal)(int)Math.Pow(10, decimalsDispPrice);
				saledPLU.TotalSum = ((decimal)clsComm.GetDouble8(data, 4)) / (decimal)(int)Math.Pow(10, decimalsShowPrice);
				saledPLU.totalQuantity = ((decimal)clsComm.GetDouble(data, 12, 4)) / 1000;

				if (euroComm.CashOptions.HasQuantityStock)
					saledPLU.PLU.Quantity = ((decimal)clsComm.GetDouble(data, 16, 4)) / 1000;

				return saledPLU;
			}
			catch (Exception ex)
			{
				// Wraps any parse failure, keeping the inner message first.
				throw new MessageException(ex.Message + " Problém nastal pri konverzii predanej položky z pokladne.", ex);
			}
		}

		#endregion
	}
}
