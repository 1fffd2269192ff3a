using System;
using System.Runtime.InteropServices;

namespace TorneLio
{
    /// <summary>
    /// Version of communication protocol
    /// </summary>
    [Guid("BBA3256D-ECEC-3BD6-A37B-D49B9BE349EB")]
    internal enum ProtocolVersion
    {
        /// <summary>
        /// Version 409 cash regester ...
        /// </summary>
        Version409 = 409,
        /// <summary>
        /// Version 410 cash FP 500
        /// </summary>
        Version410 = 410
    }
}
