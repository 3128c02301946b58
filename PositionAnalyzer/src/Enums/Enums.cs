using PositionAnalyzer.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Markup;

namespace PositionAnalyzer.Enums
{
    /// <summary>
    /// 適合用於讀取 enum 的 Binding 用 MarkupExtension。
    /// 若 EnumType 為 Nullable enum，回傳的陣列第一個元素為空值。
    /// 
    /// 這時還是可以用 Binding 先指定要顯示哪些 Enum Value
    /// ItemsSource="{Binding Source={local:EnumBindingSource {x:Type t:WhatIfVolType}}}"
    /// </summary>
    public class EnumBindingSourceExtension : MarkupExtension
    {
        /// <summary>
        /// May hold a Nullable enum type. The setter checks the underlying enum.
        /// </summary>
        private Type _enumType;
        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        // Nullable<T> is unwrapped so "MyEnum?" passes the enum check.
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;

                        // Setting a non-enum type throws at once, so XAML errors appear when the
                        // markup is parsed. Null is allowed here and rejected later in
                        // ProvideValue.
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    this._enumType = value;
                }
            }
        }

        public EnumBindingSourceExtension() { }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            // For a non-nullable type the plain value array is returned.
            if (actualEnumType == this._enumType)
                return enumValues;

            // For a nullable type the array gets one extra leading slot. Copying from index 1
            // leaves slot 0 as null. With 3 values the result has
            // length 4.
            Array tempArray = Array.CreateInstance(this._enumType, enumValues.Length + 1);
            for (int i = 0; i < enumValues.Length; i++)
                tempArray.SetValue(enumValues.GetValue(i), i + 1);
            return tempArray;
        }
    }

    /// <summary>
    /// TypeConverter for display enum
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// 將 Custom Attribute `DescriptionAttribute` 視為 text key，透過 PositionAnalyzerModule.m_objLanguageSupport.GetString 轉換成字串 (ComboBox 中所實際顯示的內容) 回傳。
        /// 若沒有 `DescriptionAttribute` 或其內容為空，則回傳列舉成員名稱。
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destinationType)
        {
            // Only string conversion is handled here; all other target types use EnumConverter.
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // Looks up the field by name. A combined flags value or an undefined number
                    // has no such field, so the method returns an empty string.
                    FieldInfo fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        // 尋找成員屬性 `DescriptionAttribute`，有數值表示此列舉成員有標記屬性。
                        DescriptionAttribute[] attributes =
                            ((DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false));

                        if (attributes == null || attributes.Length == 0)
                            return value.ToString();

                        string text_key = attributes[0].Description;
                        if (string.IsNullOrEmpty(text_key))
                            return value.ToString();

                        // 使用多語系字串來替換原本的 Description 字串。
                        return PositionAnalyzerModule.m_objLanguageSupport.GetString(text_key);
                    }
                }

                // A null value or an unmatched field gives an empty label rather than the member
                // name.
                return String.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
