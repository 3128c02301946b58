/*
 * Pairs a name with a PointData; the constructor stores the given reference, and both can be
 * reassigned later.
 */
using M2UIControl.Models;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// Hold 真實數據用
    /// </summary>
    internal class HoldRealData
    {
        public HoldRealData(string strName, PointData pointData)
        {
            this.Name = strName;
            this.PointData = pointData;
        }

        public string Name { get; set; }

        public PointData PointData { get; set; }
    }
}
