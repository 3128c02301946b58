namespace M2UIControl.Enums
{
    /// <summary>
    /// 有線槽觀察者的滑鼠行為種類
    /// </summary>
    public enum ChartMouseEvent
    {
        /// <summary>
        /// 滑鼠移動
        /// </summary>
        Move,

        /// <summary>
        /// 滑鼠離開圖表
        /// </summary>
        Leave,

        /// <summary>
        /// 滑鼠按下
        /// </summary>
        Down,

        /// <summary>
        /// 滑鼠放開
        /// </summary>
        Up,
    }
}
