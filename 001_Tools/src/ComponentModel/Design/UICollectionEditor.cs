/*
 * Replaces the standard collection editor dialog with a CollectionPropertyEditor form: EditValue
 * opens that form modally and returns its Tag when the form closes with OK, and the other
 * overrides only pass through to CollectionEditor.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
/// <summary>
/// User defined collection editor.
/// </summary>
namespace Tools.ComponentModel.Design
{
	public class UICollectionEditor : CollectionEditor
	{

		public UICollectionEditor(Type type) : base(type)
		{			
		
		}



		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			CollectionPropertyEditor cpe = new CollectionPropertyEditor(value,context,provider);
			cpe.ShowDialog();
			// Any other result, including Cancel, returns the value passed in unchanged.
			if(cpe.DialogResult == DialogResult.OK)
				value =cpe.Tag;
			return value ;
		}

		protected override void CancelChanges()
		{
			base.CancelChanges ();
		}

		protected override object[] GetItems(object editValue)
		{
			return base.GetItems (editValue);
		}

		protected override IList GetObjectsFromInstance(object instance)
		{
			return base.GetObjectsFromInstance (instance);
		}
	}

}
