using System;
using System.ComponentModel;
using System.Globalization;

namespace VolatilityTrend2.Enums
{
    /// <summary>
    /// 擴充 EnumConverter，設定 Enum 與 String 相互轉換使用 Description 屬性值
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        /// <summary>
        /// 初始化 EnumDescriptionTypeConverter 類別的新執行個體
        /// </summary>
        /// <param name="type">Enum 型態</param>
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        { }

        /// <summary>
        /// 將指定物件的值轉換為指定的型態
        /// </summary>
        /// <param name="context">內容</param>
        /// <param name="culture">文化特性</param>
        /// <param name="value">物件</param>
        /// <param name="destinationType">目的型態</param>
        /// <returns></returns>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType)
        {
            // Only conversions to string are handled here. When a Description is present it is
            // used as a language resource key, and the member name is the fallback.
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // Get the Description attribute value for the enum value
                    var fi = value.GetType().GetField(value.ToString());

                    // fi is null for values that match no named member, such as combined flags or
                    // undefined numbers. Those fall through and become an empty string.
                    if (fi != null)
                    {
                        var attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                            typeof(System.ComponentModel.DescriptionAttribute), false);

                        if (attributes.Length > 0 && !String.IsNullOrEmpty(attributes[0].Description))
                            return VolatilityTrend2Module.m_objLanguageSupport.GetString(attributes[0].Description);
                        else
                            return value.ToString();
                    }
                }

                return string.Empty;
            }

            // All other target types use the normal EnumConverter behaviour.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
