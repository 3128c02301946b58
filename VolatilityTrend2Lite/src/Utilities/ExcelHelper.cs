/*
 * Exports several named time series to one .xlsx sheet called "Data", with one row per timestamp
 * and one column per series. Export writes the "DateTime" header first. GetMaxTime then builds the
 * ascending list of every timestamp in any series, and WriteTime writes those times down column 0
 * from row 1, returning each time's row. WriteData adds one column per series and places each
 * value on the row of its timestamp. GetRow and SetCell fetch an existing row or cell before
 * creating one, so the passes add to one shared grid.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VolatilityTrend2Lite.Utilities
{
    class ExcelHelper
    {
        // Excel Export 함수
        public void Export(string strOutputPath,
                           string strName,
                           Dictionary<string, SortedDictionary<DateTime, double>> mapExportData)
        {
            // XSSFWorkbook produces the .xlsx format, not the legacy .xls format of HSSF.
            IWorkbook objWorkbook = new XSSFWorkbook();
            ISheet objSheet = objWorkbook.CreateSheet("Data");

            IRow objRow = objSheet.CreateRow(0);

            // Column 0 holds the timestamps, so WriteData starts series columns at index 1 through
            // this counter.
            int iCellIndex = 0;
            // Date Cell 기입
            objRow.CreateCell(iCellIndex++).SetCellValue("DateTime");

            // FileMode.Create overwrites an existing file at this path, and the file is created
            // even when no workbook is written to it.
            using (FileStream fs = new FileStream(strOutputPath, FileMode.Create, FileAccess.Write))
            {
                // 데이터 가장 긴 일시 가져오기
                List<DateTime> arrMaxTime = GetMaxTime(mapExportData);
                // Null only when the dictionary has no entries; then nothing is written to the
                // stream.
                if (arrMaxTime != null)
                {
                    // 일시 기입 : 가장 긴 일시의 Index 리턴
                    Dictionary<DateTime, int> mapTimeIndex = WriteTime(arrMaxTime, objSheet);
                    // 그 외 데이터 기입
                    WriteData(mapExportData, ref iCellIndex, mapTimeIndex, objSheet, strName);

                    // Autosize Cell
                    for (int i = 0; i < iCellIndex; i++)
                    {
                        objSheet.AutoSizeColumn(i);
                    }

                    objWorkbook.Write(fs);
                }
            }
        }

        // 데이터 가장 긴 일시 가져오기
        private List<DateTime> GetMaxTime(Dictionary<string, SortedDictionary<DateTime, double>> arrSource)
        {
            // The longest series is found first; the time rows are then every time that appears
            // in any series, in ascending order.
            List<DateTime> arrMaxTime = null;
            List<KeyValuePair<string, SortedDictionary<DateTime, double>>> arrSourceTag = arrSource.ToList();

            for (int nIndex = 0; nIndex < arrSourceTag.Count; ++nIndex)
            {
                if (arrMaxTime != null)
                {
                    if (arrMaxTime.Count >= arrSourceTag[nIndex].Value.Count)
                    {
                        continue;
                    }
                }

                arrMaxTime = arrSourceTag[nIndex].Value.Keys.ToList();
            }

            if (arrMaxTime != null)
            {
                // With series {9:00, 9:02} and {9:01}, this gives 9:00, 9:01, 9:02, so timestamps
                // missing from the longest series still get rows.
                arrMaxTime = arrSource.Values.SelectMany(v => v.Keys).Distinct().OrderBy(t => t).ToList();
            }

            return arrMaxTime;
        }

        // 일시 기입 : 가장 긴 일시의 Row Index 리턴
        private Dictionary<DateTime, int> WriteTime(List<DateTime> arrTime, ISheet objSheet)
        {   // Row 1번부터 기입
            Dictionary<DateTime, int> mapRowIndex = new Dictionary<DateTime, int>();

            IRow objRow;
            for (int nIndex = 0; nIndex < arrTime.Count; ++nIndex)
            {
                objRow = GetRow(objSheet, nIndex + 1);

                // The time is written as text using DateTime.ToString with the current culture.
                SetCell(objRow, 0, arrTime[nIndex].ToString());

                // Row 0 is the header, so times [9:00, 9:01] map to rows 1 and 2.
                mapRowIndex[arrTime[nIndex]] = nIndex + 1;
            }

            return mapRowIndex;
        }

        // 그 외 데이터 기입
        private void WriteData(Dictionary<string, SortedDictionary<DateTime, double>> mapChart,
                               ref int iCellIndex,
                               Dictionary<DateTime, int> mapTimeIndex,
                               ISheet objSheet,
                               string strSuffix = "")
        {
            List<KeyValuePair<string, SortedDictionary<DateTime, double>>> arrChartTag = mapChart.ToList();

            IRow objRow;
            // iCellIndex is passed by ref, so after the loop the caller sees the next free column.
            for (int nIndex = 0; nIndex < arrChartTag.Count; ++nIndex, ++iCellIndex)
            {
                List<KeyValuePair<DateTime, double>> arrChartData = arrChartTag[nIndex].Value.ToList();

                // Cell Header 기입
                objRow = GetRow(objSheet, 0);
                SetCell(objRow, iCellIndex, arrChartTag[nIndex].Key + " " + strSuffix);

                // Cell Data 기입
                for (int nDataIndex = 0; nDataIndex < arrChartData.Count; ++nDataIndex)
                {
                    // Every key is present, since mapTimeIndex holds the union of all series
                    // times.
                    if (mapTimeIndex.ContainsKey(arrChartData[nDataIndex].Key))
                    {
                        objRow = GetRow(objSheet, mapTimeIndex[arrChartData[nDataIndex].Key]);
                        // Values are stored as string cells, not numeric cells.
                        SetCell(objRow, iCellIndex, arrChartData[nDataIndex].Value.ToString());
                    }
                }
            }
        }

        // Row 받기
        private IRow GetRow(ISheet objSheet, int iRowIndex)
        {
            // Reusing an existing row keeps cells already written to it, such as the header row
            // and the earlier series columns.
            IRow IRow = objSheet.GetRow(iRowIndex);
            if (IRow == null)
            {
                IRow = objSheet.CreateRow(iRowIndex);
            }

            return IRow;
        }

        // Cell 기입
        private void SetCell(IRow objRow, int iCellIndex, string strData)
        {
            NPOI.SS.UserModel.ICell objCell = objRow.GetCell(iCellIndex);
            if (objCell == null)
            {
                objCell = objRow.CreateCell(iCellIndex, CellType.String);
            }

            objCell.SetCellValue(strData);
        }
    }
}
