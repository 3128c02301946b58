namespace FlashOrderBox.DataModels
{
    /// <summary>
    /// NumberSetter 연산 유형
    /// </summary>
    public enum NumberSetterOperatingTypeEnum
    {
        /// <summary>
        /// Set is the default value and the ConvertBack fallback.
        /// </summary>
        Set,

        Add,
    }
}
