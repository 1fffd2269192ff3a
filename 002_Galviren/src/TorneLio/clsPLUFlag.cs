/*
 * FlagBase holds a flag as a list of byte values and reads or writes single bits and bit fields in
 * it. PLUFlag100 uses it for a five-byte layout with its own defaults. The bit helpers use powers
 * of two and masks against 255, so they assume each element stays within 0–255. PLUFlag100 uses
 * the same bit positions as the other flag classes, but it allows DPT only from 0 to 8. Its
 * SaleUnderStock and FragmentaryQuantity always read false and ignore assignment.
 */
using System;
using System.Collections.Generic;
using Galviren.Classes;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TorneLio
{
	[ProgId("Kelp.Galviren.TorneLioRegister.FlagBase")]
	[Guid("6645578f-e850-44ef-8021-21fa78b17fe2")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class FlagBase
	{
		private List<int> data = null;

		[Browsable(false)]
		public List<int> Data
		{
			get { return data; }
			set { data = value; }
		}

		internal bool GetBit(int index, int bit)
		{
			// True when that bit of byte index is set; bit 0 is the lowest.
			return (data[index] & ((int)Math.Pow(2, bit))) > 0;
		}

		/// <summary>
		/// Clears by ANDing with 255 minus the bit's mask, which also drops anything above the low
		/// 8 bits.
		/// </summary>
		internal void SetBit(int index, int bit, bool val)
		{
			if (val)
				data[index] = data[index] | ((int)Math.Pow(2, bit));
			else
				data[index] = data[index] & (255 - (int)Math.Pow(2, bit));
		}

		internal int GetInt(int index, int startBit, int length)
		{
			// Keeps the bits below startBit + length, then shifts out those below startBit.
			// Example: a byte of 213 with startBit 4 and length 3 gives 213 % 128 = 85, then 85 >>
			// 4 = 5.
			return (data[index] % (int)Math.Pow(2, startBit + length)) >> startBit;
		}

		/// <summary>
		/// Clears the field's bits one at a time, then adds the shifted value. Example: startBit 4,
		/// length 3 and value 5 clear bits 4–6 and add 80.
		/// </summary>
		internal void SetInt(int index, int startBit, int length, int val)
		{
			val = val << startBit;
			for (int i = startBit; i < startBit + length; i++)
				data[index] = data[index] & (255 - (int)Math.Pow(2, i));

			data[index] = data[index] + val;
		}

		/// <summary>
		/// Only a two-byte read is handled, combined by clsComm.GetInt; any other count returns -1.
		/// </summary>
		internal int GetInt(int indexFrom, int countBytes)
		{
			if (countBytes == 2)
				return clsComm.GetInt(data[indexFrom], data[indexFrom + 1]);
			return -1;
		}

		/// <summary>
		/// Builds one char per byte, turns NUL characters into spaces and trims, so padded fields
		/// come back without padding.
		/// </summary>
		internal string GetString(int indexFrom, int countBytes)
		{
			string text = ((char)data[indexFrom]).ToString();
			for (int i = 1; i < countBytes; i++)
				text += ((char)data[indexFrom + i]).ToString();

			if (String.IsNullOrEmpty(text))
				text = "";

			text = text.Replace('\0', ' ');
			return text.Trim();
		}

	}

	[ProgId("Kelp.Galviren.TorneLioRegister.PLUFlag100")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	internal class PLUFlag100 : FlagBase, PLUFlag, ICloneable
	{
		#region Construktor
		public PLUFlag100()
		{
			// Fixed five-byte default that differs from the defaults of the other flag classes.
			this.Data = new List<int>(new int[5] { 56, 0, 1, 31, 0 });
		}
		#endregion

		#region Interface PLUFlag

		public List<int> Data
		{
			get { return base.Data; }
			set { base.Data = value; }
		}

		public bool DescriptivePLU
		{
			get { return GetBit(1, 0); }
			set { SetBit(1, 0, value); }
		}

		public bool SaleOneItemOnly
		{
			get { return GetBit(1, 1); }
			set { SetBit(1, 1, value); }
		}

		public bool PrintQuantityByReport
		{
			get { return GetBit(1, 2); }
			set { SetBit(1, 2, value); }
		}

		public bool SaleUnderStock
		{
			get { return false; }
			set { }
		}

		public bool FragmentaryQuantity
		{
			get { return false; }
			set { }
		}

		public int UnitItem
		{
			get { return GetInt(1, 4, 3); }
			set
			{
				if (value < 0 || value > 7)
					throw new MessageException("Index predajnej jednotky mimo rozsah.");
				SetInt(1, 4, 3, value);
			}
		}

		public int DPT
		{
			get { return GetInt(0, 0, 8); }
			set
			{
				if (value < 0 || value > 8)
					throw new MessageException("Index tovarovej skupiny mimo rozsah.");
				SetInt(0, 0, 8, value);
			}
		}

		public int DPH
		{
			get { return GetInt(1, 7, 1) + GetInt(2, 0, 3) * 2; }
			set
			{
				if (value < 0 || value > 7)
					throw new MessageException("Index daňovej hladiny mimo rozsah.");
				SetInt(1, 7, 1, value % 2);
				SetInt(2, 0, 3, value / 2);
			}
		}

		public int JoinPLU
		{
			get { return GetInt(3, 0, 8) + GetInt(4, 0, 8) * 256; }
			set
			{
				if (value < 0)
					throw new MessageException("Index väzbového PLU mimo rozsah.");
				SetInt(3, 0, 8, value % 256);
				SetInt(4, 0, 8, value / 256);
			}
		}

		public bool ReturnableContainer
		{
			get { return GetBit(2, 5); }
			set { SetBit(2, 5, value); }
		}

		public int SaleKind
		{
			get { return GetInt(2, 3, 2); }
			set
			{
				if (value < 0 || value > 3)
					throw new MessageException("Index možnosti predaja mimo rozsah.");
				SetInt(2, 3, 2, value);
			}
		}

		public int PriceLimit
		{
			get { return 0; }
			set { }
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			PLUFlag100 obj = this.MemberwiseClone() as PLUFlag100;
			obj.Data = Galviren.Classes.GlobalGalviren.CloneList<int>(obj.Data);

			return obj;
		}
		#endregion
	}
}
