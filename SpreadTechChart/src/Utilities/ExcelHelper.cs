/*
 * Writes several time series into one sheet of a new .xlsx workbook and saves it to a path. Export
 * builds column 0 from the first series' trading times through WriteTime, which returns a map from
 * each time to its row. WriteData then fills one column per series, placing a value only in the
 * row whose time matches. Both helpers report the longest text per column, and Export turns those
 * lengths into column widths before writing the file.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using SpreadTechChart.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SpreadTechChart.Utilities
{
    internal static class ExcelHelper
    {
        /// <summary>
        /// 匯出excel
        /// </summary>
        /// <param name="strOutputPath"></param>
        /// <param name="isFormatDay"></param>
        public static void Export(string strOutputPath, List<ExportInfo> arrExportData, bool isFormatDay)
        {
            // Null or empty input returns before any file is opened, so an existing file at the
            // path is left as it is.
            if (arrExportData == null || arrExportData.Count == 0)
            {
                return;
            }

            // 創建 workbook 及 sheet
            IWorkbook objWorkbook = new XSSFWorkbook();
            ISheet objSheet = objWorkbook.CreateSheet("Data");

            // 第一列放DateTime
            IRow objFirstRow = objSheet.CreateRow(0);
            int iCellIndex = 0;
            // iCellIndex is the next free column: 1 after the header, then advanced once per
            // WriteData call, so it ends at one plus the series count.
            objFirstRow.CreateCell(iCellIndex++).SetCellValue("DateTime");

            // 紀錄各Column寬度
            List<int> arrMaxLengthCell = new List<int>(80);

            // 日期與其對應的index
            int iMaxCellLength;
            // Only the first series decides which rows exist; a time found only in later series
            // gets no row, and its value is dropped.
            Dictionary<DateTime, int> mapTimeIndex = WriteTime(arrExportData[0].Data.Select(i => i.TradingTime).ToList(), objSheet, isFormatDay, out iMaxCellLength);
            arrMaxLengthCell.Add(iMaxCellLength);

            // 寫值到各日期上
            foreach (ExportInfo exportInfo in arrExportData)
            {
                List<int> arrTempMaxLength;
                // WriteData always returns a one-element list, so appending keeps arrMaxLengthCell
                // aligned with the column indexes used in the width loop.
                WriteData(exportInfo, ref iCellIndex, mapTimeIndex, objSheet, out arrTempMaxLength);
                arrMaxLengthCell.InsertRange(arrMaxLengthCell.Count, arrTempMaxLength);
            }

            // 調整欄寬
            for (int i = 0; i < iCellIndex; i++)
            {
                // Widths are in 1/256 of a character; the longest text gets 20% extra, truncated,
                // e.g. 10 characters gives (int)12.0 * 256 = 3072.
                int iColumnWidth = (int)(arrMaxLengthCell[i] * 1.2) * 256;
                objSheet.SetColumnWidth(i, iColumnWidth);
            }

            // 存檔
            using (FileStream fs2 = new FileStream(strOutputPath, FileMode.Create, FileAccess.Write))
            {
                // FileMode.Create overwrites any file already at strOutputPath.
                objWorkbook.Write(fs2);
            }
        }

        /// <summary>
        /// Data rows start at 1 because row 0 holds the headers; if a time repeats, the map keeps
        /// the later row, so values for that time land there.
        /// </summary>
        private static Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, ISheet objSheet, bool isFormatDay, out int iMaxCellLength)
        {
            Dictionary<DateTime, int> mapTimeIndex = new Dictionary<DateTime, int>();
            iMaxCellLength = 0;
            for (int i = 0; i < arrTime.Count; i++)
            {
                // Without isFormatDay the culture's full DateTime.ToString() is used, including
                // the time of day.
                string strDate = isFormatDay ? arrTime[i].ToString("yyyy/MM/dd") : arrTime[i].ToString();
                SetCell(GetRow(objSheet, i + 1), 0, strDate);
                iMaxCellLength = Math.Max(iMaxCellLength, strDate.Length);
                mapTimeIndex[arrTime[i]] = i + 1;
            }

            return mapTimeIndex;
        }

        /// <summary>
        /// Writes the title into row 0 and the values into column iCellIndex, then advances
        /// iCellIndex; the reported width is the longer of the title and the longest written value.
        /// </summary>
        private static void WriteData(ExportInfo exportInfo, ref int iCellIndex, Dictionary<DateTime, int> mapTimeIndex, ISheet objSheet, out List<int> objArrMaxLength)
        {
            objArrMaxLength = new List<int>();
            int iMaxCellLength = 0;

            // 寫第一行Column Title
            SetCell(GetRow(objSheet, 0), iCellIndex, exportInfo.Title);
            iMaxCellLength = Math.Max(iMaxCellLength, exportInfo.Title.Length);

            for (int i = 0; i < exportInfo.Data.Count; i++)
            {
                // Times missing from the first series' map are skipped rather than given new rows.
                if (mapTimeIndex.ContainsKey(exportInfo.Data[i].TradingTime))
                {
                    // 將值寫到對應日期的Column上
                    string strValue = exportInfo.Data[i].Value.ToString(exportInfo.ValueFormat);
                    SetCell(GetRow(objSheet, mapTimeIndex[exportInfo.Data[i].TradingTime]), iCellIndex, strValue);
                    iMaxCellLength = Math.Max(iMaxCellLength, strValue.Length);
                }
            }
            objArrMaxLength.Add(iMaxCellLength);
            iCellIndex++;
        }

        /// <summary>
        /// Reuses an existing row and creates one only when missing, so later columns add cells
        /// beside the DateTime header and the earlier values.
        /// </summary>
        private static IRow GetRow(ISheet objSheet, int iRowIndex)
        {
            IRow objRow = objSheet.GetRow(iRowIndex);
            if (objRow == null)
            {
                objRow = objSheet.CreateRow(iRowIndex);
            }
            return objRow;
        }

        /// <summary>
        /// New cells are string-typed, so every value, numbers included, is stored as text.
        /// </summary>
        private static void SetCell(IRow objRow, int iCellIndex, string strData)
        {
            ICell objCell = objRow.GetCell(iCellIndex);
            if (objCell == null)
            {
                objCell = objRow.CreateCell(iCellIndex, CellType.String);
            }
            objCell.SetCellValue(strData);
        }
    }
}
