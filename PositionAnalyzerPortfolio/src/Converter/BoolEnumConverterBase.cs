/*
 * Turns an enum property into a checked flag and back by comparing member names with the binding's
 * string parameter. Derived converters only supply T. Each converter type's name-to-member map is
 * built once and shared through static fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Data;

using Predefine.Utilities;

namespace PositionAnalyzerPortfolio.Converter;

internal class BoolEnumConverterBase<T> : IValueConverter
{
    private static readonly ReaderWriterLockSlim readerWriterLockSlim = new();
    /// <summary>
    /// Keyed by the runtime converter type, so each subclass fills its own name-to-member map the
    /// first time one of its instances is constructed.
    /// </summary>
    private static readonly Dictionary<Type, Dictionary<string, T>> dictionary = [];
    public BoolEnumConverterBase()
    {
        readerWriterLockSlim.UpgradeableReadThreadSafe(() =>
        {
            if (dictionary.ContainsKey(GetType()))
                return;
            readerWriterLockSlim.WriteThreadSafe(() =>
            {
                // Maps each member's name to the member, e.g. "Greeks" to ShowTypeEnum.Greeks, for
                // ConvertBack to look up.
                dictionary.Add(GetType(), []);
                foreach (T value in Enum.GetValues(typeof(T)))
                {
                    dictionary[GetType()].Add(value.ToString()!, value);
                }
            });
        });
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is T enumValue)
        {
            if (parameter != null)
            {
                // Compares names as text: value ShowTypeEnum.PNL with parameter "PNL" gives true.
                // A null parameter or a value that is not T gives false.
                return enumValue.ToString() == parameter.ToString();
            }
        }
        return false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            // An unchecked control yields Binding.DoNothing, so the source property is left
            // unchanged.
            if (!boolValue)
                return Binding.DoNothing;
            if (parameter != null)
            {
                string strEnumValue = parameter.ToString();
                if (dictionary.ContainsKey(GetType()) && dictionary[GetType()].ContainsKey(strEnumValue))
                {
                    return dictionary[GetType()][strEnumValue];
                }
            }
        }
        // An unknown name, a null parameter or a non-bool value gives default(T), the enum's zero
        // value (PNL for ShowTypeEnum).
        return default(T);
    }
}
