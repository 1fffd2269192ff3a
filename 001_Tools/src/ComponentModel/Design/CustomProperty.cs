using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Reflection.Emit;
namespace Tools.ComponentModel.Design
{
	/// <summary>
	/// Holds the metadata for one grid property: either a reflected property plus its owner, or a
	/// display name plus a stored value.
	/// </summary>
	public class CustomProperty 
	{
		private CustomProperty() { }


		/// <summary>
		/// Only prop and owner are set here; description and category stay empty, and the property
		/// is browsable and writable.
		/// </summary>
		public CustomProperty(PropertyInfo prop, object owner)
		{
			this.prop = prop; this.propertyOwner = owner;
		}

		/// <summary>
		/// Leaves prop and owner null, so the value comes only from Value.
		/// </summary>
		public CustomProperty(string displayName, object value)
		{
			this.displayName = displayName; this.val = value;
		}
		public CustomProperty(string displayName, object value, string description, string category, bool browsable, bool readOnly)
		{
			this.displayName = displayName; 
			this.val = value; 
			this.description = description; 
			this.category = category; 
            this.readOnly = readOnly;
			this.browsable = browsable;
		}

		PropertyInfo prop;
		object propertyOwner;
		string description = "";
		string displayName ;
		bool browsable = true;
        bool readOnly = false;
		string category = "";
		object val;

		/// <summary>
		/// Member property for prop
		/// </summary>
		public PropertyInfo Prop
		{
			get{ return prop;}
			set{ prop = value;}
		}
		/// <summary>
		/// Member property for propertyOwner
		/// </summary>
		public object PropOwner
		{
			get{ return propertyOwner;}
			set{ propertyOwner = value;}
		}
		/// <summary>
		/// Member property for description
		/// </summary>
		public string Description
		{
			get{ return description;}
			set{ description = value;}
		}
		/// <summary>
		/// Member property for displayName
		/// </summary>
		public string DisplayName
		{
			get{ return displayName;}
            set { displayName = value; }
		}

		/// <summary>
		/// Member property for browsable
		/// </summary>
		public bool Browsable
		{
			get{ return browsable;}
			set{ browsable = value;}
		}

		/// <summary>
		/// Member property for ReadOnly
		/// </summary>
		public bool ReadOnly
		{
			get{ return readOnly;}
			set{ readOnly = value;}
		}

		/// <summary>
		/// Member property for category
		/// </summary>
		public string Category
		{
			get{ return category;}
			set{ category = value;}
		}	

		/// <summary>
		/// Member property for val
		/// </summary>
		public object Value
		{
			get{ return val;}
			set{ val = value;}
		}	

	}

	/// <summary>
	/// In a property tag this will assign additional information needed by the
	/// list property converter.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ListPropertyAttribute : Attribute
	{
		private List<object> objects;
		private bool showDefaultValue = false;
		private object defalutValue;

		/// <summary>
		/// Copies the array into a new list, so later changes to the array do not show in the pick
		/// list.
		/// </summary>
		public ListPropertyAttribute(params object[] objects)
		{
			this.objects = new List<object>(objects);
		}
		/// <summary>
		/// Keeps the caller's list itself, so later changes to it show up in the pick list.
		/// </summary>
		public ListPropertyAttribute(List<object> objects)
		{
			this.objects = objects;
		}

		/// <summary>
		/// Member property for Objects
		/// </summary>
		public List<object> Objects
		{
			get{ return objects;}
			set{ objects = value;}
		}
		/// <summary>
		/// Member property for ShowDefaultValue
		/// </summary>
		public bool ShowDefaultValue
		{
			get{ return showDefaultValue;}
			set{ showDefaultValue = value;}
		}
		/// <summary>
		/// Member property for DefalutValue
		/// </summary>
		public object DefalutValue
		{
			get{ return defalutValue;}
			set{ defalutValue = value;}
		}

	}  
}
