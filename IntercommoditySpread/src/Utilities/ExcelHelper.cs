/*
 * Writes ExportInfo series as columns of a single "Data" sheet in a new xlsx file, creating or
 * overwriting the file. Column 0 holds the timestamps of the first series only, one per row from
 * row 1, and WriteTime returns a map from each time to its row. WriteData then puts each series in
 * the next column, with its title in row 0 and each value in the row mapped to its time. Column
 * widths come from the longest text written to each column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IntercommoditySpread.Models;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace IntercommoditySpread.Utilities
{
    internal static class ExcelHelper
    {
        /// <summary>
        /// 输出Excel
        /// </summary>
        public static void Export(string strOutputPath, List<ExportInfo> arrExportData, bool isFormatDay)
        {
            // Null or empty input writes no file at all.
            if (arrExportData == null || arrExportData.Count == 0)
            {
                return;
            }

            IWorkbook objBook = new XSSFWorkbook();
            ISheet objSheet = objBook.CreateSheet("Data");

            var objRow = objSheet.CreateRow(0);
            var iCellIndex = 0;

            objRow.CreateCell(iCellIndex++).SetCellValue("DateTime");

            var arrMaxLength = new List<int>(80);
            // The time axis comes from the first series alone. Points of later series whose times
            // are absent from it are dropped.
            var mapTimeIndex = WriteTime(arrExportData[0].Data.Select(i => i.TradingTime).ToList(), objSheet, isFormatDay, out var iMaxCellLength);

            // Entry 0 is the time column's width. Each WriteData call appends one entry, so index
            // i matches column i in the width loop.
            arrMaxLength.Add(iMaxCellLength);

            foreach (var exportInfo in arrExportData)
            {
                WriteData(exportInfo, ref iCellIndex, mapTimeIndex, objSheet, out var arr);
                arrMaxLength.InsertRange(arrMaxLength.Count, arr);
            }
            
            for (int i = 0; i < iCellIndex; i++)
            {
                // Widths are in 1/256 of a character. For example, a longest text of 10 characters
                // gives (int)(12.0)*256 = 3072.
                var iWidth = (int)(arrMaxLength[i] * 1.2) * 256;
                objSheet.SetColumnWidth(i, iWidth);
            }
            
            // FileMode.Create replaces any existing file at the path.
            using (var stream = new System.IO.FileStream(strOutputPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                objBook.Write(stream);
            }
        }

        private static Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, ISheet objSheet, bool isFormatDay, out int iMaxCellLength)
        {
            var mapTimeIndex = new Dictionary<DateTime, int>();
            iMaxCellLength = 0;

            for (var i = 0; i < arrTime.Count; i++)
            {
                // With isFormatDay set, only the date is shown; otherwise DateTime.ToString() uses
                // the current culture's default format.
                var strData = isFormatDay ? arrTime[i].ToString("yyyy/MM/dd") : arrTime[i].ToString();
                SetCell(GetRow(objSheet, i + 1), 0, strData);

                iMaxCellLength = Math.Max(iMaxCellLength, strData.Length);

                // A repeated time maps to its last row. Earlier rows with that time then receive
                // no values.
                mapTimeIndex[arrTime[i]] = i + 1;
            }

            return mapTimeIndex;
        }

        private static void WriteData(ExportInfo exportInfo, ref int iCellIndex, Dictionary<DateTime, int> mapTimeIndex, ISheet objSheet, out List<int> objArrMaxLength)
        {
            objArrMaxLength = new List<int>();

            var iMaxCellLength = 0;
            // The header is written in row 0 of this series' column, and its length counts toward
            // the column width.
            SetCell(GetRow(objSheet, 0), iCellIndex, exportInfo.Title);
            iMaxCellLength = Math.Max(iMaxCellLength, exportInfo.Title.Length);

            for (var i = 0; i < exportInfo.Data.Count; i++)
            {
                // Points whose time is not on the time axis are skipped.
                if (!mapTimeIndex.TryGetValue(exportInfo.Data[i].TradingTime, out var iRowIndex))
                {
                    continue;
                }
                
                // A null or empty ValueFormat falls back to general numeric formatting. An
                // unassigned NaN value prints as the culture's NaN text.
                var strData = exportInfo.Data[i].Value.ToString(exportInfo.ValueFormat);
                SetCell(GetRow(objSheet, iRowIndex), iCellIndex, strData);

                iMaxCellLength = Math.Max(iMaxCellLength, strData.Length);
            }
            
            objArrMaxLength.Add(iMaxCellLength);

            // Passed by ref so the caller's column counter advances by one per series; that
            // counter then bounds the width loop.
            iCellIndex += 1;
        }

        private static IRow GetRow(ISheet objSheet, int iRowIndex)
        {
            // NPOI returns null for a row never created, so rows are created on demand. This lets
            // the time and data writes share rows.
            var objRow = objSheet.GetRow(iRowIndex);

            if (objRow == null)
            {
                objRow = objSheet.CreateRow(iRowIndex);
            }

            return objRow;
        }

        private static void SetCell(IRow objRow, int iCellIndex, string strData)
        {
            // An existing cell is reused, so a second write replaces its text.
            var objCell = objRow.GetCell(iCellIndex);

            if (objCell == null)
            {
                objCell = objRow.CreateCell(iCellIndex, CellType.String);
            }

            objCell.SetCellValue(strData);
        }
    }
}
