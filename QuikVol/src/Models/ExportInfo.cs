/*
 * One titled column for ExcelHelper.Export, holding its data points and the format string applied
 * to each value.
 */
using System.Collections.Generic;

namespace QuikVol.Models
{
  internal class ExportInfo
  {
    public string Title { get; set; }
    public List<DataModel> Data { get; set; }
    public string ValueFormat { get; set; }
    public ExportInfo() 
    {
      Data = new List<DataModel>();
    }
  }
}
