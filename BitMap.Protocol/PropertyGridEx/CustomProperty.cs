using System;

namespace PropertyGridEx
{
    /// <summary>
    /// One row of a CustomPropertyCollection: its name, type, value and how the grid shows it.
    /// </summary>
    public class CustomProperty
    {
        /// <summary>
        /// path, defaultValue, category, description and converterType are taken for the callers'
        /// sake; the grid rows use only the name, type, value, flags and editor.
        /// </summary>
        public CustomProperty(string name, string[] path, Type type, object value, object defaultValue,
            bool isReadOnly, bool isBrowsable, string category, string description, Type editorType, Type converterType)
        {
            Name = name;
            Type = type;
            Value = value;
            IsReadOnly = isReadOnly;
            IsBrowsable = isBrowsable;
            EditorType = editorType;
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
        public object Value { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsBrowsable { get; set; }
        public Type EditorType { get; set; }
    }
}
