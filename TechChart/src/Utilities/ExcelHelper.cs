/*
 * Writes a list of time series into a single-sheet .xlsx file. The first series' trading times
 * become the row keys in column 0, and each series then fills its own column, matched to those
 * rows by timestamp. Export drives the flow: WriteTime builds the time-to-row map, and WriteData
 * fills one column per call while advancing a shared column counter. GetRow and SetCell reuse rows
 * and cells that already exist. Column widths are sized from the longest text in each column, and
 * nothing reaches disk until every cell is filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TechChart.Models;

namespace TechChart.Utilities
{
    internal static class ExcelHelper
    {
        /// <summary>
        /// export
        /// </summary>
        /// <param name="strOutputPath">輸出路徑</param>
        /// <param name="arrExportData">輸出資料</param>
        /// <param name="isFormatDay">發日K</param>
        public static void Export(string strOutputPath, List<ExportInfo> arrExportData, bool isFormatDay)
        {
            // A null or empty list writes no file at all, so any file already at the path is left
            // as it was.
            if (arrExportData == null || arrExportData.Count == 0)
            {
                return;
            }
            NPOI.SS.UserModel.IWorkbook objBook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            NPOI.SS.UserModel.ISheet objSheet = objBook.CreateSheet("Data");
            NPOI.SS.UserModel.IRow objRow = objSheet.CreateRow(0);
            int iTotalCellIndex = 0;
            objRow.CreateCell(iTotalCellIndex++).SetCellValue("DateTime");
            List<int> objArrCellMaxLength = new List<int>(80);
            int iMaxCellLength;
            // Only the first series' times define rows. Points in later series whose time is not
            // in this map are dropped.
            Dictionary<DateTime, int> mapTimeRowIndex = WriteTime(arrExportData[0].Data.Select(i => i.TradingTime).ToList(), objSheet, isFormatDay, out iMaxCellLength);
            objArrCellMaxLength.Add(iMaxCellLength);
            foreach (ExportInfo exportInfo in arrExportData)
            {
                List<int> objTempList;
                WriteData(exportInfo, ref iTotalCellIndex, mapTimeRowIndex, objSheet, out objTempList);
                objArrCellMaxLength.InsertRange(objArrCellMaxLength.Count, objTempList);
            }
            for (int i = 0; i < iTotalCellIndex; i++)
            {
                // NPOI widths are in 1/256 of a character, and the 1.2 factor pads the longest
                // text. For example, a "yyyy/MM/dd" label of length 10 gives (int)12.0 * 256 =
                // 3072. The list holds one entry for the time column plus one per series, matching
                // iTotalCellIndex.
                int iWidths = (int)(objArrCellMaxLength[i] * 1.2) * 256;
                objSheet.SetColumnWidth(i, iWidths);
            }
            // FileMode.Create overwrites an existing file at the path.
            using (FileStream objOutput = new FileStream(strOutputPath, FileMode.Create, FileAccess.Write))
            {
                objBook.Write(objOutput);
            }
        }

        private static Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, NPOI.SS.UserModel.ISheet objSheet, bool isFormatDay, out int iMaxCellLength)
        {
            Dictionary<DateTime, int> mapTimeRowIndex = new Dictionary<DateTime, int>();
            iMaxCellLength = 0;
            for (int i = 0; i < arrTime.Count; i++)
            {
                // Without day formatting, the full DateTime.ToString output of the current culture
                // is used.
                string dayTime = isFormatDay ? arrTime[i].ToString("yyyy/MM/dd") : arrTime[i].ToString();
                SetCell(GetRow(objSheet, i + 1), 0, dayTime);
                iMaxCellLength = Math.Max(iMaxCellLength, dayTime.Length);
                // If a time repeats, its earlier row keeps the label, but the map now points at
                // the later row, so data lands only there.
                mapTimeRowIndex[arrTime[i]] = i + 1;
            }

            return mapTimeRowIndex;
        }


        private static void WriteData(ExportInfo exportInfo, ref int iCellIndex, Dictionary<DateTime, int> mapTimeIndex, NPOI.SS.UserModel.ISheet objSheet, out List<int> objArrMaxLength)
        {
            objArrMaxLength = new List<int>();
            int iMaxLength = 0;
            // Row 0 already holds the "DateTime" header created by Export, so GetRow returns that
            // row rather than starting a second header row.
            SetCell(GetRow(objSheet, 0), iCellIndex, exportInfo.Title);
            iMaxLength = Math.Max(iMaxLength, exportInfo.Title.Length);
            for (int i = 0; i < exportInfo.Data.Count; i++)
            {
                if (!mapTimeIndex.ContainsKey(exportInfo.Data[i].TradingTime))
                {
                    continue;
                }
                string strIndicatorValue = exportInfo.Data[i].Value.ToString(exportInfo.ValueFormat);
                SetCell(GetRow(objSheet, mapTimeIndex[exportInfo.Data[i].TradingTime]), iCellIndex, strIndicatorValue);
                iMaxLength = Math.Max(iMaxLength, strIndicatorValue.Length);
            }
            objArrMaxLength.Add(iMaxLength);
            // Each call fills exactly one column and advances the caller's counter by one, so
            // objArrMaxLength always has a single entry.
            iCellIndex++;
        }

        /// <summary>
        /// Get-or-create, so the rows made by WriteTime are found again by WriteData when values
        /// are placed by row index.
        /// </summary>
        private static NPOI.SS.UserModel.IRow GetRow(NPOI.SS.UserModel.ISheet objSheet, int iRowIndex)
        {
            NPOI.SS.UserModel.IRow objRow = objSheet.GetRow(iRowIndex);
            if (objRow == null)
            {
                objRow = objSheet.CreateRow(iRowIndex);
            }
            return objRow;
        }

        /// <summary>
        /// Cells are always written as text, so numbers appear as strings already formatted by the
        /// caller.
        /// </summary>
        private static void SetCell(NPOI.SS.UserModel.IRow objRow, int iCellIndex, string strData)
        {
            NPOI.SS.UserModel.ICell objCell = objRow.GetCell(iCellIndex);
            if (objCell == null)
            {
                objCell = objRow.CreateCell(iCellIndex, NPOI.SS.UserModel.CellType.String);
            }
            objCell.SetCellValue(strData);
        }
    }

}
