/*
 * Holds the list of bill item formats and lets a collection property editor add, remove, copy and
 * replace them. `Clone` and `Copy` produce a new list whose items are each cloned.
 * `ControlNewValue` swaps in the edited items, and `ExpandableString` gives the collapsed summary
 * showing how many formats exist.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Tools.Collections;
using Tools.ComponentModel.Design;

namespace Galviren.Classes.Device.Elfp
{
    [ComVisible(false)]
    public class BillItemFormats : System.Collections.Generic.List<BillItemFormat>, System.ICloneable, ICollectionPropertyEditorEx, ICollectionPropertyEditor
    {
        #region ICloneable Members

        public object Clone()
        {
            // The new list holds a clone of each item, so changing an item in the copy does not
            // touch the original item. Fields that hold references are still shared, because each
            // item is cloned memberwise.
            var clone = new BillItemFormats();
            foreach (var item in this)
            {
                clone.Add(item.Clone() as BillItemFormat);
            }
            return clone;
        }

        #endregion

        #region ICollectionPropertyEditor Members

        public string FormText
        {
            get { return ""; }
        }

        public System.Drawing.Icon FormIcon
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public bool IsFormIcon
        {
            get
            {
                return false;
            }
        }

        public object Copy()
        {
            return Clone();
        }

        public bool ControlNewValue(object newValue)
        {
            // Throws `InvalidCastException` if the editor passes anything other than a
            // `BillItemFormats`.
            var items = (BillItemFormats)newValue;

            // Replaces the whole contents with the edited list's item objects themselves, not
            // copies, and always reports success.
            this.Clear();
            this.AddRange(items);
            return true;
        }

        #endregion

        #region ICollectionPropertyEditorItem Members

        public bool CanAddItem
        {
            get { return true; }
        }

        public bool CanRemoveItem
        {
            get { return true; }
        }

        public object AddNewItem()
        {
            // A new item starts with `TextNo` 1. It is added to this list and also returned, so
            // the editor can select it.
            var item = new BillItemFormat();
            base.Add(item);
            return item;
        }

        public void DeleteItem(object item)
        {
            // Null or other types fail the type test and are ignored. `Remove` drops only the
            // first matching entry, matched by reference, since `BillItemFormat` does not override
            // `Equals`.
            if (item is BillItemFormat)
                base.Remove(item as BillItemFormat);
        }

        public void PropertyValueChanged(object o, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
        }

        private CollectionPropertyEditorControl collectionPropertyEditor;
        [XmlIgnore()]
        [System.ComponentModel.Browsable(false)]
        public CollectionPropertyEditorControl CollectionPropertyEditor
        {
            get
            {
                return this.collectionPropertyEditor;
            }
            set
            {
                this.collectionPropertyEditor = value;
            }
        }

        #endregion

        #region ICollectionPropertyEditorEx Members

        public void OnInitForm(CollectionPropertyEditorControl form)
        {
        }

        [XmlIgnore()]
        [System.ComponentModel.Browsable(false)]
        public string ExpandableString
        {
            get
            {
                // Includes the current item count; for example, three formats show the number 3.
                // Writes are discarded.
                return string.Format("Formát dokladov (nastavených {0})", this.Count);
            }
            set
            {
            }
        }

        #endregion
    }
}
