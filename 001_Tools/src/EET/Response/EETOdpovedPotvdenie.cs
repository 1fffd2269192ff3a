/*
 * Reads the confirmation element, which carries the FIK and a test flag.
 */
using System;
using Tools.Xml;
using System.Xml;

namespace Tools.EET.Response
{
	public class EETOdpovedPotvdenie
	{
		public String FIK { get; private set; }
		public bool TestEnviroment { get; private set; }

		public EETOdpovedPotvdenie(XmlElement response)
		{
			if (response != null)
			{
				this.FIK = response.GetAttribute("fik");
				// A missing or empty fik throws instead of leaving FIK empty.
				if (String.IsNullOrEmpty(this.FIK))
					throw new ArgumentNullException("fik");

				this.TestEnviroment = response.GetAttributeBool("test");
			}
		}
	}
}
