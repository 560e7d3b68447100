/*
 * Copies each DataGridView in the options' dictionary into a DataTable, adds that table as a
 * worksheet named by its dictionary key, and saves the workbook to the options' file name. It then
 * shows a message box with that path and returns "Success".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using NorteTec.Models;
using ClosedXML.Excel;

namespace NorteTec.Services
{
    public class ExcelExporterService
    {
        public String GenerateAndExportExcel(DownloadOptions downloadOptions)
        {
            Dictionary<String, DataGridView> data = downloadOptions.dataGridViewDict;
            using (XLWorkbook workbook = new XLWorkbook())
            {
                foreach (KeyValuePair<String, DataGridView> entry in data)
                {
                    DataTable table = new DataTable();
                    foreach (DataGridViewColumn dtcol in entry.Value.Columns)
                    {
                        table.Columns.Add(dtcol.HeaderText, dtcol.ValueType);
                    }
                    foreach (DataGridViewRow row in entry.Value.Rows)
                    {

                        // An empty row is appended first and then filled cell by cell, because
                        // each cell's ColumnIndex maps onto the table column added in the same
                        // position.
                        table.Rows.Add();
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            // A null cell value becomes DBNull, which a DataRow accepts for any
                            // column type.
                            table.Rows[table.Rows.Count - 1][cell.ColumnIndex] = cell.Value != null ? cell.Value : DBNull.Value;
                        }
                    }
                    workbook.Worksheets.Add(table, entry.Key);
                }
                workbook.SaveAs(downloadOptions.downloadFileName);
            }
            System.Windows.Forms.MessageBox.Show("Data Exported Successfully At " + downloadOptions.downloadFileName);
            return "Success";
        }
    }
}
