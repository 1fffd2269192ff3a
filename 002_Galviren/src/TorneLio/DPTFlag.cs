/*
 * COM dual interface for DPT flags. Data, the raw integer list, is hidden from COM, while the
 * typed properties expose single settings to COM clients.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TorneLio
{
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface DPTFlag
    {
		#region Properties

        [ComVisible(false)]
        List<Int32> Data { get; set; }

        Int32 DPH { get; set; }

        Boolean SaleUnderStock { get; set; }

        Boolean SaleOneItemOnly { get; set; }

        Int32 SaleKind { get; set; }

        Int32 PriceLimit { get; set; }

        #endregion
    }
}
