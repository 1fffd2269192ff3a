/*
 * An ExpandableObject with a single Name string, which ToString returns (null until set), so text
 * matching such as DefaultPropertyDescriptor.SetValue's list lookup compares items by name.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Tools.ComponentModel.Design
{
    [Serializable]
    public class ExpandableComboBoxItem : ExpandableObject
    {
        public ExpandableComboBoxItem()
        {
        }

        [DisplayName("Názov")]
        [Description("Názov.")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public override String ToString()
        {
            return name;
        }

        private string name;
    }
}
