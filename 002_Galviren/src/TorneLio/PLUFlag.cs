/*
 * COM dual interface over the flags of a PLU item, cloneable through ICloneable. Data, the raw
 * integer list, is hidden from COM, so COM clients use only the typed members. SaleOneItemOnly,
 * SaleUnderStock, DPH, SaleKind and PriceLimit also appear in DPTFlag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace TorneLio
{
    /// <summary>
    /// Inner Properties of PLU Item
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface PLUFlag : System.ICloneable
    {
        #region Properties

        [ComVisible(false)]
        List<Int32> Data { get; set; }

        Boolean DescriptivePLU { get; set; }

        Boolean SaleOneItemOnly { get; set; }

        Boolean PrintQuantityByReport { get; set; }

        Boolean SaleUnderStock { get; set; }

        Boolean FragmentaryQuantity { get; set; }

        Int32 UnitItem { get; set; }

        Int32 DPT { get; set; }

        Int32 DPH { get; set; }

        Int32 JoinPLU { get; set; }

        Int32 SaleKind { get; set; }

        Int32 PriceLimit { get; set; }

        Boolean ReturnableContainer { get; set; }

        #endregion

    }
}
