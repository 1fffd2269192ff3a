/*
 * Describes how one kind of bill text is formatted: which text group it applies to, which header
 * or footer line (when relevant) and which template text number to use. The property attributes
 * set labels, order and visibility for a property grid. `Refresh` uses the
 * `DynamicAttributeManager` to show `LineNo` only for header and trailer destinations. `TextNo` is
 * clamped on every write, including writes that arrive through `FontAttribute`.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using Tools.ComponentModel.Design;
using Tools.Collections;

namespace Galviren.Classes.Device.Elfp
{
    [ComVisible(false)]
    public class BillItemFormat : ExpandableObject, IDynamicAttributeManager, ICollectionPropertyEditorItem, ICloneable
    {
        private const string CategoryBasic = "1. Základné";

        private FontAttributeGroup destination;
        private int lineNo;

        /// <summary>
        /// Default template text number for a new item.
        /// </summary>
        private int textNo = 1;

        /// <summary>
        /// Initialized here, before the constructor body runs, because the constructor calls
        /// `Refresh` and `Refresh` needs this manager.
        /// </summary>
        private DynamicAttributeManager dynamicAttributeManager = new DynamicAttributeManager();



        public BillItemFormat()
        {
            // Applies the `LineNo` visibility rule for the default `Destination`.
            Refresh();
        }

        #region MAIN

        [DisplayName("Typ textu")]
        [OrderPropertyAttribute(110)]
        [Description("Na ktorý text sa tento formát definuje.")]
        [Category(CategoryBasic)]
        [Browsable(true)]
        public FontAttributeGroup Destination
        {
            set { this.destination = value; }
            get { return this.destination; }
        }

        [DisplayName("Číslo riadku")]
        [OrderPropertyAttribute(115)]
        [Description("Číslo riadku hlavičky/päty dokladu.")]
        [Category(CategoryBasic)]
        [Browsable(true)]
        public int LineNo
        {
            set { lineNo = value; }
            get { return lineNo; }
        }

        [DisplayName("Číslo textu")]
        [OrderPropertyAttribute(120)]
        [Description("Číslo textu z predlohy. Predlohu môžete vytlačiť v konfigurácii.")]
        [Category(CategoryBasic)]
        [Browsable(true)]
        public int TextNo
        {
            set
            {
                // Values outside 0..63 are stored as 0, not rejected; for example, 64 or -1 both
                // become 0.
                if (value < 0 || value > 63)
                    value = 0;
                this.textNo = value;
            }
            get { return this.textNo; }
        }

        [XmlIgnore()]
        [Browsable(false)]
        public FontAttribute FontAttribute
        {
            // Goes through the `TextNo` setter, so the same 0..63 clamp applies.
            set { TextNo = value.FontAttDefNo; }
            // Builds a new `FontAttribute` on each read, so changes to the returned object are not
            // kept. Only `TextNo` is serialized.
            get { return new FontAttribute(TextNo); }
        }

        public override string ToString()
        {
            string ret = EnumTypeConverter.GetDescription(Destination);

            // The line number appears only where it applies. For example, a header with `LineNo` 2
            // and `TextNo` 5 gives the group description followed by " (2) = text 5".
            if (Destination == FontAttributeGroup.FP_FAG_HEADER ||
                Destination == FontAttributeGroup.FP_FAG_TRAILER)
                ret += string.Format(" ({0})", LineNo);

            ret += string.Format(" = text {0}", TextNo);
            return ret;
        }

        #endregion

        #region IDynamicAttributeManager Members

        [Browsable(false)]
        [XmlIgnore()]
        public DynamicAttributeManager DynamicAttributeManager
        {
            get
            {
                return this.dynamicAttributeManager;
            }
            set
            {
                this.dynamicAttributeManager = value;
            }
        }

        private PropertyGrid propertyGrid;

        [Browsable(false)]
        [XmlIgnore()]
        public PropertyGrid PropertyGrid
        {
            get
            {
                return this.propertyGrid;
            }
            set
            {
                this.propertyGrid = value;
            }
        }

        /// <summary>
        /// Marks `LineNo` browsable only for header or trailer destinations. The `Destination`
        /// setter does not call this, so the visibility changes only when `Refresh` runs again.
        /// </summary>
        public void Refresh()
        {
            DynamicAttributeManager.SetAttribute(DynamicAttributeType.Browsable, this, "LineNo",
                Destination == FontAttributeGroup.FP_FAG_HEADER ||
                Destination == FontAttributeGroup.FP_FAG_TRAILER);
        }

        #endregion

        #region ICloneable Members

        public object Clone()
        {
            // Copies field references, so the clone shares the same `DynamicAttributeManager`,
            // `PropertyGrid` and editor control with the original.
            return this.MemberwiseClone();
        }

        #endregion

        #region ICollectionPropertyEditorItem Members

        private CollectionPropertyEditorControl collectionPropertyEditor;
        [XmlIgnore()]
        [Browsable(false)]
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
    }
}
