/*
 * An exception type exposed to COM through a fixed ProgId, Guid and dual class interface, whose
 * three read-only properties report message, stack trace and source. Each property prefers the
 * inner exception's value, falls back to this exception's own, and returns a fixed placeholder
 * string when the chosen value is null.
 */
using System;
using System.Runtime.InteropServices;

namespace TorneLio {
    [ProgId("Example.Sample.TorneLioRegister.Exception")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("BE923845-F27A-33BB-A509-6C896F798193")]
    public class CashException : Exception {
        public CashException() {
        }

        internal CashException(string message) : base(message) {
        }

        /// <summary>
        /// The inner exception's message becomes this exception's message, and a null argument
        /// throws NullReferenceException before the base constructor runs.
        /// </summary>
        internal CashException(Exception innerException) : base(innerException.Message, innerException) {
        }

        internal CashException(string message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// An inner exception wins even when this one has its own message: an outer "outer"
        /// wrapping an inner "disk" returns "disk".
        /// </summary>
        public string InnerMessage {
            get {
                if (this.InnerException != null) {
                    if (this.InnerException.Message != null) {
                        return this.InnerException.Message;
                    }

                    return "InnerMessage null";
                }
                if (this.Message != null) {
                    return this.Message;
                }

                return "Message null";
            }
        }

        /// <summary>
        /// An exception's StackTrace stays null until it is thrown, so wrapping an exception that
        /// was never thrown yields "InnerStackTrace null".
        /// </summary>
        public string InnerStackTrace {
            get {
                if (this.InnerException != null) {
                    if (this.InnerException.StackTrace != null) {
                        return this.InnerException.StackTrace;
                    }

                    return "InnerStackTrace null";
                }
                if (this.StackTrace != null) {
                    return this.StackTrace;
                }

                return "StackTrace null";
            }
        }

        public string InnerSource {
            get {
                if (this.InnerException != null) {
                    if (this.InnerException.Source != null) {
                        return this.InnerException.Source;
                    }

                    return "InnerSource null";
                }
                if (this.Source != null) {
                    return this.Source;
                }

                return "Source null";
            }
        }
    }
}
