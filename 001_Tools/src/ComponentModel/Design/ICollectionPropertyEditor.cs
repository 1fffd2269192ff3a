using System.Drawing;
using System.Windows.Forms;

namespace Tools.ComponentModel.Design
{
    /// <summary>
    /// Kolekcia upravovana v CollectionPropertyEditor.
    /// </summary>
    public interface ICollectionPropertyEditor
    {
        string FormText { get; }
        Icon FormIcon { get; }
        bool IsFormIcon { get; }
        /// <summary>Kopia kolekcie, ktoru editor upravuje; povodna sa zmeni az po potvrdeni.</summary>
        object Copy();
        /// <summary>Skontroluje a prevezme upravenu kopiu; false ponecha editor otvoreny.</summary>
        bool ControlNewValue(object newValue);
        bool CanAddItem { get; }
        bool CanRemoveItem { get; }
        /// <summary>Vytvori novu polozku a prida ju do kolekcie.</summary>
        object AddNewItem();
        void DeleteItem(object item);
        void PropertyValueChanged(object o, PropertyValueChangedEventArgs e);
        CollectionPropertyEditorControl CollectionPropertyEditor { get; set; }
    }

    public interface ICollectionPropertyEditorEx
    {
        string ExpandableString { get; set; }
        void OnInitForm(CollectionPropertyEditorControl form);
    }

    public interface ICollectionPropertyEditorItem
    {
        CollectionPropertyEditorControl CollectionPropertyEditor { get; set; }
    }
}
