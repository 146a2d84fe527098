/*
 * A XAML markup extension that supplies every value of an enum type as an array, for use as a
 * binding or items source. The EnumType setter rejects non-enum types, unwrapping Nullable first.
 * ProvideValue returns Enum.GetValues for a plain enum, or an array one slot longer for a nullable
 * enum.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using FENLARIA.SL;

namespace FENLARIA.PL.Extensions
{
    /// <summary>
    /// Enumeration source for Binding
    /// </summary>
    public class EnumBindingSourceExtension : MarkupExtension
    {
        #region Fields and properties

        private Type? _enumType;
        public Type EnumType
        {
            get
            {
                return _enumType;
            }
            set
            {
                if (value == _enumType)
                    return;

                if (null != value)
                {
                    // Unwrapping lets typeof(Color?) pass the IsEnum check as Color, while the
                    // nullable type itself is what gets stored.
                    Type? enumType = Nullable.GetUnderlyingType(value) ?? value;
                    if (!enumType.IsEnum)
                        throw new ArgumentException(ResourceEmbeddedSrv.Instance.GetResource("EnumTypeMustBeSpecified"));
                }
                _enumType = value;
            }
        }
        #endregion

        public EnumBindingSourceExtension() { }
        public EnumBindingSourceExtension(Type enumType) => EnumType = enumType;

        #region Public Methods
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The type must be set before XAML evaluates the extension, either through the
            // property or the constructor.
            if (null == _enumType)
                throw new InvalidOperationException(ResourceEmbeddedSrv.Instance.GetResource("EnumTypeMustBeSpecified"));

            Type enumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            Array enumValues = Enum.GetValues(enumType);

            if (enumType == _enumType)
                return enumValues;

            // Example: a nullable enum with three members gives an array of length 4. The values
            // are copied into indexes 1–3, and index 0 keeps the enum's default value.
            Array tempArray = Array.CreateInstance(enumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
        #endregion
    }
}
