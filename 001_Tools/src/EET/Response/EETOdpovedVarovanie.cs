/*
 * Holds one warning from the answer as its kod_varov code and its text.
 */
using System.Xml;
using Tools.Xml;

namespace Tools.EET.Response
{
	public class EETOdpovedVarovanie
	{
		/// <summary>
		/// Values 1 to 5 name known warning codes. Code stays an int, so other codes are kept
		/// exactly as received.
		/// </summary>
		public enum EETWarningType
		{
			None = 0,
			SupplierDicnotPassed = 1,
			ErrorDicOfDelegation = 2,
			ErrorPkpCode = 3,
			ErorDateOfSuppliedIsNew = 4,
			ErrorDateOfSuppliedIsOld = 5
		}

		public int Code { get; set; }
		public string Text { get; set; }

		public EETOdpovedVarovanie(XmlElement response)
		{
			if (response != null)
			{
				// A missing code gives 0, which matches None.
				this.Code = response.GetAttributeInt("kod_varov") ?? default(int);
				this.Text = response.InnerText;
			}
		}
	}
}
