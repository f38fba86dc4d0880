/*
 * Reads one sheet of an Excel workbook into a DataTable of strings with NPOI. It uses the XSSF
 * reader for .xlsx and the HSSF reader for any other extension. Each cell becomes the text
 * DataFormatter displays for it. ImportExcel only forwards to the first sheet.
 */
using System;
using System.Data;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Mirara.Utilities
{
    public class ExcelHelper
    {
        public static DataTable ExcelToDataTable(string filePath)
        {
            return ExcelToDataTable(filePath, 0);
        }

        /// <summary>
        /// One sheet of an .xls or .xlsx file: its first row gives the column names, each further row a row of text.
        /// </summary>
        public static DataTable ExcelToDataTable(string filePath, int sheetIndex)
        {
            IWorkbook workbook;
            using (FileStream stream = File.OpenRead(filePath))
            {
                workbook = filePath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) ? (IWorkbook)new XSSFWorkbook(stream) : new HSSFWorkbook(stream);
            }
            ISheet sheet = workbook.GetSheetAt(sheetIndex);
            DataTable table = new DataTable(sheet.SheetName);
            // The first row holding data is the header; a sheet without one gives a table with no
            // columns.
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null)
            {
                return table;
            }
            DataFormatter formatter = new DataFormatter();
            for (int c = 0; c < header.LastCellNum; c++)
            {
                string name = formatter.FormatCellValue(header.GetCell(c)).Trim();
                // A blank or repeated heading becomes Column plus its 1-based position, e.g. a
                // second Name in the third cell gives Column3.
                table.Columns.Add(name.Length == 0 || table.Columns.Contains(name) ? "Column" + (c + 1) : name);
            }
            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                // Rows never written are null in NPOI and are skipped, so blank lines leave no
                // row.
                if (row == null)
                {
                    continue;
                }
                DataRow dataRow = table.NewRow();
                // Only as many cells as the header has are read; cells further right are dropped.
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    dataRow[c] = formatter.FormatCellValue(row.GetCell(c));
                }
                table.Rows.Add(dataRow);
            }
            return table;
        }
    }

    public class ImportExcel
    {
        public static DataTable ExcelToDataTable(string strExcelFileName)
        {
            return ExcelHelper.ExcelToDataTable(strExcelFileName);
        }
    }
}
