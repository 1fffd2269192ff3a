/*
 * Defines the FiskalPRO settings for link type, device mode, protocol and sale mode, labelled
 * through LocalizedDescription.
 */
using System.Runtime.InteropServices;
namespace Galviren.Classes.Device.FiskalPRO
{
    [ComVisible(false)]
    public enum CommunicationType
    {
        /// <summary>
        /// The member named RS232 carries the FPro_CommTypeUSB label. It is zero, so an unset
        /// CommunicationType is RS232.
        /// </summary>
        [LocalizedDescription("FPro_CommTypeUSB")]
        RS232 = 0,

        [LocalizedDescription("FPro_CommTypeTCP")]
        TCPIP = 1
    }

    [ComVisible(false)]
    public enum FiskalPROMode
    {
        /// <summary>
        /// Unknow is the zero value and the only mode here without a description attribute.
        /// </summary>
        Unknow = 0,

        [LocalizedDescription("FPro_DeviceModeECRDesc")]
        ECR = 1,

        [LocalizedDescription("FPro_DeviceModeFPDesc")]
        FP = 2,

        [LocalizedDescription("FPro_DeviceModePTDesc")]
        PT = 3
    }

    [ComVisible(false)]
    public enum FiskalPROProtocol
    {
        [LocalizedDescription("FPro_ProtocolUnknowDesc")]
        Unknow = 0,

        [LocalizedDescription("FPro_ProtocolNativeDesc")]
        Native = 1,

        [LocalizedDescription("FPro_ProtocolEPSONDesc")]
        EPSON = 2
    }

    [ComVisible(false)]
    public enum FiskalPROSaleMode
    {
        /// <summary>
        /// There is no zero member, so default(FiskalPROSaleMode) names neither mode.
        /// </summary>
        [LocalizedDescription("FPro_FPFiscal")]
        Fiscal = 1,

        [LocalizedDescription("FPro_FPNonFiscal")]
        NoFiscal = 2
    }

}
