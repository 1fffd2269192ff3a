/*
 * Edits a collection in a modal dialog: the form passes the value, or for an
 * ICollectionPropertyEditor its Copy, to CollectionPropertyEditorControl, which lists the items
 * and shows the selected one in a property grid. Adding, removing and grid edits go to the
 * collection's ICollectionPropertyEditor methods when it has them, otherwise straight to its
 * IList, and each add or remove ends in RefreshItems. On OK the original editor must accept the
 * edited copy through ControlNewValue before the dialog closes with the result in Tag.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tools.ComponentModel.Design
{
    /// <summary>
    /// Zoznam poloziek kolekcie s tlacidlami Pridať/Odobrať a mriezkou vlastnosti vybranej polozky.
    /// </summary>
    public class CollectionPropertyEditorControl : UserControl
    {
        private readonly ListBox lstItems = new ListBox();
        /// <summary>
        /// Exposed through PropertyGrid, so a collection that receives this control in OnInitForm
        /// can configure the grid.
        /// </summary>
        private readonly System.Windows.Forms.PropertyGrid prgItem = new Tools.Windows.Forms.PropertyGrid();
        private readonly Button btnAdd = new Button();
        private readonly Button btnRemove = new Button();

        public CollectionPropertyEditorControl(object value)
        {
            Value = value;
            lstItems.SetBounds(3, 3, 200, 300);
            lstItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            // A change of selection is what puts an item into the grid; RefreshItems relies on
            // this event when it sets the selection.
            lstItems.SelectedIndexChanged += (s, e) => SelectItem(lstItems.SelectedItem);
            btnAdd.SetBounds(3, 308, 97, 25);
            btnAdd.Anchor = btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnAdd.Text = "Pridať";
            btnAdd.Click += (s, e) => AddItem();
            btnRemove.SetBounds(106, 308, 97, 25);
            btnRemove.Text = "Odobrať";
            btnRemove.Click += (s, e) => RemoveItem();
            prgItem.SetBounds(209, 3, 300, 330);
            prgItem.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            prgItem.PropertyValueChanged += prgItem_PropertyValueChanged;
            Size = new Size(512, 336);
            Controls.AddRange(new Control[] { lstItems, btnAdd, btnRemove, prgItem });

            // These hooks run before the first RefreshItems, so the collection can adjust the
            // control before its items are listed.
            ICollectionPropertyEditor editor = value as ICollectionPropertyEditor;
            if (editor != null)
            {
                editor.CollectionPropertyEditor = this;
                btnAdd.Enabled = editor.CanAddItem;
                btnRemove.Enabled = editor.CanRemoveItem;
            }
            if (value is ICollectionPropertyEditorEx)
                ((ICollectionPropertyEditorEx)value).OnInitForm(this);
            RefreshItems(null);
        }

        /// <summary>Upravovana kolekcia.</summary>
        public object Value { get; private set; }

        public System.Windows.Forms.PropertyGrid PropertyGrid { get { return prgItem; } }

        public void RefreshItems(object select)
        {
            lstItems.BeginUpdate();
            lstItems.Items.Clear();
            if (Value is IEnumerable)
                foreach (object item in (IEnumerable)Value)
                {
                    if (item is ICollectionPropertyEditorItem)
                        ((ICollectionPropertyEditorItem)item).CollectionPropertyEditor = this;
                    lstItems.Items.Add(item);
                }
            lstItems.EndUpdate();
            // Selects select, or the first item when select is null; an empty list, or a select
            // that is not in the list, leaves no selection, so the grid is cleared explicitly.
            // E.g. after adding X, RefreshItems(X) lists everything and shows X in the grid.
            lstItems.SelectedItem = select ?? (lstItems.Items.Count > 0 ? lstItems.Items[0] : null);
            if (lstItems.SelectedItem == null)
                SelectItem(null);
        }

        private void SelectItem(object item)
        {
            // The item gets the grid and refreshes its runtime attributes before it becomes
            // SelectedObject, so the grid shows them already updated.
            if (item is IDynamicAttributeManager)
            {
                ((IDynamicAttributeManager)item).PropertyGrid = prgItem;
                ((IDynamicAttributeManager)item).Refresh();
            }
            prgItem.SelectedObject = item;
        }

        private void AddItem()
        {
            object item = null;
            if (Value is ICollectionPropertyEditor)
                item = ((ICollectionPropertyEditor)Value).AddNewItem();
            else if (Value is IList)
            {
                Type type = Value.GetType();
                // The item type is the array element type or the first generic argument, else
                // object: for List<Point> it is Point. Activator.CreateInstance then needs a
                // public parameterless constructor or a value type.
                Type itemType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object));
                item = Activator.CreateInstance(itemType);
                ((IList)Value).Add(item);
            }
            // A null item, whether AddNewItem returned it or Value has neither interface, makes
            // the refresh select the first item instead.
            RefreshItems(item);
        }

        private void RemoveItem()
        {
            object item = lstItems.SelectedItem;
            if (item == null)
                return;
            if (Value is ICollectionPropertyEditor)
                ((ICollectionPropertyEditor)Value).DeleteItem(item);
            else if (Value is IList)
                ((IList)Value).Remove(item);
            RefreshItems(null);
        }

        /// <summary>
        /// Runs after each edit in the grid: the collection is told first, then the selected entry
        /// is assigned to itself so the ListBox redraws its text, which may have changed with the
        /// edited property.
        /// </summary>
        private void prgItem_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (Value is ICollectionPropertyEditor)
                ((ICollectionPropertyEditor)Value).PropertyValueChanged(s, e);
            int index = lstItems.SelectedIndex;
            if (index >= 0)
                lstItems.Items[index] = lstItems.Items[index];
        }
    }

    /// <summary>
    /// Modalny editor kolekcie. Upravuje kopiu (ICollectionPropertyEditor.Copy); po OK je vysledok v Tag.
    /// </summary>
    public class CollectionPropertyEditor : Form
    {
        private readonly object originalValue;
        private readonly CollectionPropertyEditorControl editorControl;

        public CollectionPropertyEditor(object value, ITypeDescriptorContext context, IServiceProvider provider)
        {
            originalValue = value;
            ICollectionPropertyEditor editor = value as ICollectionPropertyEditor;
            // Only an ICollectionPropertyEditor is edited on a copy; any other value is passed as
            // is, so adding or removing items changes the caller's own collection at once.
            editorControl = new CollectionPropertyEditorControl(editor != null ? editor.Copy() : value);
            editorControl.Dock = DockStyle.Fill;

            Button btnOk = new Button() { Text = "OK", Dock = DockStyle.Right };
            // Cancel closes the dialog through its DialogResult alone, while OK has none and
            // closes only when btnOk_Click sets it.
            Button btnCancel = new Button() { Text = "Zrušiť", Dock = DockStyle.Right, DialogResult = DialogResult.Cancel };
            btnOk.Click += btnOk_Click;
            Panel pnlButtons = new Panel() { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(3) };
            pnlButtons.Controls.AddRange(new Control[] { btnOk, btnCancel });
            Controls.Add(editorControl);
            Controls.Add(pnlButtons);

            // The title comes from the editor's FormText if it is not empty, then the edited
            // property's display name, then "Kolekcia".
            Text = editor != null && !string.IsNullOrEmpty(editor.FormText) ? editor.FormText
                : (context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : "Kolekcia");
            if (editor != null && editor.IsFormIcon)
                Icon = editor.FormIcon;
            else
                ShowIcon = false;
            ClientSize = new Size(520, 372);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            ICollectionPropertyEditor editor = originalValue as ICollectionPropertyEditor;
            // A false answer from ControlNewValue returns without setting DialogResult, so the
            // dialog stays open. For an ICollectionPropertyEditor, Tag gets the original object,
            // which by its interface takes over the edited copy; otherwise Tag gets the edited
            // value itself.
            if (editor != null && !editor.ControlNewValue(editorControl.Value))
                return;
            Tag = editor != null ? originalValue : editorControl.Value;
            DialogResult = DialogResult.OK;
        }
    }
}
