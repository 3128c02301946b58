/*
 * Writes chart series into a one-sheet .xlsx workbook through NPOI. Column 0 holds a time axis
 * taken from the longest series, and each series of each ExportInfo gets its own column to the
 * right, with every value placed on the row of its timestamp. Export writes the header, calls
 * GetMaxTime and WriteTime, then calls WriteData for each item, passing along the shared column
 * index and collecting one width per column. It then sizes the columns and saves the file. When
 * GetMaxTime finds no series, no file is written.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VolatilityTrend2.Models;

namespace VolatilityTrend2.Utilities
{
  internal class ExcelHelper
  {
    public void Export(string strOutputPath, List<ExportInfo> arrExportData)
    {
      IWorkbook objWorkbook = new XSSFWorkbook();
      ISheet objSheet = objWorkbook.CreateSheet("Data");

      // 建立header
      IRow objRow = objSheet.CreateRow(0);

      int iCellIndex = 0;

      // The header cell takes column 0, so iCellIndex is 1 when the first data column is written.
      objRow.CreateCell(iCellIndex++).SetCellValue("DateTime");

      List<DateTime> arrTime = GetMaxTime(arrExportData);

      if (arrTime != null)
      {
        List<int> arrLength = new List<int>(19);

        // 寫入時間軸
        var mapTimeIndex = WriteTime(arrTime, objSheet, out int iTempLength);
        arrLength.Add(iTempLength);
        // 讀取每個chart的資料，然後搬移資料到excel中
        foreach (var item in arrExportData)
        {
          // iCellIndex is passed by ref, so each item's columns continue after the previous
          // item's; arrTempLength holds one width per column written, appended in column order.
          WriteData(item.Data, ref iCellIndex, mapTimeIndex, objSheet, out List<int> arrTempLength, item.Suffix);
          arrLength.InsertRange(arrLength.Count, arrTempLength);
        }

        for (int i = 0; i < iCellIndex; i++)
        {
          // Widths are in 1/256 of a character and padded by 20%: a longest text of 10 characters
          // gives (int)12.0 * 256 = 3072. arrLength[0] is the time column, and later entries line
          // up with the data columns.
          int length = (int)(arrLength[i] * 1.2) * 256;
          objSheet.SetColumnWidth(i, length);
        }

        using (FileStream fileStream = new FileStream(strOutputPath, FileMode.Create, FileAccess.Write))
        {
          objWorkbook.Write(fileStream);
        }
      }
    }

    /// <summary>
    /// 取得最大的時間，用於當時間軸
    /// </summary>
    private List<DateTime> GetMaxTime(List<ExportInfo> arrExportData)
    {
      List<DateTime> arrReturntime = null;

      for (int i = 0; i < arrExportData.Count; i++)
      {
        if (arrExportData[i] != null)
        {
          var chartList = arrExportData[i].Data.ToList();

          for (int l = 0; l < chartList.Count; l++)
          {
            // Only a strictly longer series replaces the current pick, so among equally long
            // series the first one met wins; its keys become the rows of the sheet.
            if ((arrReturntime == null) ||
              (arrReturntime != null && arrReturntime.Count < chartList[l].Value.Count))
            {
              arrReturntime = chartList[l].Value.Keys.ToList();
            }
          }
        }
      }

      return arrReturntime;
    }

    /// <summary>
    /// 把時間輸出到excel
    /// </summary>
    private Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, ISheet objSheet, out int iMaxCellLength)
    {
      Dictionary<DateTime, int> mapTime = new Dictionary<DateTime, int>();
      iMaxCellLength = 0;

      // 寫入最開頭的時間
      for (int i = 0; i < arrTime.Count; i++)
      {
        IRow row = GetRow(objSheet, i + 1);
        SetCell(row, 0, arrTime[i].ToString());
        iMaxCellLength = Math.Max(iMaxCellLength, arrTime[i].ToString().Length);
        // Rows start at 1 because row 0 holds the header; the map lets WriteData find the row for
        // each timestamp.
        mapTime[arrTime[i]] = i + 1;
      }

      return mapTime;
    }

    /// <summary>
    /// 輸出資料到excel
    /// </summary>
    private void WriteData(Dictionary<string, SortedDictionary<DateTime, double>> mapChart, ref int iCellIndex,
      Dictionary<DateTime, int> mapTimeIndex, ISheet objSheet, out List<int> objArrMaxLength, string strSuffix = "")
    {
      var arrChartData = mapChart.ToList();

      objArrMaxLength = new List<int>();

      int iMaxLength = 0;

      for (int i = 0; i < arrChartData.Count; i++)
      {
        List<KeyValuePair<DateTime, double>> arrData = arrChartData[i].Value.ToList();

        // 寫入data的名稱
        IRow row = GetRow(objSheet, 0);
        SetCell(row, iCellIndex, arrChartData[i].Key + " " + strSuffix);
        // iMaxLength is not reset between columns, so each recorded width is the running maximum
        // over the columns written so far in this call.
        iMaxLength = Math.Max(iMaxLength, (arrChartData[i].Key + " " + strSuffix).Length);

        for (int j = 0; j < arrData.Count; j++)
        {
          // Timestamps missing from the time axis are skipped, leaving those cells empty.
          if (mapTimeIndex.ContainsKey(arrData[j].Key))
          {
            string strData = arrData[j].Value.ToString();
            row = GetRow(objSheet, mapTimeIndex[arrData[j].Key]);
            SetCell(row, iCellIndex, strData);
            iMaxLength = Math.Max(iMaxLength, strData.Length);
          }
        }

        objArrMaxLength.Add(iMaxLength);
        iCellIndex++;
      }
    }

    /// <summary>
    /// 依照iRowIndex取得IRow物件，如果沒有該筆資料，則會建一個起來
    /// </summary>
    private IRow GetRow(ISheet objSheet, int iRowIndex)
    {
      IRow row = objSheet.GetRow(iRowIndex);

      if (row == null)
      {
        row = objSheet.CreateRow(iRowIndex);
      }

      return row;
    }

    /// <summary>
    /// 設置指定位置的資料
    /// </summary>
    private void SetCell(IRow objRow, int iCellIndex, string strData)
    {
      ICell objCell = objRow.GetCell(iCellIndex);

      if (objCell == null)
      {
        // Every cell created here is a string cell, so values from double.ToString() land in the
        // sheet as text.
        objCell = objRow.CreateCell(iCellIndex, CellType.String);
      }

      objCell.SetCellValue(strData);
    }
  }
}
