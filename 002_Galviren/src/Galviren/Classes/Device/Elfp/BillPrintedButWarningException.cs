/*
 * Marks a bill that was printed but produced a warning, with only the standard exception
 * constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Galviren.Classes.Device.Elfp
{
    [Serializable]
    public class BillPrintedButWarningException : Exception
    {
        public BillPrintedButWarningException()
            : base()
        {
        }

        public BillPrintedButWarningException(string message)
            : base(message)
        {
        }

        public BillPrintedButWarningException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor, needed for the [Serializable] type to be rebuilt from
        /// serialized data.
        /// </summary>
        protected BillPrintedButWarningException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
