using System;

namespace OptionsMatrix.DataStruct
{
    /// <summary>
    /// Marks a member of ColumnValueSourceTypeEnum as one that is not offered as a column choice.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IgnoreAttribute : Attribute
    {
    }
}
