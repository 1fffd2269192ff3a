/*
 * Describes an EET error, either parsed from a Chyba response element (kod attribute, text and
 * test flag) or created locally from a message and a code.
 */
using System;
using Tools.Xml;
using System.Xml;

namespace Tools.EET.Response
{
	public class EEOdpovedChyba
	{
		/// <summary>
		/// TestEnviromentOk and SuccessWithWarning share the value 0, so ErrorType cannot tell them
		/// apart.
		/// </summary>
		public enum EETErrorType
		{
			TemporaryNotAvaible = -1,
			TestEnviromentOk = 0,
			SuccessWithWarning = 0,
			WrongXmlEncode = 2,
			NotValidateXml = 3,
			NotValidateSoapSign = 4,
			NotValidBkpCode = 5,
			WrongDIC = 6,
			MessageSizeOverflow = 7,
			TechnicalIssueOrWrongData = 8
		}

		public int Code { get; set; }
		public string Text { get; set; }
		public bool TestEnviroment { get; set; }

		public EETErrorType ErrorType
		{
			get
			{
				// Any int can be cast, so a code outside the enum, such as 1, gives an unnamed
				// value rather than an error.
				return (EETErrorType)Code;
			}
		}

		public EEOdpovedChyba(XmlElement response)
		{
			if (response != null)
			{
				// When GetAttributeInt yields null the code becomes 0, the same value as
				// TestEnviromentOk.
				this.Code = response.GetAttributeInt("kod") ?? default(int);
				this.Text = response.InnerText;
				this.TestEnviroment = response.GetAttributeBool("test");
			}
		}

		public EEOdpovedChyba(String msg, int code)
		{
			this.Code = code;
			this.Text = msg;
		}
	}
}
