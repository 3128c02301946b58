namespace PositionModule.DataStruct
{
    /// <summary>
    /// Shown state of one grid column by its header, as PositionView.ChangeGridVisibleByRecord reads it.
    /// </summary>
    public class DataGridColumnSetting
    {
        public string Header { get; set; }
        public bool IsShow { get; set; }
    }
}
