/*
 * Holds the outcome of a plain VAT check for COM clients: validity, trader name and address, the
 * checked code and number, and any exception. ExceptionType sorts the exception into a format
 * error or None and caches the answer.
 */
using System;
using System.Runtime.InteropServices;

namespace Tools.Sys.VATCheckOnline
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("Kelp.ToolsF.VATCheckResult")]
    public class VATCheckResult
    {
        public Boolean IsValid { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string CountryCode { get; set; }
        public string VATNumber { get; set; }
        public string VATNumberWithCountryCode
        {
            get { return string.Format("{0}{1}", CountryCode, VATNumber); }
        }
        public Boolean IsException { get; set; }
        CheckVATExceptionType? exceptionType;
        public CheckVATExceptionType ExceptionType
        { 
            get
            {
                // Computed on the first read and stored through the setter. Later changes to
                // Exception or IsException do not recompute it.
                if (exceptionType == null)
                {
                    if (IsException == false)
                        ExceptionType = CheckVATExceptionType.None;
                    else if (Exception == null)
                        ExceptionType = CheckVATExceptionType.None;
                    else if (Exception.GetType() == typeof(ArgumentNullException) || Exception.GetType() == typeof(FormatException))
                        ExceptionType = CheckVATExceptionType.FormatException;
                    else if (Exception.Message.ToUpper().IndexOf("INVALID_INPUT") >= 0)
                        ExceptionType = CheckVATExceptionType.FormatException;
                    else
                        ExceptionType = CheckVATExceptionType.None;
                }
                return (CheckVATExceptionType)exceptionType;

            }
            set
            {
                exceptionType = value;
            }
        }
        [ComVisible(false)]
        public Exception Exception { get; set; }
        public string ExceptionMessage { get { return Exception.Message; } }

        public override string ToString()
        {
            if (IsException == false)
            {
                if(IsValid == false)
                    return string.Format("{0} is invalid", VATNumberWithCountryCode);
                // Name and address are shown only for a valid number.
                return string.Format("{0} is valid, {1}, {2}", VATNumberWithCountryCode, Name, Address);
            }
            return string.Format("{0} - {1}", VATNumberWithCountryCode, ExceptionMessage);
        }
    }
}
