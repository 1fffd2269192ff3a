namespace Tools.Windows.Forms
{
    /// <summary>
    /// PropertyGrid, ktory pre vybranu vlastnost zobrazi jej dynamicke kontextove menu (DynamicAttributeType.ContextMenuAttribute).
    /// </summary>
    public class PropertyGrid : System.Windows.Forms.PropertyGrid
    {
        protected override void OnSelectedGridItemChanged(System.Windows.Forms.SelectedGridItemChangedEventArgs e)
        {
            var descriptor = e.NewSelection == null ? null : e.NewSelection.PropertyDescriptor as Tools.ComponentModel.Design.DefaultPropertyDescriptor;
            ContextMenu = descriptor == null ? null : descriptor.ContextMenu;
            base.OnSelectedGridItemChanged(e);
        }
    }
}
