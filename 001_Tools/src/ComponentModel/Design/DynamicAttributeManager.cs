using System;
using System.Collections.Generic;
using System.Reflection;

namespace Tools.ComponentModel.Design
{
    /// <summary>
    /// Druh dynamickeho atributu. Volajuci pouzivaju viac pomenovani toho isteho atributu, preto su tu aliasy.
    /// </summary>
    public enum DynamicAttributeType
    {
        BrowsableAttribute,
        Browsable = BrowsableAttribute,
        IsBrowsable = BrowsableAttribute,
        ReadOnlyAttribute,
        ReadOnly = ReadOnlyAttribute,
        Readonly = ReadOnlyAttribute,
        ListPropertyAttribute,
        ListProperty = ListPropertyAttribute,
        ListBindableAttribute,
        ContextMenuAttribute,
        DefaultValueAttribute,
        DisplayNameAttribute,
        DescriptionAttribute,
        CategoryAttribute
    }

    /// <summary>
    /// Objekt, ktoreho vlastnosti maju atributy menene za behu (zobrazenie v PropertyGrid).
    /// </summary>
    public interface IDynamicAttributeManager
    {
        DynamicAttributeManager DynamicAttributeManager { get; set; }
        System.Windows.Forms.PropertyGrid PropertyGrid { get; set; }
        void Refresh();
    }

    /// <summary>
    /// Tabulka atributov nastavenych za behu pre vlastnosti jednej instancie; kluc je druh atributu a nazov vlastnosti.
    /// </summary>
    public class DynamicAttributeManager
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        private static string Key(DynamicAttributeType type, string propertyName)
        {
            return (int)type + ":" + propertyName;
        }

        public static PropertyInfo GetProperty(object owner, string propertyName)
        {
            if (owner == null)
                return null;
            return owner.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        }

        public void SetAttribute(DynamicAttributeType type, object owner, string propertyName, object value)
        {
            // Pri ReadOnly volajuci davaju, ci je vlastnost upravitelna (napr. IP adresa pri spojeni TCP/IP).
            if (type == DynamicAttributeType.ReadOnlyAttribute && value is bool)
                value = !(bool)value;
            lock (attributes)
                attributes[Key(type, propertyName)] = value;
        }

        public bool IsAttribute(DynamicAttributeType type, PropertyInfo prop)
        {
            if (prop == null)
                return false;
            lock (attributes)
                return attributes.ContainsKey(Key(type, prop.Name));
        }

        public object GetAttribute(DynamicAttributeType type, PropertyInfo prop)
        {
            object value;
            if (prop == null)
                return null;
            lock (attributes)
                return attributes.TryGetValue(Key(type, prop.Name), out value) ? value : null;
        }

        /// <summary>
        /// True, ak kazda vlastnost s dynamickou predvolenou hodnotou ma prave tuto hodnotu.
        /// </summary>
        public bool AreAllPropertyEqualDefaultValue(object o)
        {
            if (o == null)
                return true;
            foreach (PropertyInfo prop in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!IsAttribute(DynamicAttributeType.DefaultValueAttribute, prop) || prop.GetIndexParameters().Length > 0)
                    continue;
                if (!Equals(prop.GetValue(o, null), GetAttribute(DynamicAttributeType.DefaultValueAttribute, prop)))
                    return false;
            }
            return true;
        }
    }
}
