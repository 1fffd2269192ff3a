/*
 * Supplies type converters and a descriptor that change how values look and are typed in a
 * property grid: enums through their descriptions, bools as Yes/No resource texts, collections as
 * one summary text, passwords as asterisks, and CustomProperty entries without reflection. Each
 * converter handles only its special string case and passes everything else to its base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Tools.ComponentModel.Design
{
    /// <summary>
    /// Zobrazuje hodnoty enumu textom z ich DescriptionAttribute (aj odvodenych, napr. lokalizovanych).
    /// </summary>
    public class EnumTypeConverter : EnumConverter
    {
        private readonly PropertyInfo prop;
        private readonly object instance;

        /// <summary>
        /// prop must not be null, and its PropertyType is the enum type that the base EnumConverter
        /// works with.
        /// </summary>
        public EnumTypeConverter(PropertyInfo prop, object instance)
            : base(prop.PropertyType)
        {
            this.prop = prop;
            this.instance = instance;
        }

        /// <summary>
        /// Popis hodnoty z DescriptionAttribute; bez neho nazov hodnoty.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            if (value == null)
                return null;
            // Looks up the enum field named by ToString. A combined flags value or a number
            // outside the enum has no such field, so its ToString text is returned, e.g. "Red,
            // Blue" or "5"; an empty description falls back the same way.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                DescriptionAttribute att = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (att != null && !string.IsNullOrEmpty(att.Description))
                    return att.Description;
            }
            return value.ToString();
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Enum)
                return GetDescription((Enum)value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // Text is matched back to a value by comparing it exactly and case-sensitively
                // with the description of each value of EnumType. With equal descriptions the
                // first value in Enum.GetValues order wins, and text that matches none goes to
                // EnumConverter, which parses value names.
                foreach (Enum e in Enum.GetValues(EnumType))
                    if (GetDescription(e) == (string)value)
                        return e;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Lets callers write value.GetDescription() with the same fallback to the value name.
    /// </summary>
    public static class EnumTypeConverterExtensions
    {
        public static string GetDescription(this Enum value)
        {
            return EnumTypeConverter.GetDescription(value);
        }
    }

    /// <summary>
    /// Zobrazuje bool ako Áno/Nie (Tools.Properties.Resources.Yes/No).
    /// </summary>
    public class BooleanTypeConverter : BooleanConverter
    {
        private readonly PropertyInfo prop;
        private readonly object instance;

        public BooleanTypeConverter(PropertyInfo prop, object instance)
        {
            this.prop = prop;
            this.instance = instance;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is bool)
                return (bool)value ? Properties.Resources.Yes : Properties.Resources.No;
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Yes and No are the resource strings, compared exactly; any other text, such as
            // "True", is parsed by BooleanConverter.
            if (value is string)
            {
                if ((string)value == Properties.Resources.Yes) return true;
                if ((string)value == Properties.Resources.No) return false;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Kolekcia sa v mriezke zobrazi jednym textom; upravuje sa cez UICollectionEditor.
    /// </summary>
    public class UICollectionConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // A collection implementing ICollectionPropertyEditorEx shows its own
                // ExpandableString; null shows empty text, and any other value the fixed
                // "(Kolekcia)".
                if (value is ICollectionPropertyEditorEx)
                    return ((ICollectionPropertyEditorEx)value).ExpandableString;
                return value == null ? "" : "(Kolekcia)";
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Heslo; v mriezke sa zobrazuje len ako hviezdicky.
    /// </summary>
    [Serializable]
    public class PasswordValue
    {
        public PasswordValue() { }
        public PasswordValue(string value) { Value = value; }
        public string Value { get; set; }
        /// <summary>
        /// ToString returns the stored text unmasked; the asterisks come only from
        /// UIPasswordConverter.
        /// </summary>
        public override string ToString() { return Value; }
    }

    public class UIPasswordConverter : TypeConverter
    {
        /// <summary>
        /// Accepting string lets the grid take typed text, which ConvertFrom wraps in a new
        /// PasswordValue.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
                return new PasswordValue((string)value);
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                PasswordValue pv = value as PasswordValue;
                // The mask keeps only the length: "abc" shows as "***", and a null value or empty
                // text shows as empty.
                return pv == null || string.IsNullOrEmpty(pv.Value) ? "" : new string('*', pv.Value.Length);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// Popis vlastnosti pre CustomProperty bez PropertyInfo; hodnota je ulozena priamo v CustomProperty.
    /// </summary>
    public class CustomPropertyDescriptor : PropertyDescriptor
    {
        private readonly CustomProperty property;

        /// <summary>
        /// The base descriptor is named by the property's DisplayName, and attrs supply whatever
        /// the overridden members don't.
        /// </summary>
        public CustomPropertyDescriptor(ref CustomProperty property, Attribute[] attrs)
            : base(property.DisplayName, attrs)
        {
            this.property = property;
        }

        public override Type ComponentType { get { return typeof(CustomProperty); } }
        /// <summary>
        /// The type follows the current value: 5 gives int and null gives string, so it can change
        /// after SetValue.
        /// </summary>
        public override Type PropertyType { get { return property.Value == null ? typeof(string) : property.Value.GetType(); } }
        public override bool IsReadOnly { get { return property.ReadOnly; } }
        public override bool IsBrowsable { get { return property.Browsable; } }
        public override string DisplayName { get { return property.DisplayName; } }
        public override string Description { get { return property.Description; } }
        /// <summary>
        /// An empty Category falls back to the one PropertyDescriptor takes from attrs.
        /// </summary>
        public override string Category { get { return string.IsNullOrEmpty(property.Category) ? base.Category : property.Category; } }
        /// <summary>
        /// Reset and serialization are turned off, so the grid offers no reset and never shows the
        /// value as changed from a default.
        /// </summary>
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) { return false; }
        public override object GetValue(object component) { return property.Value; }

        /// <summary>
        /// The value lives in the CustomProperty, not in the component, and OnValueChanged notifies
        /// handlers registered for the component.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            property.Value = value;
            OnValueChanged(component, EventArgs.Empty);
        }
    }
}
