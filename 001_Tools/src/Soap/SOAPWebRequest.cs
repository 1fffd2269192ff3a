/*
 * Posts a SOAP message over HTTP or HTTPS and returns everything about the exchange in a
 * SOAPGetResponseResult instead of throwing. The constructor fixes the endpoint, the action, the
 * timeout and whether the reply signature is checked. GetResponse serializes the message to UTF-8
 * and sends it, then reads the reply body even when the server answered with an error status. It
 * parses that body as SOAP and can check its XML-DSig signature through SignSoap.Validate. A
 * failure at any step keeps the fields filled so far and records the exception and its message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Tools.Soap
{
	/// <summary>
	/// Odosle SOAP spravu metodou POST (HTTP alebo HTTPS) a vrati rozlozenu odpoved.
	/// </summary>
	public class SOAPWebRequest
	{
		/// <summary>
		/// Outcome of one call. After a failing step, ResultSOAP stays null and SOAPSign keeps its
		/// default NotSigned, so check ResultException before using them.
		/// </summary>
		public class SOAPGetResponseResult
		{
			public string RequestData { get; set; }
			public string ResponseRawData { get; set; }
			public bool IsTimeout { get; set; }
			public Exception ResultException { get; set; }
			public string ResultMessage { get; set; }
			public SOAPSignValidation SOAPSign { get; set; }
			public SOAPMessage ResultSOAP { get; set; }
		}

		public string Url { get; private set; }
		public string Method { get; private set; }
		/// <summary>Casovy limit v milisekundach.</summary>
		public int Timeout { get; private set; }
		/// <summary>Overit podpis odpovede.</summary>
		public bool ValidateSign { get; private set; }

		public SOAPWebRequest(string url, string method, int timeout, bool validateSign)
		{
			Url = url;
			Method = method;
			Timeout = timeout;
			ValidateSign = validateSign;
		}

		public SOAPGetResponseResult GetResponse(SOAPMessage message)
		{
			SOAPGetResponseResult result = new SOAPGetResponseResult();
			try
			{
				result.RequestData = message.GetXml().OuterXml;
				// UTF8Encoding(false) writes no byte order mark, so ContentLength counts exactly
				// the XML bytes that the header declares as utf-8.
				byte[] data = new UTF8Encoding(false).GetBytes(result.RequestData);

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
				request.Method = "POST";
				request.ContentType = "text/xml; charset=utf-8";
				// The header value is Method in double quotes; for example, Method checkVat gives
				// "checkVat".
				request.Headers.Add("SOAPAction", "\"" + Method + "\"");
				// A zero or negative Timeout keeps the HttpWebRequest defaults. A positive value
				// limits both the wait for the response and each stream read or write.
				if (Timeout > 0)
					request.Timeout = request.ReadWriteTimeout = Timeout;
				// ContentLength must be set before GetRequestStream, because the length is sent
				// before the body.
				request.ContentLength = data.Length;
				using (Stream stream = request.GetRequestStream())
					stream.Write(data, 0, data.Length);

				HttpWebResponse response;
				try
				{
					response = (HttpWebResponse)request.GetResponse();
				}
				catch (WebException ex) when (ex.Response != null)
				{
					// HTTP 500 so SOAP Fault v tele sa spracuje ako bezna odpoved.
					response = (HttpWebResponse)ex.Response;
				}
				using (response)
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					// The status line, for example 500 Internal Server Error, is kept even when
					// the body holds a SOAP fault.
					result.ResultMessage = ((int)response.StatusCode) + " " + response.StatusDescription;
					result.ResponseRawData = reader.ReadToEnd();
				}

				// If parsing fails, the general catch records the error and ResponseRawData is
				// already filled for diagnosis.
				result.ResultSOAP = SOAPMessage.Parse(result.ResponseRawData);
				result.SOAPSign = ValidateSign ? SignSoap.Validate(result.ResultSOAP.Document) : SOAPSignValidation.NotSigned;
			}
			catch (WebException ex)
			{
				// This catch gets WebExceptions that carry no response, for example a timeout or a
				// failed connection, and any thrown while writing the request. A timeout is
				// flagged separately in IsTimeout.
				result.IsTimeout = ex.Status == WebExceptionStatus.Timeout;
				result.ResultException = ex;
				result.ResultMessage = ex.Message;
			}
			catch (Exception ex)
			{
				result.ResultException = ex;
				result.ResultMessage = ex.Message;
			}
			return result;
		}
	}
}
