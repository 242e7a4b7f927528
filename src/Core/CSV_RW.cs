using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;


namespace PellaRa.LineGene.Algorithms.Core
{
    /// <summary>
    /// Reads and writes numeric tables as CSV, moving through a DataTable as the intermediate form
    /// in both directions.
    /// </summary>
    public class CSV_RW
    {
        /// <summary>
        /// Makes the GB2312 code page that the files are written in available.
        /// </summary>
        static CSV_RW()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Every cell must convert to double, read with a dot as the decimal separator; a
        /// non-numeric cell throws a FormatException. An empty table gives a 0 by 0 array.
        /// </summary>
        public static double[,] DataTableToArrays(DataTable dt)
        {
            int nRows = dt.Rows.Count;
            int nCols = dt.Columns.Count;
            double[,] arrs = new double[nRows, nCols];

            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                {
                    arrs[i, j] = Convert.ToDouble(dt.Rows[i][j], CultureInfo.InvariantCulture);
                }

            return arrs;
        }

        public static DataTable ArraysToDataTable(double[,] Arrays)
        {
            DataTable dt = new DataTable();

            // Columns are string-typed, so each double is stored through its ToString form, with a
            // dot as the decimal separator whatever the culture, and written to CSV in that form.
            for (int i = 0; i < Arrays.GetLength(1); i++)
                dt.Columns.Add("col" + i.ToString(), typeof(string));

            for (int r = 0; r < Arrays.GetLength(0); r++)
            {
                DataRow dr = dt.NewRow();

                for (int c = 0; c < Arrays.GetLength(1); c++)
                {
                    dr[c] = Arrays[r, c].ToString(CultureInfo.InvariantCulture);
                }

                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Turns a flat array into a single column, so that an array of 5 values becomes a 5 by 1
        /// table.
        /// </summary>
        public static double[,] ArrayToMultiArrays(double[] Array)
        {
            int length = Array.Length;
            double[,] multiArrays = new double[length, 1];
            for (int i = 0; i < length; i++)
            {
                multiArrays[i, 0] = Array[i];
            }
            return multiArrays;
        }

        /// <summary>
        /// Each list entry becomes one column. The row count comes from the first entry, so a
        /// longer entry is cut short and a shorter one throws. An empty list throws on the first
        /// index.
        /// </summary>
        public static double[,] ListArraysToMultiArrays(List<double[]> listArrays)
        {
            int cols = listArrays.Count();
            int rows = listArrays[0].Length;
            double[,] multiArrays = new double[rows, cols];
            for (int i = 0; i < cols; i++)
            {
                double[] array = listArrays[i];
                for (int j = 0; j < rows; j++)
                {
                    multiArrays[j, i] = array[j];
                }
            }
            return multiArrays;
        }

        public static void ListArraysExportToCsv(List<double[]> listArrays, string strFileName)
        {
            MultiExportToCsv(ListArraysToMultiArrays(listArrays), strFileName);
        }

        public static void ExportToCsv(double[] Array, string strFileName)
        {
            MultiExportToCsv(ArrayToMultiArrays(Array), strFileName);
        }

        /// <summary>
        /// Replaces any existing file. Deleting it first is needed because FileMode.CreateNew
        /// throws when the file is already there.
        /// </summary>
        public static void MultiExportToCsv(double[,] Arrays, string strFileName)
        {
            DataTable dt = ArraysToDataTable(Arrays);
            if (File.Exists(strFileName))
            {
                File.Delete(strFileName);
            }

            StringBuilder sb = new StringBuilder();
            StringBuilder sb1 = new StringBuilder();

            int i = 0;
            try
            {
                // The writer is also closed when writing throws.
                using StreamWriter sw = new StreamWriter(new FileStream(strFileName, System.IO.FileMode.CreateNew), Encoding.GetEncoding("GB2312"));

                for (i = 0; i <= dt.Columns.Count - 1; i++)
                {
                    sb.Append("Column" + (i + 1).ToString());  //Append the header information.
                    sb.Append(",");
                }
                // Drops the trailing comma. With zero columns this Remove call throws, because the
                // length is 0.
                sb.Remove(sb.Length - 1, 1);
                sw.WriteLine(sb);  //append the header to csv!

                //append every row and record them into the csv file.
                foreach (DataRow dr in dt.Rows)
                {
                    sb1.Remove(0, sb1.Length);

                    for (i = 0; i <= dt.Columns.Count - 1; i++)
                    {
                        sb1.Append(dr[i].ToString());
                        sb1.Append(",");
                    }
                    sb1.Remove(sb1.Length - 1, 1);
                    sw.WriteLine(sb1);
                }

                sw.Close();
            }
            catch (Exception e)
            {
                // Rethrowing with "throw e" resets the stack trace to this line.
                throw e;
            }
        }

        /// <summary>
        /// Fills the caller's table from the file. With header "T" or "t" the first line is
        /// skipped. Any error is written to the console and thrown again.
        /// </summary>
        public static void _CsvToDatatable(DataTable mycsvdt, string filepath, string header = "T")
        {
            try
            {
                int columnCount = 0;
                bool isFirstLine = true;
                using StreamReader reader = new StreamReader(filepath, Encoding.UTF8);
                string line;
                if (header.ToLower() == "t")
                {
                    line = reader.ReadLine();
                }
                while ((line = reader.ReadLine()) != null)
                {
                    string[] item = line.Split(',');
                    if (isFirstLine)
                    {
                        isFirstLine = false;
                        // The column count is fixed by the first data line. A later line with
                        // fewer fields throws and ends the read; extra fields are dropped.
                        columnCount = item.Length;
                        int s = 0;
                        for (int i = 0; i < item.Length; i++)
                        {
                            s = i + 1;
                            DataColumn column = new DataColumn(String.Format("{0}", s));
                            mycsvdt.Columns.Add(column);
                        }
                    }
                    DataRow row = mycsvdt.NewRow();
                    for (int j = 0; j < columnCount; j++)
                    {
                        row[j] = item[j];
                    }
                    mycsvdt.Rows.Add(row);
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error:{0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A missing file, or a line with fewer fields than the first, throws.
        /// </summary>
        public static double[,] CsvToMultiArrays(string filepath, string header = "T")
        {
            DataTable mycsvdt = new DataTable();
            _CsvToDatatable(mycsvdt, filepath, header);
            return DataTableToArrays(mycsvdt);
        }

        /// <summary>
        /// Accepts either a single row or a single column. Any other shape returns an array of
        /// zeros of the longer dimension, so a 3 by 4 table gives four zeros.
        /// </summary>
        public static double[] CsvToArray(string filepath, string header = "T")
        {
            DataTable mycsvdt = new DataTable();
            _CsvToDatatable(mycsvdt, filepath, header);
            double[,] multiArrays = DataTableToArrays(mycsvdt);
            double[] Array = new double[Math.Max(multiArrays.GetLength(0), multiArrays.GetLength(1))];
            if (multiArrays.GetLength(0) == 1)
            {
                for (int i = 0; i < multiArrays.GetLength(1); i++)
                {
                    Array[i] = multiArrays[0, i];
                }
            }
            else if (multiArrays.GetLength(1) == 1)
            {
                for (int i = 0; i < multiArrays.GetLength(0); i++)
                {
                    Array[i] = multiArrays[i, 0];
                }
            }
            return Array;
        }
    }
}
