/*
 * Builds the Data element of a Trzba message from the values in EETTrzbaArgs, writing each one as
 * a text attribute of an element in the EETTrzba namespace. Dates and amounts are formatted with
 * the invariant culture, the required attributes are always written, and optional amounts appear
 * only when set.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Tools.EET.Data
{
	/// <summary>
	/// Element Data zpravy Trzba (udaje o trzbe).
	/// </summary>
	internal class EETTrzbaData
	{
		private readonly EETTrzba.EETTrzbaArgs args;

		public EETTrzbaData(EETTrzba.EETTrzbaArgs args)
		{
			this.args = args;
		}

		public string Dic { get { return args.Dic; } }
		public int OfficeId { get { return args.OfficeId; } }
		public string CashDeskId { get { return args.CashDeskId; } }
		public string PaperNo { get { return args.PaperNo; } }
		/// <summary>
		/// Seconds precision with the UTC offset, such as 14:05:09+01:00 after the date part;
		/// fractions of a second are dropped.
		/// </summary>
		public string PaperSuppliedDateStr { get { return args.PaperSuppliedDate.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture); } }
		public string PaperTotalPriceDphStr { get { return FormatAmount(args.PaperTotalPriceDph); } }

		private static string FormatAmount(decimal value)
		{
			// Two decimals with a point: 1234.5 gives "1234.50" and 7 gives "7.00".
			return value.ToString("0.00", CultureInfo.InvariantCulture);
		}

		private static void SetAmount(XmlElement element, string name, decimal? value)
		{
			// A null amount leaves the attribute out, while zero is still written as "0.00".
			if (value != null)
				element.SetAttribute(name, FormatAmount(value.Value));
		}

		public XmlElement GetXml()
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;

			XmlElement result = doc.CreateElement("Data", EETTrzba.EETTrzbaNamespace);
			// Missing required texts become empty attributes rather than absent ones; only
			// dic_poverujiciho is left out when empty.
			result.SetAttribute("dic_popl", Dic ?? "");
			if (!String.IsNullOrEmpty(args.DicOfDelegation))
				result.SetAttribute("dic_poverujiciho", args.DicOfDelegation);
			result.SetAttribute("id_provoz", OfficeId.ToString(CultureInfo.InvariantCulture));
			result.SetAttribute("id_pokl", CashDeskId ?? "");
			result.SetAttribute("porad_cis", PaperNo ?? "");
			result.SetAttribute("dat_trzby", PaperSuppliedDateStr);
			result.SetAttribute("celk_trzba", PaperTotalPriceDphStr);
			SetAmount(result, "zakl_nepodl_dph", args.PaperBaseTaxWithTaxExemtion);
			SetAmount(result, "zakl_dan1", args.PaperBaseTax1);
			SetAmount(result, "dan1", args.PaperTax1);
			SetAmount(result, "zakl_dan2", args.PaperBaseTax2);
			SetAmount(result, "dan2", args.PaperTax2);
			SetAmount(result, "zakl_dan3", args.PaperBaseTax3);
			SetAmount(result, "dan3", args.PaperTax3);
			SetAmount(result, "cest_sluz", args.TotalPriceInTravelAgencyDphMode);
			SetAmount(result, "pouzit_zboz1", args.PaperUsedGoodsTotalPriceTax1);
			SetAmount(result, "pouzit_zboz2", args.PaperUsedGoodsTotalPriceTax2);
			SetAmount(result, "pouzit_zboz3", args.PaperUsedGoodsTotalPriceTax3);
			SetAmount(result, "urceno_cerp_zuct", args.PaperTotalPriceForNextSettlement);
			SetAmount(result, "cerp_zuct", args.PaperTotalPriceIsSettlement);
			// rezim carries the numeric value of PaymentMode, not its name.
			result.SetAttribute("rezim", ((int)args.PaymentMode).ToString(CultureInfo.InvariantCulture));
			return result;
		}
	}
}
