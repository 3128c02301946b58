namespace ExerciseStatus.Model
{
    /// <summary>
    /// One grid column in the column-setting dialog: its name and whether it is shown.
    /// </summary>
    public class ColumnSettingData
    {
        public string Name { get; set; }
        public bool Check { get; set; }
    }
}
