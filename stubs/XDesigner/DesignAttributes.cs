// Replacement for the maker's design library, which cannot be had: written from the callers in src/.
// The type attributes and the registry that maps XML tags to element types.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace XDesignerDom
{
    /// <summary>The XML tag of a design type and the key of its icon in the document's image list.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DesignTypeAttribute : Attribute
    {
        public DesignTypeAttribute(string tagName) { TagName = tagName; }
        public string TagName { get; }
        public string Icon { get; set; }
    }

    /// <summary>A property that is saved, copied and, when Browseable, listed in the property list.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DesignPropertyAttribute : Attribute
    {
        public DesignPropertyAttribute(string name) { Name = name; }
        public DesignPropertyAttribute(string name, object defaultValue) : this(name)
        {
            DefaultValue = defaultValue;
            HasDefault = true;
        }
        public string Name { get; }
        public object DefaultValue { get; }
        public bool HasDefault { get; }
        public bool Browseable { get; set; } = true;
    }

    /// <summary>Registered element types by tag, and the text form of property values.</summary>
    public class DesignSerializationInfoList
    {
        public static readonly DesignSerializationInfoList Instance = new DesignSerializationInfoList();
        private readonly Dictionary<string, Type> myTypes = new Dictionary<string, Type>();

        public void Add(Type t) { myTypes[GetTagName(t)] = t; }

        internal DesignElement CreateElement(string tagName)
        {
            Type t;
            return myTypes.TryGetValue(tagName, out t) ? (DesignElement)Activator.CreateInstance(t) : null;
        }

        internal static DesignTypeAttribute GetDesignType(Type t)
        {
            return (DesignTypeAttribute)Attribute.GetCustomAttribute(t, typeof(DesignTypeAttribute));
        }

        internal static string GetTagName(Type t)
        {
            DesignTypeAttribute a = GetDesignType(t);
            return a == null ? t.Name : a.TagName;
        }

        internal static DesignPropertyAttribute[] GetProperties(Type t)
        {
            return (DesignPropertyAttribute[])t.GetCustomAttributes(typeof(DesignPropertyAttribute), true);
        }

        /// <summary>Colours are written as ARGB hex, everything else in the invariant culture.</summary>
        internal static string ToText(object value)
        {
            if (value is Color)
                return ((Color)value).ToArgb().ToString("X8");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object FromText(string text, Type t)
        {
            if (t == typeof(Color))
                return Color.FromArgb(int.Parse(text, NumberStyles.HexNumber));
            if (t.IsEnum)
                return Enum.Parse(t, text);
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        /// <summary>A default given as an ARGB number (int, uint or long) becomes a colour.</summary>
        internal static object DefaultOf(DesignPropertyAttribute a, Type t)
        {
            if (t == typeof(Color))
                return Color.FromArgb(unchecked((int)Convert.ToInt64(a.DefaultValue)));
            return Convert.ChangeType(a.DefaultValue, t, CultureInfo.InvariantCulture);
        }
    }
}
