/*
 * Copies objects by reflection. CreateDeepClone finishes a member-wise copy by cloning its list
 * items and its ICloneable properties. ConvertObject and ConvertCollection map an object or a list
 * onto another type by copying public properties that have the same name. If the input already is,
 * derives from or implements the target type, conversion returns it untouched. When cloning fails,
 * a warning goes to TraceS.Trace and the work goes on with the next item or property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

namespace Tools.Sys
{
    public class CloningConverting
    {
        /// <summary>
        /// Expects an object that is already a member-wise copy. For an input that is not a list,
        /// the returned object is that same instance with its properties replaced, so the caller's
        /// copy is changed in place.
        /// </summary>
        public static object CreateDeepClone(object memberwiseClon)
        {
            if (memberwiseClon == null)
                return null;
            object newObj = memberwiseClon;
            // A list gets a fresh instance of its own type, which needs a public parameterless
            // constructor. Null items stay null and ICloneable items are added as clones. Other
            // items are not added, so the new list can be shorter than the source.
            if (memberwiseClon is System.Collections.IList)
            {
                newObj = Activator.CreateInstance(memberwiseClon.GetType());
                foreach (var item in (IList)memberwiseClon)
                {
                    try
                    {
                        if (item == null)
                            (newObj as IList).Add(null);
                        else if (item.GetType().GetInterface(typeof(System.ICloneable).FullName) != null)
                            (newObj as IList).Add((item as ICloneable).Clone());
                    }
                    catch (Exception ex)
                    {
                        TraceS.Trace.TraceData(System.Diagnostics.TraceEventType.Warning, 0,
                            new object[] { "Creating deep clone throw exception.", ex, memberwiseClon });
                    }
                }
            }
            PropertyInfo[] pinfs = newObj.GetType().GetProperties();
            foreach (PropertyInfo pinf in pinfs)
            {
                try
                {
                    // Skips the list indexer, because the items were already copied above and the
                    // indexer cannot be read without an index.
                    if (pinf.Name == "Item" && newObj is IList)
                        continue;//se zapelje v list
                    // Only writable reference-type properties are replaced, and only when their
                    // type implements ICloneable and their current value is not null. For a list,
                    // the values are read from the source list and written to the new one.
                    if (pinf.PropertyType.IsValueType == false
                        && pinf.CanWrite == true
                        && pinf.PropertyType.GetInterface(typeof(System.ICloneable).FullName) != null
                        && pinf.GetValue(memberwiseClon, null) != null)
                    {
                        pinf.SetValue(newObj, (pinf.GetValue(memberwiseClon, null) as ICloneable).Clone(), null);
                    }
                }
                catch (Exception ex)
                {
                    TraceS.Trace.TraceData(System.Diagnostics.TraceEventType.Warning, 0,
                        new object[] { "Creating deep clone throw exception.", ex, pinf, memberwiseClon });
                }
            }
            return newObj;
        }

        /// <summary>
        /// Returns the list unchanged when it already fits the target type. Otherwise the target
        /// must be an IList with a parameterless constructor. Each item that is not null is
        /// converted to the item type, and null items are dropped.
        /// </summary>
        internal static object ConvertCollection(object list, Type retTypeOfCollection, Type retTypeOfCollectionItem)
        {
            if (list == null)
                return null;
            if (list.GetType() == retTypeOfCollection)
                return list;
            if (list.GetType().IsSubclassOf(retTypeOfCollection))
                return list;
            if (list.GetType().GetInterface(retTypeOfCollection.FullName) != null)
                return list;
            IList newObj = (IList)Activator.CreateInstance(retTypeOfCollection);
            foreach (var item in (IList)list)
            {
                if (item != null)
                    newObj.Add(ConvertObject(item, retTypeOfCollectionItem));
            }
            return newObj;
        }

        public static object ConvertObject(object obj, Type retType)
        {
            if (obj == null)
                return null;
            if (obj.GetType() == retType)
                return obj;
            if (obj.GetType().IsSubclassOf(retType))
                return obj;
            if (obj.GetType().GetInterface(retType.FullName) != null)
                return obj;
            // Needs a public parameterless constructor on the target type. Target properties with
            // no source property of the same name keep their default. Source values that are not
            // ICloneable, such as boxed numbers, are written as null.
            object newObj = Activator.CreateInstance(retType);

            foreach (PropertyInfo pinf in retType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                PropertyInfo srcPinf = obj.GetType().GetProperty(pinf.Name, BindingFlags.Instance | BindingFlags.Public);
                if (srcPinf == null)
                    continue;
                var v = srcPinf.GetValue(obj, null);
                pinf.SetValue(newObj, v is ICloneable ? (v as ICloneable).Clone() : null, null);
            }

            return newObj;
        }
    }
}
