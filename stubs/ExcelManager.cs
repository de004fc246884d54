// Stand-in for i9.ExcelManager, which no registry serves: reads the first sheet of a spreadsheet
// through ExcelDataReader.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace i9.ExcelManager
{
    public static class Extensions
    {
        static Extensions()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// The first sheet as a DataTable of text columns: empty cells DBNull, numbers in invariant
        /// culture (645709), dates as ISO text.
        /// </summary>
        public static DataTable ExportFirstSheetToDataTable(string path, bool firstRowHoldsHeaders)
        {
            var dt = new DataTable();
            using (var stream = File.OpenRead(path))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    dt.Columns.Add("Column" + i, typeof(string));
                bool first = true;
                while (reader.Read())
                {
                    if (first && firstRowHoldsHeaders)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            if (reader.GetValue(i) != null)
                                dt.Columns[i].ColumnName = Texto(reader.GetValue(i));
                    }
                    else
                    {
                        var row = dt.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                            row[i] = reader.GetValue(i) == null ? DBNull.Value : Texto(reader.GetValue(i));
                        dt.Rows.Add(row);
                    }
                    first = false;
                }
            }
            return dt;
        }

        static string Texto(object value)
        {
            if (value is DateTime d)
                return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
