/*
 * Two flag kinds, PLUFlag50Mini and PLUFlag50Cash, that share PLUFlag200_500_2000's five-byte
 * default and its bit layout for the flags, unit, join PLU, returnable container and sale kind.
 * They differ from it in three ways: UnitItem accepts 1–8 instead of 0–7, DPT is stored one higher
 * than assigned, and DPH is kept in a separate field rather than in the bytes. The two classes
 * differ from each other only in the DPT range, up to 19 for Mini and up to 1 for Cash.
 */
using System;
using System.Collections.Generic;
using Galviren.Classes;
using System.Runtime.InteropServices;

namespace TorneLio
{
	[ProgId("Kelp.Galviren.TorneLioRegister.PLUFlag50Mini")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	internal class PLUFlag50Mini : FlagBase, PLUFlag, ICloneable
	{
		/// <summary>
		/// Holds the DPH index outside Data, so it never appears in the flag bytes; MemberwiseClone
		/// in Clone copies it.
		/// </summary>
		private int dphIndex = 0;

		#region Construktor

		public PLUFlag50Mini()
		{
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
				if (value < 1 || value > 8)
					throw new MessageException("Index predajnej jednotky mimo rozsah.");
				SetInt(1, 4, 3, value);
			}
		}

		/// <summary>
		/// Assigned values are stored plus one, so 0 to 19 is stored as 1 to 20, and -1 also ends
		/// up as 1. The getter returns the stored byte as it is, so assigning 4 reads back 5.
		/// </summary>
		public int DPT
		{
			get { return GetInt(0, 0, 8); }
			set
			{
				value++;
				if (value < 0 || value > 20)
					throw new MessageException("Index tovarovej skupiny mimo rozsah.");

				// Only reached for an input of -1, which maps to the same byte as 0.
				if (value == 0) value = 1;
				SetInt(0, 0, 8, value);
			}
		}

		public int DPH
		{
			get { return dphIndex; }
			set { dphIndex = value; }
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
			PLUFlag50Mini obj = this.MemberwiseClone() as PLUFlag50Mini;
			// Replacing Data with a copied list keeps clones independent; dphIndex is copied by
			// MemberwiseClone.
			obj.Data = Galviren.Classes.GlobalGalviren.CloneList<int>(obj.Data);

			return obj;
		}

		#endregion
	}

	[ProgId("Kelp.Galviren.TorneLioRegister.PLUFlag50Cash")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	internal class PLUFlag50Cash : FlagBase, PLUFlag, ICloneable
	{
		/// <summary>
		/// Same role as in PLUFlag50Mini: the DPH index is kept here, not in Data.
		/// </summary>
		private int dphIndex = 0;

		#region Construktor

		public PLUFlag50Cash()
		{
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
				if (value < 1 || value > 8)
					throw new MessageException("Index predajnej jednotky mimo rozsah.");
				SetInt(1, 4, 3, value);
			}
		}

		/// <summary>
		/// Same shift as in PLUFlag50Mini, but capped at 2 after the increment, so only 0 and 1 are
		/// accepted, plus -1, which is stored as 1.
		/// </summary>
		public int DPT
		{
			get { return GetInt(0, 0, 8); }
			set
			{
				value++;
				if (value < 0 || value > 2)
					throw new MessageException("Index tovarovej skupiny mimo rozsah. Pokladňa má len dve tovarové skupiny.");

				if (value == 0) value = 1;
				SetInt(0, 0, 8, value);
			}
		}

		public int DPH
		{
			get { return dphIndex; }
			set { dphIndex = value; }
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
			PLUFlag50Cash obj = this.MemberwiseClone() as PLUFlag50Cash;
			obj.Data = Galviren.Classes.GlobalGalviren.CloneList<int>(obj.Data);

			return obj;
		}
		#endregion
	}

}
