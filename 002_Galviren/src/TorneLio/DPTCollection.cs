/*
 * Holds the DPT entries for the cash register and turns them into one flat list of ints.
 * GetDPTCollection first runs ControlOdrerCollection, which rejects too many entries or numbers
 * above CashOptions.CountDPT, adds a default DPT for each missing number from 1 up to that count,
 * and sorts by number. Only after that is each entry's GetDPT output appended, in that order.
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
	[ProgId("Kelp.Galviren.TorneLioRegister.DPTCollection")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("8260E848-034B-3565-BBCC-76C9E7E665D6")]
	public class DPTCollection : List<DPT>
	{
		#region Interface Members

		public new void Add(DPT dpt)
		{
			base.Add(dpt);
		}

		public new void Clear()
		{
			base.Clear();
		}

		public DPT Create(clsComm euroComm)
		{
			return new DPT(euroComm);
		}
		#endregion

		#region internal functions

		internal List<int> GetDPTCollection(int decimalsPrice, clsComm euroComm)
		{
			List<int> data = new List<int>();

			ControlOdrerCollection(euroComm.CashOptions.CountDPT, euroComm);

			foreach (DPT dpt in base.ToArray())
				data.AddRange(dpt.GetDPT(decimalsPrice, euroComm));

			return data;
		}

		/// <summary>
		/// Example: count 4 with entries numbered 2 and 4 passes both checks, gets defaults for 1
		/// and 3, and ends sorted 1, 2, 3, 4. Duplicate numbers are not rejected here, so both stay
		/// in the list.
		/// </summary>
		private void ControlOdrerCollection(int count, clsComm euroComm)
		{
			if (base.Count > count)
				throw new MessageException("Príliš veľa tovarovavých skupín. Maximály počet tovarových skupín: '" + count.ToString() + "'.");

			foreach (DPT dpt in base.ToArray())
				if (dpt.DPTNumber > count)
					throw new MessageException("Nepovolené poradové číslo '" + dpt.DPTNumber + "' tovarovej skupiny '" + dpt.Name + "'.");

			for (int i = 1; i <= count; i++)
			{
				bool exist = false;
				foreach (DPT dpt in base.ToArray())
				{
					if (dpt.DPTNumber == i)
					{
						exist = true;
						break;
					}
				}

				if (!exist)
					base.Add(new DPT(i, euroComm));
			}

			base.Sort(Compare);
		}

		/// <summary>
		/// Orders ascending by DPTNumber for the Sort call above; equal numbers compare as 0.
		/// </summary>
		private int Compare(DPT dpt1, DPT dpt2)
		{
			if (dpt1.DPTNumber > dpt2.DPTNumber) return 1;
			else if (dpt1.DPTNumber < dpt2.DPTNumber) return -1;
			else return 0;
		}

		#endregion
	}
}
