// Stand-in for Infragistics.XamarinForms (not served here): reads the members of chart items by
// name, the way the charts find their labels and values, and formats numbers for descriptions.
using System;
using System.Globalization;
using System.Reflection;

namespace Infragistics.XamarinForms
{
    internal static class ItemValues
    {
        public static PropertyInfo Property(object item, string name)
        {
            return item == null || string.IsNullOrEmpty(name) ? null : item.GetType().GetRuntimeProperty(name);
        }

        public static object Value(object item, string name)
        {
            return Property(item, name)?.GetValue(item);
        }

        public static bool IsNumber(Type type)
        {
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal)
                || type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte);
        }

        public static string Number(double value)
        {
            return value.ToString("0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// A member value as text: numbers as by Number, null as "-".
        /// </summary>
        public static string Text(object value)
        {
            if (value == null)
            {
                return "-";
            }
            return IsNumber(value.GetType()) ? Number(Convert.ToDouble(value, CultureInfo.InvariantCulture)) : value.ToString();
        }
    }
}
