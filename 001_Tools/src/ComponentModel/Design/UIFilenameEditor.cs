/*
 * A UITypeEditor that lets a PropertyGrid edit a string property as a file path through a modal
 * file dialog. Attributes nested here and placed on the edited property steer that dialog.
 * EditValue reads them from the context's PropertyDescriptor: SaveFileAttribute switches from an
 * open to a save dialog, FileDialogFilterAttribute sets Filter, and FileExtension sets DefaultExt.
 * The dialog's title is built from the property's DisplayName.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Tools.ComponentModel.Design
{
    public class UIFilenameEditor : UITypeEditor
    {
        [AttributeUsage(AttributeTargets.Property)]
        public class FileExtension : Attribute
        {
            private string extensions = "";
            public FileExtension(string extensions)
            {
                this.extensions = extensions;
            }
            public string Extensions
            {
                get { return extensions; }
                set { extensions = value; }
            }
        }
        public enum FileDialogType
        {
            LoadFileDialog = 0,
            SaveFileDialog = 1,
        }
        [AttributeUsage(AttributeTargets.Property)]
        public class FileDialogFilterAttribute : Attribute
        {
            // This is the filter that will be used for defining the set of filter names 
            // that will be displayed in the file dialog.
            private string _filter;

            public string Filter
            {
                get { return _filter; }
            }
            public FileDialogFilterAttribute(string filter)
            {
                _filter = filter;
            }
        }
        [AttributeUsage(AttributeTargets.Property)]
        public class SaveFileAttribute : Attribute
        {
            public SaveFileAttribute()
            {
            }

        }
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // The grid shows the dialog button only for a writable property on a real instance;
            // otherwise None means no editor is offered.
            if ((context != null) && (context.Instance != null) && (!context.PropertyDescriptor.IsReadOnly))
            {
                return UITypeEditorEditStyle.Modal;
            }
            return UITypeEditorEditStyle.None;
        }
        [RefreshProperties(RefreshProperties.All)]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a context, provider or instance, and also when the user cancels, the
            // incoming value is returned unchanged.
            if ((context != null) && (provider != null) && (context.Instance != null))
            {
                FileDialog fileDialog;
                if (context.PropertyDescriptor.Attributes[typeof(SaveFileAttribute)] == null)
                {
                    fileDialog = new OpenFileDialog();
                }
                else
                {
                    fileDialog = new SaveFileDialog();
                }
                fileDialog.Title = "Select " + context.PropertyDescriptor.DisplayName;
                // The cast requires the current value to be a string or null.
                fileDialog.FileName = (String)value;
                FileDialogFilterAttribute filterAttribute
                    = (FileDialogFilterAttribute)context.PropertyDescriptor.Attributes[typeof(FileDialogFilterAttribute)];
                if (filterAttribute != null)
                {
                    fileDialog.Filter = filterAttribute.Filter;
                }
                FileExtension fileExtension
                    = (FileExtension)context.PropertyDescriptor.Attributes[typeof(FileExtension)];
                if (fileExtension != null)
                {
                    // DefaultExt is taken as given; the dialog appends it when a typed file name
                    // has no extension.
                    fileDialog.DefaultExt = fileExtension.Extensions;
                }

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    value = fileDialog.FileName;
                }

                fileDialog.Dispose();
            }
            return value;
        }
    }
}
