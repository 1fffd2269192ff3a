/*
 * Base class that makes subclasses describe their properties to TypeDescriptor through
 * DefaultPropertyDescriptor. The constructor registers a per-instance
 * ExpandablePropertiesTypeDescriptionProvider, and Dispose or the finalizer removes it. Every
 * ICustomTypeDescriptor member delegates to TypeDescriptor except the GetProperties pair, which
 * wrap reflected properties in descriptors bound to this instance, cache them in globalizedProps,
 * and sort them by OrderPropertyAttribute. The attribute class supplies that ordering key.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;

namespace Tools.ComponentModel.Design
{
    [Serializable()]
    public abstract class ExpandableObject : IDisposable, ICustomTypeDescriptor
    {
        private ExpandablePropertiesTypeDescriptionProvider _provider = null;
        private string expandableString = "(...)";
        private List<CustomProperty> customProperties = new List<CustomProperty>();
        private bool expandable = true;
        protected ExpandableObject()
        {
            // The provider is added for this instance only, so other instances and the type as a
            // whole are unaffected.
            _provider = new ExpandablePropertiesTypeDescriptionProvider(GetType());
            TypeDescriptor.AddProvider(_provider, this);
        }
        ~ExpandableObject()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Clearing _provider after removal makes a second call, from Dispose and then the
        /// finalizer or a repeated Dispose, skip RemoveProvider.
        /// </summary>
        protected virtual void  Dispose(bool bDisposing)
        {
 	        if (_provider != null)
            {
                TypeDescriptor.RemoveProvider(_provider, this);
            } 

            // don't need to do this again
            _provider = null;	
	    }
        [XmlIgnore()]
        [Browsable(false)]
        public virtual string ExpandableString
        {
            get { return expandableString; }
            set { expandableString = value; }
        }

        /// <summary>
        /// Entries are added to the grid by GetProperties(Attribute[]) on each call, after the
        /// browsable filter, so they are shown even when not browsable.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore()]
        public List<CustomProperty> CustomProperties
        {
            get
            {
                return customProperties;
            }
            set { customProperties = value; }
        }
        /// <summary>
        /// When false, DefaultPropertyDescriptor.Converter gives this object's properties the
        /// default converter instead of an expanding one.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore()]
        public bool Expandable
        {
            get { return expandable; }
            set { expandable = value; }
        }

        /// <summary>
        /// Passing true bypasses this class's own ICustomTypeDescriptor, so the delegation cannot
        /// recurse back into these methods.
        /// </summary>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }
        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }
        private PropertyDescriptorCollection globalizedProps = null;
        /// <summary>
        /// The wrapped list is built once and shared with GetProperties(). The attributes argument
        /// does not filter anything; it is only passed to CustomPropertyDescriptor.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (globalizedProps == null)
            {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);
                globalizedProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor descriptor in props)
                {
                    if (descriptor is DefaultPropertyDescriptor)
                    {
                        DefaultPropertyDescriptor propDesc = descriptor as DefaultPropertyDescriptor;
                        globalizedProps.Add(propDesc);
                    }
                    else
                    {
                        globalizedProps.Add(new DefaultPropertyDescriptor(descriptor.ComponentType.GetProperty(descriptor.Name), this));
                    }
                }
            }
            PropertyDescriptorCollection coll = new PropertyDescriptorCollection(null);

            foreach (DefaultPropertyDescriptor descriptor in globalizedProps)
            {
                // The browsable filter runs on each call against the cached list, so IsBrowsable
                // changes in the manager take effect without a rebuild.
                if (descriptor.IsBrowsable)
                    coll.Add(descriptor);
            }

            if (customProperties != null)
            {
                for (int i = 0; i < customProperties.Count; i++)
                {
                    CustomProperty prop = customProperties[i];
                    if (prop.Prop == null)
                    {
                        // A custom property with a PropertyInfo appears through a
                        // DefaultPropertyDescriptor bound to its PropOwner, so another object's
                        // property can be shown here.
                        coll.Add(new CustomPropertyDescriptor(ref prop, attributes));
                    }
                    else
                    {
                        coll.Add(new DefaultPropertyDescriptor(prop.Prop, prop.PropOwner));
                    }
                }
            }
            coll = SortProperty(coll);
            return coll;
        }
        /// <summary>
        /// Unlike the overload above, this does no browsable filtering and adds no
        /// CustomProperties. It resolves each PropertyInfo through
        /// DynamicAttributeManager.GetProperty, and it re-sorts and replaces the cache on every
        /// call.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (globalizedProps == null)
            {
                PropertyDescriptorCollection coll = TypeDescriptor.GetProperties(this, true);
                globalizedProps = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor descriptor in coll)
                {
                    globalizedProps.Add(new DefaultPropertyDescriptor(DynamicAttributeManager.GetProperty(this, descriptor.Name), this)); 
                }
            }
            globalizedProps = SortProperty(globalizedProps);
            return globalizedProps;
        }
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
        private class PropertyDescriptorCompareCollection : List<PropertyDescriptor>
        {
            public void Sort()
            {
                this.Sort(Compare);
            }

            /// <summary>
            /// A missing attribute counts as order 999. Example: orders 2, none and 1 sort as 1, 2,
            /// none. List.Sort is not stable, so equal orders may come out in any relative order.
            /// </summary>
            public int Compare(PropertyDescriptor p1, PropertyDescriptor p2)
            {
                OrderPropertyAttribute attr1 = p1 == null ? null : (OrderPropertyAttribute)p1.Attributes[typeof(OrderPropertyAttribute)];
                OrderPropertyAttribute attr2 = p2 == null ? null : (OrderPropertyAttribute)p2.Attributes[typeof(OrderPropertyAttribute)];
                if (attr1 == null)
                    attr1 = new OrderPropertyAttribute(999);
                if (attr2 == null)
                    attr2 = new OrderPropertyAttribute(999);
                if (attr1 != null && attr2 != null)
                {
                    if (attr1.Order > attr2.Order)
                        return 1;
                    else if (attr1.Order == attr2.Order)
                        return 0;
                    else
                        return -1;
                }
                else if (attr1 != null)
                    return 1;
                else if (attr2 != null)
                    return -1;
                else
                    return 0;
            }
        }
        /// <summary>
        /// Sorts a copy and returns a new collection; the input collection is left unchanged.
        /// </summary>
        private PropertyDescriptorCollection SortProperty(PropertyDescriptorCollection coll)
        {
            PropertyDescriptorCompareCollection l = new PropertyDescriptorCompareCollection();
            foreach (PropertyDescriptor d in coll) l.Add(d);
            l.Sort();
            PropertyDescriptorCollection c = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor d in l) c.Add(d);
            return c;
        }
    }
    /// <summary>
    /// Atribút pre objekty ExpandableObject (ExpandableObject). Pomorcou tohoto atribútu iba špecifikujeme poradie
    /// než budu dané vlastnosti zobrazené v  PropertyGrid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OrderPropertyAttribute : Attribute
    {
        /// <summary>
        /// The default 999 matches the value Compare uses for properties without this attribute.
        /// </summary>
        private int order = 999;
        /// <summary>
        /// Nastaví poradie pre daný prvok v objekte triedy ExpandableObject.
        /// </summary>
        /// <param name="order">Poradie prvku.</param>
        public OrderPropertyAttribute(int order)
        {
            this.order = order;
        }
        /// <summary>
        /// Nastaví a/alebo vráti poradie prvku.
        /// </summary>
        public int Order
        {
            get { return order; }
            set { order = value; }
        }
    }
}
