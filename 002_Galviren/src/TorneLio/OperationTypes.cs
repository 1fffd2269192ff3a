using System;
using System.Runtime.InteropServices;

namespace TorneLio
{
    /// <summary>
    /// Representuje Ciselnik informacii o informacich vraciajucich sa z pokladnice
    /// </summary>
    [ComVisible(false)]
    internal enum CashValueType
    {
        /// <summary>
        /// Bez definicie dlžky
        /// </summary>
        None = 0,
        /// <summary>
        /// textový reťazec v serbranom 
        /// referenčnom textovom formáte, uzavretý nulou.
        /// </summary>
        String = 1,
        /// <summary>
        ///  dvou-bytový zobrazený ako BCD (binarne kodovano desatinne) skodovany ako
        /// </summary>
        BCD = 2,
        /// <summary>
        /// dvě-bytový MSB first
        /// </summary>
        Word = 3,
        /// <summary>
        /// štyř-byový MSB first
        /// </summary>
        DWord = 4,
        /// <summary>
        /// Štyri-byový s fiskalnou poziciou MSB first
        /// </summary>
        Double = 5,
        /// <summary>
        /// Jeden-byovy
        /// </summary>
        Byte = 6,
        /// <summary>
        /// Jednobajtové pole, bity nastavené v poliach značia príznak
        /// </summary>
        Flag = 7
    }

    /// <summary>
    /// Typ sekundarnej meny
    /// </summary>
    [ComVisible(false)]
    public enum CurrencyCommand
    {
        /// <summary>
        /// Zakladná mena
        /// </summary>
        Basic = 0,
        /// <summary>
        /// Druhotná mena
        /// </summary>
        Second = 1,
        /// <summary>
        /// Žiadna iná mena
        /// </summary>
        None = 3
    }

    /// <summary>
    /// Online sale sub-commands sent inside the OnLine command.
    /// </summary>
    [ComVisible(false)]
    public enum CommandType
    {
        ///=pecí příkaz EC1_SaleByPLU
        SalePLU = 1,

        ///=pecí příkaz EC1_RefundByPLU
        RefundPLU = 2,

        ///=pecí příkaz EC1_ClosePaper
        EndSale = 3,

        ///=pecí příkaz EC1_CloseDoc
        EndOnLineComm = 4,

        ///=pecí příkaz EC1_Paid
        Paid = 5,

        ///=pecí příkaz EC1_Void
        StornoPLU = 6,

        ///=pecí příkaz predaj faktúry (posledný bajt balíka OnLine)
        SaleInvoice = 7
    }


}
