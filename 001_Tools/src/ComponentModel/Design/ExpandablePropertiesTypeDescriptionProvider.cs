/*
 * Wraps the provider that TypeDescriptor already has for a type, so that objects of that type list
 * their public instance properties through custom property descriptors, and adds type converters
 * that decide how the property grid shows values and fills picklists. GetTypeDescriptor pairs the
 * base descriptor with a nested descriptor whose GetProperties reads and fills two caches kept on
 * the provider: one unfiltered collection and one collection for the latest attribute filter. The
 * converters are built with the edited instance and a PropertyInfo. When that instance implements
 * IDynamicAttributeManager and its manager marks the property with ListBindableAttribute, the
 * stored list supplies the picklist, and incoming values are mapped back to list items by
 * comparing the hash of each item's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
namespace Tools.ComponentModel.Design
{
	/// <summary>
	/// The base provider is captured once in the constructor, so providers added for the type later
	/// are not consulted by this one.
	/// </summary>
	[Serializable]
	public class ExpandablePropertiesTypeDescriptionProvider : TypeDescriptionProvider
	{
		/// <summary>
		/// Holds only the most recent filtered result; a call with a different attribute set
		/// replaces it.
		/// </summary>
		private FilterCache _filterCache;

		/// <summary>
		/// Pairs the filter attributes with the property collection they produced, so a repeated
		/// query with the same filter can skip reflection.
		/// </summary>
		class FilterCache
		{
			public Attribute[] Attributes;
			public PropertyDescriptorCollection FilteredProperties;

			/// <summary>
			/// Returns true only when both arrays exist, have the same length and each position
			/// matches by Attribute.Match in order; for example cached [A, B] against a request of
			/// [B, A] is a miss unless A matches B.
			/// </summary>
			public bool IsValid(Attribute[] other)
			{
				if (other == null || Attributes == null)
					return false;

				if (Attributes.Length != other.Length)
					return false;

				for (int i = 0; i < other.Length; i++)
				{
					if (!Attributes[i].Match(other[i]))
						return false;
				}

				return true;
			}
		}

		private TypeDescriptionProvider _baseProvider;
		/// <summary>
		/// Unfiltered result shared by every descriptor this provider creates, so once built it is
		/// returned for any later instance, together with the instance captured in its descriptors.
		/// </summary>
		private PropertyDescriptorCollection _propCache;

		/// <summary>
		/// The type is used only to look up the provider currently registered for it, which then
		/// answers everything except the property list.
		/// </summary>
		public ExpandablePropertiesTypeDescriptionProvider(Type t) 
		{
			_baseProvider = TypeDescriptor.GetProvider(t);
		}
	
	#region TypeDescripter methods
		/// <summary>
		/// A new descriptor is created on each call, but both caches live on the provider and so
		/// outlast it.
		/// </summary>
		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
		{
			return new ExpandablePropertiesTypeDescriptor(this, _baseProvider.GetTypeDescriptor(objectType, instance),objectType, instance);
		}
	
		#endregion  

		
		#region TypeDescriptor
		/// <summary>
		/// Only GetProperties is overridden; attributes, converter, events and the other queries
		/// fall through CustomTypeDescriptor to the wrapped base descriptor.
		/// </summary>
		class ExpandablePropertiesTypeDescriptor : CustomTypeDescriptor
		{
			private object instance;
			private Type _objectType;
			private ExpandablePropertiesTypeDescriptionProvider _provider;
			/// <summary>
			/// The instance may be null; the provider, the base descriptor and the object type are
			/// required and are checked before any field is set.
			/// </summary>
			public ExpandablePropertiesTypeDescriptor(ExpandablePropertiesTypeDescriptionProvider provider, ICustomTypeDescriptor descriptor, Type objectType, object instance)
				: base(descriptor)
			{
				if (provider == null)
					throw new ArgumentNullException("provider");

				if (descriptor == null)
					throw new ArgumentNullException("descriptor");

				if (objectType == null)
					throw new ArgumentNullException("objectType");

				this.instance = instance;
				_objectType = objectType;
				_provider = provider;
			}
			/// <summary>
			/// Passing null sends the call down the unfiltered path and its cache.
			/// </summary>
			public override  PropertyDescriptorCollection GetProperties()
			{
				return GetProperties(null);
			}
			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				// A null array and an empty array both count as no filter, so both share
				// _propCache.
				bool shouldFilter = (attributes != null && attributes.Length > 0);
				FilterCache cache = _provider._filterCache;
				PropertyDescriptorCollection props = _provider._propCache;

				// The filtered cache is used only when the requested attributes match the cached
				// ones position by position.
				if (shouldFilter && cache != null && cache.IsValid(attributes))
				{
					return cache.FilteredProperties;
				}
				else if (!shouldFilter && props != null)
				{
					return props;
				}

				// On a cache miss the collection is rebuilt from reflection over the object type.
				props = new PropertyDescriptorCollection(null);

					
				// Only public instance properties are listed.
				foreach (PropertyInfo subProp in _objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					subProp.PropertyType.GetProperties();
					PropertyDescriptor newP = null;
					// Each descriptor is bound to the instance this descriptor was created for.
					newP = new DefaultPropertyDescriptor(subProp, instance);
					// Contains with an array requires every requested attribute to be matched
					// among the property's attributes; a property failing any one is left out.
					if (!shouldFilter || newP.Attributes.Contains(attributes))
						props.Add(newP);
				}
					
			
				// A filtered result overwrites the single filter cache; an unfiltered one fills
				// _propCache.
				if (shouldFilter)
				{
					cache = new FilterCache();
					cache.FilteredProperties = props;
					cache.Attributes = attributes;
					_provider._filterCache = cache;
				}
				else
					_provider._propCache = props;

				return props;
			}
		}
		#endregion

		
		#region PropertyConverters

		/// <summary>
		/// Builds the picklist from a ListPropertyAttribute, taken from the instance's dynamic
		/// attribute manager when it reports one and otherwise from the attribute declared on the
		/// property.
		/// </summary>
		internal class ListPropertyConvertor : ListBindingConverter
	{
		private PropertyInfo propertyInfo;
		private object instance;

		public ListPropertyConvertor(object instance, PropertyInfo propertyInfo)
		{
			this.propertyInfo = propertyInfo;
			this.instance = instance;
		}
		
		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			return base.CreateInstance (context, propertyValues);
		}

		//This code determines how to convert our object to a string type
		//representation.
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return base.ConvertTo (context, culture, value, destinationType);
		}
		
		//This code determines how to convert our objects from a string to
		//our string type
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo (context, destinationType);
		}


		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{	
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Returns the first item, in list order, whose ToString hash equals hasCode, or null when
		/// none does; the instance must implement IDynamicAttributeManager, because the cast is not
		/// checked.
		/// </summary>
		public object GetListObject(int hasCode)
		{
			if (!IsListAttribute())
				return null;
			else
			{
				List<ExpandableComboBoxItem> list = (List<ExpandableComboBoxItem>)((IDynamicAttributeManager)instance).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo);
                foreach (ExpandableComboBoxItem item in list)
                {
                    if (item.ToString().GetHashCode() == hasCode)
                        return item;
                }
			}

			return null;
		}

		private  bool IsListAttribute()
		{
            // Always true here, so GetListObject always reads the ListBindableAttribute list.
            return true;
		}

		
		//This code indicates that we do support a picklist
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{                  
			return true;  
		}

		//This code determines if the combobox is editable.  True means don't
		//allow editing
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			return true;
		}


		//This code is called to populate the picklist.
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			ListPropertyAttribute attribute = null;
			IDynamicAttributeManager dm = instance as IDynamicAttributeManager;
			// The dynamic manager takes precedence; reflection with inherit set to true is used
			// only when the manager is absent or does not report the attribute.
			if (dm != null && dm.DynamicAttributeManager.IsAttribute(DynamicAttributeType.ListPropertyAttribute, propertyInfo))
			{
				object attr = dm.DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListPropertyAttribute, propertyInfo);
				// A stored value of another type throws; a null stored value leaves attribute
				// null, so the base standard values are returned.
				if (attr != null && !(attr is ListPropertyAttribute))
					throw new Exception("Nesprávny dátový typ zoznamu.", new Exception("Dynamicky atribut ListPropertyAttribute, očakáva ako hodnotu objekt typu ListPropertyAttribute a nie " + attr.GetType() + "."));
				else if (attr is ListPropertyAttribute)
					attribute = attr as ListPropertyAttribute;
			}
			else
			{
				object[] attrs = this.propertyInfo.GetCustomAttributes(typeof (ListPropertyAttribute) , true);
				if (attrs != null && attrs.Length > 0 && attrs[0] is ListPropertyAttribute )
					attribute = attrs[0] as ListPropertyAttribute;
			}

			if (attribute != null)
			{
                List<object> result = new List<object>();
                // The default value goes first when shown. For example, DefalutValue "None" with
                // Objects {"A", "B"} yields {"None", "A", "B"}.
                if (attribute.ShowDefaultValue)
                    result.Add(attribute.DefalutValue);
                result.AddRange(attribute.Objects);
                return new TypeConverter.StandardValuesCollection(result);
			}
			
			return base.GetStandardValues(context);
		}
	}

	/// <summary>
	/// List-aware converter for property grid rows, which treats a property as list bound only when
	/// the instance's dynamic attribute manager says so.
	/// </summary>
	internal class ListConverter : ListBindingConverter
	{
		private PropertyInfo propertyInfo;
        private object instance;

		public ListConverter(object instance, PropertyInfo propertyInfo)
		{
			this.propertyInfo = propertyInfo;
            this.instance = instance;
		}

		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			return base.CreateInstance (context, propertyValues);
		}

		//This code determines how to convert our object to a string type
		//representation.
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            propertyInfo.PropertyType.GetInterfaces();
            // For ExpandableObject subclasses: null stays null, list-bound or
            // ExpandableComboBoxItem types show ToString, a string passes through, and anything
            // else shows its ExpandableString.
            if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableObject)))
            {
                if (value == null)
                    return value;
                else if (IsListAttribute() || propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)))
                    return value.ToString();
                else if (value.GetType() == typeof(string))
                {
                    return value;
                }
                else
                    return ((ExpandableObject)value).ExpandableString;
            }
            else
            {
                // Other types: a collection editor value shows its ExpandableString, any class
                // value shows "(...)" or "" when null, and value types use the base conversion.
                if (value is ICollectionPropertyEditorEx)
                    return ((ICollectionPropertyEditorEx)value).ExpandableString;
                if (propertyInfo.PropertyType.IsClass)
                {
                    if (value != null)
                        return "(...)";
                    else
                        return "";
                }
                else
                    return base.ConvertTo(context, culture, value, destinationType);
            }
		}
		
		//This code determines how to convert our objects from a string to
		//our string type
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            // When list bound, every source type is accepted, so ConvertFrom gets to try the list
            // lookup first.
            if (IsListAttribute())
                return true;
            else
			    return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo (context, destinationType);
		}

        internal delegate bool BelongInCombo(object item, PropertyInfo prop);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // The incoming value's hash is compared with each item's text hash. For example, the
            // text "Red" matches the item whose ToString() is "Red". Without a match, or when not
            // list bound, the base conversion runs.
            object result = GetListObject(value.GetHashCode());
            if (result == null)
                result = base.ConvertFrom(context, culture, value);
            return result;
        }

        public object GetListObject(int hasCode)
        {
            if (!IsListAttribute())
                return null;
            else
            {
                List<ExpandableComboBoxItem> list = (List<ExpandableComboBoxItem>)((IDynamicAttributeManager)instance).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo);

                foreach (ExpandableComboBoxItem item in list)
                {
                    if (item.ToString().GetHashCode() == hasCode)
                        return item;
                }
            }

            return null;
        }

		private  bool IsListAttribute()
		{
            // False for a null instance, an instance that lacks the IDynamicAttributeManager
            // interface (looked up by name) or a null manager; true only when the manager reports
            // ListBindableAttribute for this property.
            if (instance == null)
                return false ;
            if (instance.GetType().GetInterface("IDynamicAttributeManager") != null)
			{
				IDynamicAttributeManager dan = (IDynamicAttributeManager)instance;
                if (dan.DynamicAttributeManager == null )
                    return false;
				if (dan.DynamicAttributeManager.IsAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo))
					return true;
			}

			return false;
		}

		//This code indicates that we do support a picklist
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{                  
			// A picklist is offered for ExpandableComboBoxItem subclasses even when no list is
			// bound.
			if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)) )
				return true;
			if (IsListAttribute())
				return true;
			return false;
		}

		//This code determines if the combobox is editable.  True means don't
		//allow editing
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			// Exclusive means the grid allows only listed values, with no free text.
			if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)) )
				return true;
			if (IsListAttribute())
				return true;
			return false;
		}


		//This code is called to populate the picklist.
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (IsListAttribute())
			{
				// The object stored under ListBindableAttribute must implement ICollection, or the
				// cast throws.
				return new TypeConverter.StandardValuesCollection((ICollection)((IDynamicAttributeManager)instance).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo));
			}
			
			return base.GetStandardValues(context);
		}
	}

	/// <summary>
	/// Same conversion and picklist rules as ListConverter, but deriving from
	/// ExpandableObjectConverter lets the grid also expand the value into its own sub-properties.
	/// </summary>
	internal class ExpandableConverter : ExpandableObjectConverter
	{
		private PropertyInfo propertyInfo;
		private object instance;

		public ExpandableConverter(object instance, PropertyInfo propertyInfo)
		{
			this.propertyInfo = propertyInfo;
			this.instance = instance;
		}
		
		public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
		{
			return base.CreateInstance (context, propertyValues);
		}

		//This code determines how to convert our object to a string type
		//representation.
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			propertyInfo.PropertyType.GetInterfaces();
			// Display text follows the same branches as ListConverter.ConvertTo.
			if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableObject)))
			{
				if (value == null)
					return value;
				else if (IsListAttribute() || propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)) )
					return value.ToString();
				else if (value.GetType() == typeof(string))
				{
					return value;
				}
				else
					return ((ExpandableObject)value).ExpandableString;
			}
			else
			{
				if (value is ICollectionPropertyEditorEx)
					return ((ICollectionPropertyEditorEx)value).ExpandableString;
				if (propertyInfo.PropertyType.IsClass)
				{
					if (value != null)
						return "(...)";
					else
						return "";
				}
				else
					return base.ConvertTo(context ,culture ,value ,destinationType);
			}
		}
		
		//This code determines how to convert our objects from a string to
		//our string type
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (IsListAttribute())
				return true;
			else
				return base.CanConvertFrom (context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return base.CanConvertTo (context, destinationType);
		}

		internal delegate bool BelongInCombo(object item, PropertyInfo prop);

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
            // The hash lookup runs before the base conversion, so a list item whose text matches
            // wins over parsing.
            object result = GetListObject(value.GetHashCode());
            if (result == null)
                result = base.ConvertFrom(context, culture, value);
            return result;
		}

		public object GetListObject(int hasCode)
		{
			if (!IsListAttribute())
				return null;
			else
			{
				List<ExpandableComboBoxItem> list = (List<ExpandableComboBoxItem>)((IDynamicAttributeManager)instance).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo);

				foreach (ExpandableComboBoxItem item in list)
				{
					if (item.ToString().GetHashCode() == hasCode)
						return item; 
				}
			}
			
			return null;
		}

		private  bool IsListAttribute()
		{
			// A null manager counts as not list bound rather than failing.
			if (instance == null)
				return false;
			if (instance.GetType().GetInterface("IDynamicAttributeManager") != null)
			{
				IDynamicAttributeManager dan = (IDynamicAttributeManager)instance;
				if (dan.DynamicAttributeManager == null)
					return false;
				if (dan.DynamicAttributeManager.IsAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo))
					return true;
			}
			
			return false;
		}
        
		//This code indicates that we do support a picklist
		public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
		{                  
			if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)) )
				return true;
			if (IsListAttribute())
				return true;
			return false;
		}

		//This code determines if the combobox is editable.  True means don't
		//allow editing
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
		{
			if (propertyInfo.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)) )
				return true;
			if (IsListAttribute())
				return true;
			return false;
		}


		//This code is called to populate the picklist.
		public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			if (IsListAttribute())
			{
				// The bound list object is handed to the grid as-is for the picklist.
				return new TypeConverter.StandardValuesCollection((ICollection)((IDynamicAttributeManager)instance).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListBindableAttribute, propertyInfo));
			}
			
			return base.GetStandardValues(context);
		}


	}
		#endregion
}
}
