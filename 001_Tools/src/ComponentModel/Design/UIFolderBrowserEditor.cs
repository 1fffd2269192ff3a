using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Tools.ComponentModel.Design
{
    public class UIFolderBrowserEditor : UITypeEditor
    {
        /// <summary>
        /// The dialog is offered only for a writable property on a real instance, the same rule
        /// UIFilenameEditor uses.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            if ((context != null) && (context.Instance != null) && (!context.PropertyDescriptor.IsReadOnly))
            {
                return UITypeEditorEditStyle.Modal;
            }
            return UITypeEditorEditStyle.None;
        }
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The property's Description, if any, becomes the dialog's prompt text. The chosen
            // SelectedPath replaces the value only on OK; otherwise, or when context, provider or
            // instance is missing, the value passes through unchanged.
            if ((context != null) && (provider != null) && (context.Instance != null))
            {
                FolderBrowserDialog fileDialog = new FolderBrowserDialog();
                DescriptionAttribute description
                    = (DescriptionAttribute)context.PropertyDescriptor.Attributes[typeof(DescriptionAttribute)];
                if (description != null)
                {
                    fileDialog.Description = description.Description;
                }
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    value = fileDialog.SelectedPath;
                }
                fileDialog.Dispose();
            }
            return value;
        }
    }
}
