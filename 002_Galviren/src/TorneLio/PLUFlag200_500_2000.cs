/*
 * Flag layout for one group of register types: five bytes in FlagBase.Data, with each PLUFlag
 * property mapped to a bit or bit field through GetBit, SetBit, GetInt and SetInt. Setters check
 * their ranges and throw MessageException before writing. FragmentaryQuantity always reads true
 * and PriceLimit always reads 0, and assigning either does nothing.
 */
using System;
using System.Collections.Generic;
using Galviren.Classes;
using System.Runtime.InteropServices;

namespace TorneLio
{
	[ProgId("Kelp.Galviren.TorneLioRegister.PLUFlag200")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	internal class PLUFlag200_500_2000 : FlagBase, PLUFlag, ICloneable
	{
		#region Construktor

		public PLUFlag200_500_2000()
		{
			// Fixed five-byte default; every accessor below indexes into these five bytes.
			this.Data = new List<int>(new int[5] { 0, 152, 24, 0, 0 });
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
			get { return GetBit(1, 3); }
			set { SetBit(1, 3, value); }
		}

		public bool FragmentaryQuantity
		{
			get { return true; }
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
				if (value < 0 || value > 29)
					throw new MessageException("Index tovarovej skupiny mimo rozsah.");
				SetInt(0, 0, 8, value);
			}
		}

		public int DPH
		{
			// Splits the index over two bytes: bit 7 of byte 1 holds value % 2 and bits 0–2 of
			// byte 2 hold value / 2. Example: 5 stores 1 and 2 and reads back as 1 + 2 * 2 = 5.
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
			// Low byte goes in byte 3 and high byte in byte 4, so 300 is stored as 44 and 1.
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
			PLUFlag200_500_2000 obj = this.MemberwiseClone() as PLUFlag200_500_2000;
			// Copies the Data list so bit changes on the clone do not reach the original.
			obj.Data = Galviren.Classes.GlobalGalviren.CloneList<int>(obj.Data);

			return obj;
		}

		#endregion
	}
}
