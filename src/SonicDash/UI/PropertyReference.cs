using System;
using System.Reflection;
using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// Serialized reference to a named property or field of a component; the UI binds through it
    /// and reads or writes the member by reflection.
    /// </summary>
    [Serializable]
    public class PropertyReference
    {
        public Component target;

        [SerializeField]
        private string m_propertyName;

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// True when the target is alive and has a member of that name.
        /// </summary>
        public bool isValid
        {
            get { return target != null && (FindProperty() != null || FindField() != null); }
        }

        public object Get()
        {
            PropertyInfo property = FindProperty();
            if (property != null)
            {
                return property.GetValue(target, null);
            }
            FieldInfo field = FindField();
            return field != null ? field.GetValue(target) : null;
        }

        /// <summary>
        /// Does nothing when the reference is not valid. The value is converted to the member's
        /// type where it differs (an int shown by a string property, a double into a float).
        /// </summary>
        public void Set(object value)
        {
            if (target == null)
            {
                return;
            }
            PropertyInfo property = FindProperty();
            if (property != null && property.CanWrite)
            {
                property.SetValue(target, Convert(value, property.PropertyType), null);
                return;
            }
            FieldInfo field = FindField();
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType));
            }
        }

        private PropertyInfo FindProperty()
        {
            return string.IsNullOrEmpty(m_propertyName) ? null : target.GetType().GetProperty(m_propertyName, Flags);
        }

        private FieldInfo FindField()
        {
            return string.IsNullOrEmpty(m_propertyName) ? null : target.GetType().GetField(m_propertyName, Flags);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return value.ToString();
            }
            return System.Convert.ChangeType(value, type);
        }
    }
}
