/*
 * Provides an extension-method null check for reference types that throws ArgumentNullException
 * with the supplied name; the empty attribute only marks the checked parameter.
 */
using System;
using System.Linq.Expressions;

namespace OptionLottery.Views
{
    public sealed class ValidatedNotNullAttribute : Attribute
    {
        public ValidatedNotNullAttribute()
        {
        }
    }

    public static class Guard
    {
        public static void NotNull<T>([ValidatedNotNull] this T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
