/*
 * Sets a public property of an object by name from text, converting the text to the property's
 * type. Array properties take comma-separated lists, and each item is converted to the element
 * type.
 */
using System;
using System.Globalization;
using System.Linq;

namespace BraraVik
{
    /// <summary>
    /// 按名称给属性赋值，文本转换为属性的类型
    /// </summary>
    public static class PropertyHelper
    {
        public static void SetProperty(object obj, string name, string value)
        {
            // The name must match a public property exactly; otherwise property is null and the
            // next line throws.
            var property = obj.GetType().GetProperty(name);
            var type = property.PropertyType;
            if (type.IsArray)
            {
                // Example: "1,,2" for a long?[] property yields two elements, 1 and 2, because
                // empty entries are dropped.
                var items = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => ConvertTo(s, type.GetElementType())).ToArray();
                // Select yields object[], so the items are copied into an array of the element
                // type that the property accepts.
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                property.SetValue(obj, array);
            }
            else
            {
                property.SetValue(obj, ConvertTo(value, type));
            }
        }

        private static object ConvertTo(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            // Only nullable types turn empty text into null; for other types Convert.ChangeType
            // receives "" and throws for numbers.
            if (underlying != null && value == "")
            {
                return null;
            }
            return Convert.ChangeType(value, underlying ?? type, CultureInfo.InvariantCulture);
        }
    }
}
