/*
 * Exposes two read-only counters that the inherited GetInt decodes on each access from the integer
 * list held in Data, at positions 0 and 2.
 */
using System;
using System.Collections.Generic;

namespace TorneLio
{
    [System.Runtime.InteropServices.ProgId("Kelp.Galviren.TorneLioRegister.CashFiscalInfo")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    [System.Runtime.InteropServices.Guid("ad62dcae-3a32-47a9-97a3-b6a5d91a6fb4")]
    public class CashFiscalInfo : FlagBase
    {
        public CashFiscalInfo(List<int> data)
        {
            // The list is kept by reference, so later changes to it show through both getters.
            this.Data = data;
        }

        public int LastDayReportNo
        {
            get { return this.GetInt(0, 2); }
        }

        public int LastBillNo
        {
            get { return this.GetInt(2, 2); }
        }

    }
}
