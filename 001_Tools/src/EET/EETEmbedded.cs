/*
 * Sends a sale message to the EET service over SOAP and turns the outcome into an EETResponse.
 * SendDataToEET wraps the message XML in a SOAP envelope signed with SHA-256 and the message's
 * certificate. It posts the envelope using the url, method and timeout given to the constructor,
 * then classifies the result as Information, Warning or Error. Transport failures, SOAP faults,
 * rejected answers and invalid response signatures are all reported through Error and MessageType.
 * TestEET builds a fixed verification sale and runs it through the same path.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using Tools.Soap;
using Tools.Xml;
using Tools.EET.Data;
using Tools.EET.Response;

namespace Tools.EET
{
	/// <summary>
	/// Result of one send. PKP, BKP, office and cash desk are filled even when sending fails, while
	/// FIK is set only for an accepted answer.
	/// </summary>
	public class EETResponse
	{
		public String FIK { get; set; }
		public String BKP { get; set; }
		public String PKP { get; set; }
		public int OfficeId { get; set; }
		public string CashDeskId { get; set; }
		public List<EETOdpovedVarovanie> Warnings { get; set; }
		public EEOdpovedChyba Error { get; set; }
		public TraceEventType MessageType { get; set; }
		public DateTime AnswerTime { get; set; }
		public bool IsTimeout { get; set; }
		public String DebugRequestData { get; set; }
		public String DebugResponseData { get; set; }
		public bool IsTestEnviroment { get; set; }
	}

	public class EETEmbedded
	{
		protected string EETServiceUrl { get; private set; }
		protected string EETServiceMethod { get; private set; }
		protected int EETServiceTimeout { get; private set; }
		protected bool EETDebugMode { get; private set; }

		/// <summary>
		/// Optional values for a test send. TestEET replaces null or non-positive values with
		/// defaults.
		/// </summary>
		public class EETTestArgs
		{
			internal const string DefaultTestDic = "CZ00000019";
			public X509Certificate2 Certificate { get; set; }
			public string Dic { get; set; }
			public int OfficeId { get; set; }
			public string CashDeskId { get; set; }
			public EETMod PaymentMode { get; set; }
		}

		public EETEmbedded(string serviceUrl, string serviceMethod, int timeout)
			: this(serviceUrl, serviceMethod, timeout, false)
		{
		}

		public EETEmbedded(string serviceUrl, string serviceMethod, int timeout, bool debugMode)
		{
			EETServiceUrl = serviceUrl;
			EETServiceMethod = serviceMethod;
			EETServiceTimeout = timeout;
			EETDebugMode = debugMode;
		}

		/// <summary>
		/// Builds a verification sale with TestMode and FirstSent on and a total of 10, all of it
		/// in the tax-exempt base. The receipt number is the current time formatted as
		/// yyyy-MM-dd-HH-mm-ss. A null DIC falls back to DefaultTestDic, an office id of 0 or below
		/// becomes 1, and a null cash desk becomes Pokl1.
		/// </summary>
		public EETResponse TestEET(EETTestArgs args)
		{
			#region ArgsCheck
			if (args == null)
				throw new ArgumentNullException("args");
			#endregion

			EETTrzba eetTrzba = new EETTrzba(new EETTrzba.EETTrzbaArgs()
			{
				TestMode = true,
				FirstSent = true,
				PaperTotalPriceDph = 10M,
				PaperBaseTaxWithTaxExemtion = 10M,
				PaperSuppliedDate = DateTime.Now,
				PaymentMode = args.PaymentMode,
				Certificate = args.Certificate,
				PaperNo = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"),
				Dic = args.Dic != null ? args.Dic : EETTestArgs.DefaultTestDic,
				OfficeId = args.OfficeId > 0 ? args.OfficeId : 1,
				CashDeskId = args.CashDeskId != null ? args.CashDeskId : "Pokl1"
			});
			return SendDataToEET(eetTrzba);
		}

		public EETResponse SendDataToEET(EETTrzba eetTrzba)
		{
			EETResponse result = new EETResponse();

			#region ArgsCheck
			if (eetTrzba == null)
				throw new ArgumentNullException("eetTrzba");
			#endregion

			// The codes are copied before sending so the caller has them even when the service
			// does not answer.
			result.BKP = eetTrzba.BKP;
			result.PKP = eetTrzba.PKP;
			result.OfficeId = eetTrzba.OfficeId;
			result.CashDeskId = eetTrzba.CashDeskId;

			var soapMessage = new SOAPMessage();
			soapMessage.SignAlgorithm = SignSoap.SignAlgorithm.SHA256;
			soapMessage.SetMessageBody(eetTrzba.GetXml());
			soapMessage.SetCertificate(eetTrzba.Certificate);

			SOAPWebRequest webRequest = new SOAPWebRequest(EETServiceUrl, EETServiceMethod, EETServiceTimeout, true);
			SOAPWebRequest.SOAPGetResponseResult webResult = webRequest.GetResponse(soapMessage);
			#region InitCheck
			// A null result is replaced by an empty one. That result has no ResultSOAP, so it
			// falls into the error branch.
			if (webResult == null)
				webResult = new SOAPWebRequest.SOAPGetResponseResult();
			#endregion

			if (EETDebugMode)
			{
				result.DebugRequestData = webResult.RequestData;
				result.DebugResponseData = webResult.ResponseRawData;
			}
			result.IsTimeout = webResult.IsTimeout;
			// Any exception, a missing envelope or body, or a SOAP fault counts as failure before
			// the body is parsed.
			if (webResult.ResultException != null ||
				webResult.ResultSOAP == null ||
				webResult.ResultSOAP.Body == null ||
				webResult.ResultSOAP.SOAPFault != null)
			{
				// The error text prefers the exception message, then a non-empty fault message,
				// then ResultMessage. It can stay null.
				String errorText = null;
				if (webResult.ResultException != null)
					errorText = webResult.ResultException.Message;
				else
					if (webResult.ResultSOAP != null && webResult.ResultSOAP.SOAPFault != null && !String.IsNullOrEmpty(webResult.ResultSOAP.SOAPFault.FaultMessage))
						errorText = webResult.ResultSOAP.SOAPFault.FaultMessage;
					else if (!String.IsNullOrEmpty(webResult.ResultMessage))
						errorText = webResult.ResultMessage;

				result.AnswerTime = DateTime.Now;
				// A timeout maps to TemporaryNotAvaible (-1); any other failure maps to
				// TechnicalIssueOrWrongData (8).
				result.Error = new EEOdpovedChyba(errorText, result.IsTimeout ? (int)EEOdpovedChyba.EETErrorType.TemporaryNotAvaible : (int)EEOdpovedChyba.EETErrorType.TechnicalIssueOrWrongData);
				result.MessageType = TraceEventType.Error;
			}
			else
			{
				// If a Potvrzeni element lacks fik, parsing throws and the exception leaves this
				// method.
				EETOdpoved eetOdpoved = new EETOdpoved(webResult.ResultSOAP.Body, eetTrzba);
				// This flag comes from the request's test mode, not from the response.
				result.IsTestEnviroment = eetOdpoved.TestEnviroment;
				if (eetOdpoved.CheckResponse())
				{
					result.FIK = eetOdpoved.Confirmation.FIK;
					result.AnswerTime = eetOdpoved.Header.MessageDate;
					result.MessageType = TraceEventType.Information;
					if (eetOdpoved.Warnings != null && eetOdpoved.Warnings.Count > 0)
					{
						result.Warnings = eetOdpoved.Warnings;
						result.MessageType = TraceEventType.Warning;
					}

					// Any signature state other than Valid turns even an accepted answer into an
					// Error with NotValidateSoapSign. FIK and any warnings stay set.
					if (webResult.SOAPSign != SOAPSignValidation.Valid)
					{
						result.MessageType = TraceEventType.Error;
						result.Error = new EEOdpovedChyba("", (int)EEOdpovedChyba.EETErrorType.NotValidateSoapSign);
					}
				}
				else
				{
					// The rejection time comes from dat_odmit when present; otherwise the local
					// current time is used.
					if (eetOdpoved.Header != null &&
						eetOdpoved.Header.MessageErrorDate != null)
						result.AnswerTime = eetOdpoved.Header.MessageErrorDate.Value;
					else
						result.AnswerTime = DateTime.Now;

					if (eetOdpoved.Error != null)
						result.Error = eetOdpoved.Error;
					else
						result.Error = new EEOdpovedChyba("", (int)EEOdpovedChyba.EETErrorType.TechnicalIssueOrWrongData);

					result.MessageType = TraceEventType.Error;
					// Error code 0 (TestEnviromentOk) on a test-mode request is reported as
					// Information instead of Error.
					if (eetOdpoved.Error != null &&
						eetOdpoved.Error.ErrorType == EEOdpovedChyba.EETErrorType.TestEnviromentOk &&
						result.IsTestEnviroment)
						result.MessageType = TraceEventType.Information;
				}
			}
			return result;
		}
	}
}
