/*
 * Writes series to an xlsx workbook with one sheet, a time column and one column per ExportInfo,
 * then saves it to the given path, replacing any existing file. Rows come from the first series'
 * times only: WriteTime gives each time a row index, and WriteData writes every series' values
 * into the row of the matching time, skipping values whose time has no row. Column widths follow
 * the longest text written in each column.
 */
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using QuikVol.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace QuikVol.Utilities
{
  static class ExcelHelper
  {
    public static void Export(string strOutputPath, List<ExportInfo> arrExportData, bool isFormatDay = false)
    {
      if (arrExportData == null || arrExportData.Count == 0)
    return;

      IWorkbook workbook = new XSSFWorkbook();
      ISheet dataSheet = workbook.CreateSheet("Data");
      var dataRow = dataSheet.CreateRow(0);
      int headerIndex = 0;
      dataRow.CreateCell(headerIndex++).SetCellValue("DateTime");

      // Longest text length per column: index 0 is the time column, then one entry per series.
      List<int> arrMax = new List<int>(80);
      Dictionary<DateTime, int> mapRowIndex;

      int iMax;
      mapRowIndex = WriteTime(arrExportData[0].Data.Select(i =>
      {
        return i.TradingTime;
      }).ToList(), dataSheet, isFormatDay, out iMax);
      arrMax.Add(iMax);

      foreach (ExportInfo info in arrExportData)
      {
        WriteData(info, ref headerIndex, mapRowIndex, dataSheet, out List<int> objArrMaxLength);
        arrMax.InsertRange(arrMax.Count, objArrMaxLength);
      }

      for (int i = 0; i < headerIndex; i++)
      {
        // Width is in 1/256 of a character; e.g. a longest text of 10 gives 12 * 256 = 3072.
        int size = ((int)(arrMax[i] * 1.2)) * 256;
        dataSheet.SetColumnWidth(i, size);
      }

      using (var fs = new FileStream(strOutputPath, FileMode.Create, FileAccess.Write))
      {
        workbook.Write(fs);
      }
    }

    private static Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, ISheet objSheet, bool isFormatDay, out int iMaxCellLength)
    {
      Dictionary<DateTime, int> mapRowIndex = new Dictionary<DateTime, int>();
      iMaxCellLength = 0;
      for (int i = 0; i < arrTime.Count; i++)
      {
        // Day format keeps only the date; otherwise the current culture's default date and time
        // text is used.
        string strData = isFormatDay ? arrTime[i].ToString("yyyy/MM/dd") : arrTime[i].ToString();

        SetCell(GetRow(objSheet, i + 1), 0, strData);
        iMaxCellLength = Math.Max(iMaxCellLength, strData.Length);
        // A repeated time keeps its last row, so values at that time all land there.
        mapRowIndex[arrTime[i]] = i + 1;
      }
      return mapRowIndex;
    }

    private static void WriteData(ExportInfo exportInfo, ref int iCellIndex, Dictionary<DateTime, int> mapTimeIndex, ISheet objSheet, out List<int> objArrMaxLength)
    {
      objArrMaxLength = new List<int>();
      int iMaxCellLength = 0;
      SetCell(GetRow(objSheet, 0), iCellIndex, exportInfo.Title);
      iMaxCellLength = Math.Max(iMaxCellLength, exportInfo.Title.Length);
      for (int i = 0; i < exportInfo.Data.Count; i++)
      {
        if (mapTimeIndex.ContainsKey(exportInfo.Data[i].TradingTime))
        {
          string strData = exportInfo.Data[i].Value.ToString(exportInfo.ValueFormat);
          SetCell(GetRow(objSheet, mapTimeIndex[exportInfo.Data[i].TradingTime]), iCellIndex, strData);
          iMaxCellLength = Math.Max(iMaxCellLength, strData.Length);
        }
      }
      objArrMaxLength.Add(iMaxCellLength);
      // Advances the shared column index so the next series fills the next column.
      iCellIndex++;
    }

    private static IRow GetRow(ISheet objSheet, int iRowIndex)
    {
      var objRow = objSheet.GetRow(iRowIndex);
      if (objRow == null)
        objRow = objSheet.CreateRow(iRowIndex);
      return objRow;
    }

    private static void SetCell(IRow objRow, int iCellIndex, string strData)
    {
      var objCell = objRow.GetCell(iCellIndex);
      if (objCell == null)
        objCell = objRow.CreateCell(iCellIndex, CellType.String);
      objCell.SetCellValue(strData);
    }
  }
}
