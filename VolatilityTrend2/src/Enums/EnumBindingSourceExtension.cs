/*
 * Markup extension that hands XAML the values of an enum type, so a list control can bind straight
 * to them. The EnumType setter checks the type, and ProvideValue builds the array. A nullable enum
 * type is accepted and yields one extra leading entry.
 */
using System;
using System.Windows.Markup;

namespace VolatilityTrend2.Enums
{
    /// <summary>
    /// 擴充 Enum 型態的資料來源
    /// </summary>
    public class EnumBindingSourceExtension : MarkupExtension
    {
        /// <summary>
        /// 找到 Enum 型態
        /// </summary>
        private Type _enumType;
        /// <summary>
        /// 設定或取得 Enum 型態
        /// </summary>
        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        // Nullable enums are unwrapped first, so both an enum and its nullable
                        // form pass; a null type passes here but fails later in ProvideValue.
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }
                    this._enumType = value;
                }
            }
        }

        /// <summary>
        /// 初始化 EnumBindingSourceExtension 類別的新執行個體
        /// </summary>
        public EnumBindingSourceExtension() { }

        /// <summary>
        /// 初始化 EnumBindingSourceExtension 類別的新執行個體
        /// </summary>
        /// <param name="enumType">Enum 型態</param>
        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        /// <summary>
        /// 當在衍生類別中覆寫時，會傳回做為標記延伸目標的物件值。
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            if (actualEnumType == this._enumType)
                return enumValues;

            // Example: a three-member enum given as nullable yields four entries, with the members
            // at indexes 1 to 3 and index 0 left at the enum's default value.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
