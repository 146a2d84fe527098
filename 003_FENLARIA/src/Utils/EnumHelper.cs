/*
 * Returns an enum value's Description attribute text, or its name when the value has none.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace FENLARIA.Utils
{
    public static class EnumHelper
    {
        public static string GetDescription(this object obj)
        {
            // A non-enum object gives no field here, so the lookup throws.
            DescriptionAttribute descAttribute =(DescriptionAttribute)Attribute.GetCustomAttribute(obj.GetType().GetField(obj.ToString()), typeof(DescriptionAttribute));
            return descAttribute == null ? obj.ToString() : descAttribute.Description;
        }
    }
}
