namespace PositionModule.DataStruct
{
    /// <summary>
    /// Backing fields of one combo-box entry (ComboBoxDataViewModel).
    /// </summary>
    public class ComboBoxData
    {
        public string ComboBoxName;
        public string Tag;
        public PositionViewData PositionTag;
    }
}
