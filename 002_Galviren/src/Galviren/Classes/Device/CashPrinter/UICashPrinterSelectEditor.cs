/*
 * Property-grid helpers for a printer-name setting. The editor lets the user pick a printer from
 * the system print dialog, and the converter shows a resource text when no name is set.
 */
using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using Galviren;

namespace Galviren.Classes.Device.CashPrinter
{
    [ComVisible(false)]
    public class UICashPrinterSelectEditor : CollectionEditor
    {
        public UICashPrinterSelectEditor(Type type) : base(type) { }

        /// <summary>
        /// Returns the printer name chosen in the dialog. On any result other than OK, the previous
        /// value comes back unchanged, so cancelling keeps the setting.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            PrintDialog dlg = new PrintDialog();
            dlg.AllowSomePages = false;
            dlg.UseEXDialog = true;
            dlg.Document = new PrintDocument();
            if (dlg.ShowDialog() == DialogResult.OK)
                return dlg.PrinterSettings.PrinterName;
            return value;
        }
    }

    public class UICashPrinterConvertor : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return true;
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Null, empty or whitespace-only values are shown as the "not set" resource text.
            // Anything else is returned as the object itself, not converted to destinationType.
            if (value != null && !string.IsNullOrWhiteSpace(value.ToStringOrDefault()))
            {
                return value;
            }
            else
            {
                return Properties.Resources.CashPrinter_PrinterNameNotSet;
            }
        }
    }
}
