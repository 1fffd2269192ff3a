/*
 * Wraps one reflected PropertyInfo as a PropertyDescriptor whose grid metadata can be overridden
 * per owner instance. DisplayName, Category, Description, IsBrowsable, IsReadOnly, DefaultValue
 * and ContextMenu each ask GetDynamicAttributeValue, which consults the instance's
 * DynamicAttributeManager, and otherwise fall back to the property's static attributes. SetValue
 * maps list choices back to list objects, converts types where it can, and then refreshes the
 * owner and its PropertyGrid. Converter picks a TypeConverter from the property type and
 * attributes on first access and caches it.
 */
using System;
using System.Reflection;
using System.Windows;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design;

namespace Tools.ComponentModel.Design
{
    internal class DefaultPropertyDescriptor : PropertyDescriptor
    {
        PropertyInfo prop = null;
        /// <summary>
        /// Owner whose DynamicAttributeManager supplies attribute overrides and which is refreshed
        /// after SetValue; when null, all metadata comes from the static attributes.
        /// </summary>
        private object instance = null;
        /// <summary>
        /// Set only by the Converter getter, so the converter chosen on first access stays in use
        /// for this descriptor's lifetime.
        /// </summary>
        private TypeConverter conv = null;

        public PropertyInfo Prop
        {
            get { return prop; }
        }
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Reset is never offered, which is why ResetValue above can do nothing.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// A property with no registered default counts as equal to it (see EqualDefaultValue), so
        /// it is never serialized.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return !EqualDefaultValue(component);
        }

        public override Type ComponentType
        {
            get { return prop.DeclaringType; }
        }

        public override Type PropertyType
        {
            get { return prop.PropertyType; }
        }

        /// <summary>
        /// The base receives the name and all inherited custom attributes, which are the fallback
        /// for every metadata getter below.
        /// </summary>
        public DefaultPropertyDescriptor(PropertyInfo prop, object instance)
            : base(prop.Name, (Attribute[])prop.GetCustomAttributes(typeof(Attribute), true))
        {
            this.instance = instance;
            this.prop = prop;
        }

        /// <summary>
        /// Reads from the component argument, not from the stored instance; a null component gives
        /// null instead of throwing.
        /// </summary>
        public override object GetValue(object component)
        {
            if (component == null)
                return null;
            else
                return prop.GetValue(component, null);
        }

        public override void SetValue(object component, object value)
        {
            // For a property the manager marks as a list property, a value whose ToString text
            // matches an item in Objects is swapped for that item, e.g. "B" against items showing
            // "A" and "B" stores the second item; the first match wins.
            if (component is IDynamicAttributeManager && (component as IDynamicAttributeManager).DynamicAttributeManager.IsAttribute(DynamicAttributeType.ListPropertyAttribute, prop))
            {
                ListPropertyAttribute att = (component as IDynamicAttributeManager).DynamicAttributeManager.GetAttribute(DynamicAttributeType.ListPropertyAttribute, prop) as ListPropertyAttribute;
                if (att != null)
                {
                    if (att.Objects != null && value != null)
                    {
                        foreach (object o in att.Objects)
                        {
                            if (o.ToString() == value.ToString())
                            {
                                value = o;
                                break;
                            }
                        }
                    }
                }
            }
            // A value of another type is passed through Convert.ChangeType, e.g. the string "5"
            // becomes 5 for an int property; on failure the value is left as it was and is
            // rejected below.
            if (value != null && !prop.PropertyType.IsInstanceOfType(value))
            {
                try
                {
                    value = Convert.ChangeType(value, prop.PropertyType);
                }
                catch (Exception ex) { }
            }
            // Only null or a value assignable to the property type is stored. Anything else is
            // dropped without an error and raises no ValueChanged.
            if (value == null || prop.PropertyType.IsInstanceOfType(value))
            {
                prop.SetValue(component, value, null);
                OnValueChanged(component, EventArgs.Empty);
            }
            // Runs whether or not a value was stored, so dynamic attributes that depend on the new
            // value are recomputed and the grid redrawn.
            if (instance != null)
            {
                if (instance.GetType().GetInterface("IDynamicAttributeManager") != null)
                {
                    (instance as IDynamicAttributeManager).Refresh();
                    if ((instance as IDynamicAttributeManager).PropertyGrid != null)
                        (instance as IDynamicAttributeManager).PropertyGrid.Refresh();
                }
            }
        }
        /// <summary>
        /// The object registered for this property must be a ContextMenu, or the cast throws.
        /// </summary>
        public ContextMenu ContextMenu
        {
            get
            {
                object att = GetDynamicAttributeValue(DynamicAttributeType.ContextMenuAttribute);
                if (att == null) return null;
                return (ContextMenu)att;
            }
        }
        /// <summary>
        /// True when no default is registered. A null value matches only a null default; otherwise
        /// Equals decides, unless the value implements IDynamicAttributeManager, in which case its
        /// own manager compares all of its properties with their defaults.
        /// </summary>
        public bool EqualDefaultValue(object component)
        {
            if (!ExistDefaultValue) return true;
            object o = GetValue(component);
            if (o == null) return DefaultValue == null;
            bool result = o.GetHashCode() == DefaultValue.GetHashCode();
            result = o.Equals(DefaultValue);
            if (o is IDynamicAttributeManager)
            {
                result = (o as IDynamicAttributeManager).DynamicAttributeManager.AreAllPropertyEqualDefaultValue(o);
            }
            return result;
        }
        /// <summary>
        /// A DefaultValue entry whose stored value is null reads as no default.
        /// </summary>
        public bool ExistDefaultValue
        {
            get
            {
                if (GetDynamicAttributeValue(DynamicAttributeType.DefaultValueAttribute) == null)
                    return false;
                else
                    return true;
            }
        }
        /// <summary>
        /// Only the manager is consulted; a static DefaultValueAttribute on the property is not
        /// read here.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                object o = GetDynamicAttributeValue(DynamicAttributeType.DefaultValueAttribute);
                if (o == null) return null;
                return (object)o;
            }
        }
        /// <summary>
        /// DisplayName, IsBrowsable, Description and Category share one rule: a registered value
        /// wins, cast directly to string or bool, otherwise the base value is used.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                object att = GetDynamicAttributeValue(DynamicAttributeType.DisplayNameAttribute);
                if (att == null) return base.DisplayName;
                return (string)att;
            }
        }
        public override bool IsBrowsable
        {
            get
            {
                object att = GetDynamicAttributeValue(DynamicAttributeType.BrowsableAttribute);
                if (att == null) return base.IsBrowsable;
                return (bool)att;
            }
        }
        public override string Description
        {
            get
            {
                object att = GetDynamicAttributeValue(DynamicAttributeType.DescriptionAttribute);
                if (att == null) return base.Description;
                return (string)att;
            }
        }
        public override string Category
        {
            get
            {
                object att = GetDynamicAttributeValue(DynamicAttributeType.CategoryAttribute);
                if (att == null) return base.Category;
                return (string)att;
            }
        }
        /// <summary>
        /// A property without a public setter is always read-only. Otherwise a registered ReadOnly
        /// value decides, and the default is writable; the static ReadOnlyAttribute is not
        /// consulted.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                if (this.Prop.GetSetMethod() == null) return true;
                object att = GetDynamicAttributeValue(DynamicAttributeType.ReadOnlyAttribute);
                if (att == null) return false;
                return (bool)att;
            }
        }
        /// <summary>
        /// Gives null unless the instance has a member named DynamicAttributeManager, that manager
        /// is not null, and IsAttribute reports an entry of this kind for this property.
        /// </summary>
        private object GetDynamicAttributeValue(DynamicAttributeType attributeType)
        {
            if (instance != null && instance.GetType().GetMember("DynamicAttributeManager").Length > 0)
            {
                DynamicAttributeManager dam = (instance as IDynamicAttributeManager).DynamicAttributeManager;
                if (dam == null) return null;
                if (dam.IsAttribute(attributeType, prop))
                {
                    return dam.GetAttribute(attributeType, prop);
                }
            }
            return null;
        }

        public override int GetHashCode()
        {
            return prop.GetHashCode();
        }
        /// <summary>
        /// Equality and hashing use only the PropertyInfo, so descriptors for one property on
        /// different instances compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            DefaultPropertyDescriptor p = obj as DefaultPropertyDescriptor;
            return p != null && p.prop.Equals(prop);
        }
        public override TypeConverter Converter
        {
            get
            {
                if (conv == null)
                {
                    bool isItemControl = false;
                    if (Prop.PropertyType.IsSubclassOf(typeof(ExpandableComboBoxItem)))
                    {
                        isItemControl = true;
                    }
                    if (Prop.PropertyType.IsSubclassOf(typeof(Enum)))
                    {
                        conv = new EnumTypeConverter(prop, instance);
                    }
                    else
                    {
                        // A list property, marked statically or in the instance's manager, gets
                        // ListPropertyConvertor and returns at once.
                        if (prop.GetCustomAttributes(typeof(ListPropertyAttribute), true) != null && prop.GetCustomAttributes(typeof(ListPropertyAttribute), true).Length > 0 && prop.GetCustomAttributes(typeof(ListPropertyAttribute), true)[0] != null ||
                            (instance is IDynamicAttributeManager && (instance as IDynamicAttributeManager).DynamicAttributeManager.IsAttribute(DynamicAttributeType.ListPropertyAttribute, Prop)))
                        {
                            conv = new ExpandablePropertiesTypeDescriptionProvider.ListPropertyConvertor(instance, Prop);
                            return conv;
                        }
                        // Chosen when the type implements ICollectionPropertyEditor or when the
                        // first EditorAttribute names exactly UICollectionEditor.
                        if (Prop.PropertyType.GetInterface("ICollectionPropertyEditor") != null ||
                            !(prop.GetCustomAttributes(typeof(EditorAttribute), true) == null || prop.GetCustomAttributes(typeof(EditorAttribute), true).Length == 0 || prop.GetCustomAttributes(typeof(EditorAttribute), true)[0] == null || ((EditorAttribute)(prop.GetCustomAttributes(typeof(EditorAttribute), true)[0])).EditorTypeName != typeof(UICollectionEditor).AssemblyQualifiedName))
                        {
                            conv = new UICollectionConverter();
                        }
                        else if (prop.PropertyType == typeof(PasswordValue) || prop.PropertyType.IsSubclassOf(typeof(PasswordValue)))
                        {
                            conv = new UIPasswordConverter();
                        }
                        else if (prop.PropertyType == typeof(bool))
                        {
                            conv = new BooleanTypeConverter(prop, instance);
                        }
                        else if (instance != null && instance.GetType().IsSubclassOf(typeof(ExpandableObject)) && !((ExpandableObject)instance).Expandable)
                        {
                            // An owner with Expandable set to false keeps the default converter,
                            // so its properties are not expanded.
                            conv = base.Converter;
                        }
                        else if (base.Converter.GetType() != typeof(TypeConverter))
                        {
                            // Any converter more specific than plain TypeConverter is kept; only
                            // types without one reach the two cases below.
                            conv = base.Converter;
                        }
                        else if (isItemControl)
                        {
                            // IsSubclassOf excludes ExpandableComboBoxItem itself, so only derived
                            // item types get ListConverter.
                            conv = new ExpandablePropertiesTypeDescriptionProvider.ListConverter(instance, Prop);
                        }
                        else
                        {
                            conv = new ExpandablePropertiesTypeDescriptionProvider.ExpandableConverter(instance, Prop);
                        }
                    }
                }
                return conv;
            }
        }
    }
}
