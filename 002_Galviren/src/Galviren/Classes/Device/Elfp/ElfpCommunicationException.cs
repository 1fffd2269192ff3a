/*
 * Defines the exception for Elfp communication failures, built on MessageException. Each
 * constructor hands its arguments unchanged to the matching base constructor, and an extra
 * ErrorCode can be attached.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace Galviren.Classes.Device.Elfp
{
  [Serializable]
  public class ElfpCommunicationException : MessageException
  {
    public ElfpCommunicationException() : base() { }
    public ElfpCommunicationException(string message) : base(message) { }
    public ElfpCommunicationException(string message , TraceEventType eventType) : base(message, eventType) { }
    public ElfpCommunicationException(string message, Exception inner) : base(message, inner) { }
    protected ElfpCommunicationException(
      SerializationInfo info,
      StreamingContext context) : base(info, context) { }

    /// <summary>
    /// No constructor sets this, so it stays 0 until a caller assigns it.
    /// </summary>
    public int ErrorCode { get; set; }
  }
}
