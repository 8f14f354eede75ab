/*
 * Looks up the DescriptionAttribute text of a RuntimeType member by reflecting on the enum field
 * of the same name.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Alvedor.ServiceInstaller
{
    static class EnumExtensions
    {
        public static string GetDescription(this RuntimeType value)
        {
            var type = value.GetType();
            // A value with no named member returns null here, and so does a member without the
            // attribute.
            var name = Enum.GetName(type, value);
            if (name == null)
            {
                return null;
            }
            var field = type.GetField(name);
            if (field == null)
            {
                return null;
            }
            var attr = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return attr?.Description;
        }
    }
}
