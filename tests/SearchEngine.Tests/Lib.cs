/*
 * Builds a small spectral library once, the first time Path is read, from inline rows of
 * compounds, spectra and peaks. It writes the library to a unique temp file and deletes the file
 * when the process exits. Peaks parses the same peak text that the tests use for their query
 * spectra.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.MsMsSpectralSearch.Tests
{
    // Writes the tests' library file in the library's format: a DataSet as XML with its schema.
    static class Lib
    {
        /// <summary>
        /// A static initializer, so Write runs once and every test shares the same file.
        /// </summary>
        public static readonly string Path = Write();

        static string Write()
        {
            DataSet ds = new DataSet("CompoundLibrary");
            DataTable cpd = Table(ds, "Compound", "CompoundId", typeof(int), "ExactMass", typeof(double));
            DataTable spec = Table(ds, "Spectrum", "CompoundId", typeof(int), "SpectrumId", typeof(int),
                                   "CollisionEnergyValue", typeof(double), "MSRecordType", typeof(string));
            DataTable peak = Table(ds, "Peak", "CompoundId", typeof(int), "SpectrumId", typeof(int),
                                   "Mz", typeof(double), "Abundance", typeof(double));
            // Four compounds with their exact masses; spectra refer to them by CompoundId.
            cpd.Rows.Add(1, 194.08); cpd.Rows.Add(2, 180.0); cpd.Rows.Add(3, 300.0); cpd.Rows.Add(4, 195.0);
            // compound, spectrum, CE (null: none), record type, peaks
            object[][] spectra =
            {
                new object[] { 1, 1, 10.0, "MSMS", "200:50 100:100" },
                new object[] { 1, 2, 30.0, "MSMS", "100:100 150:20 200:50" },
                new object[] { 1, 3, 30.0, "MSMS", "100:100 200:40" },
                new object[] { 1, 4, null, "MSMS", "100:100" },
                new object[] { 2, 5, null, "MSMS", "100:100" },
                new object[] { 2, 6, null, "MSMS", "100:100" },
                new object[] { 3, 7, null, "MSMS", "100:100" },
                new object[] { 4, 8, 10.0, null, "100:100" },
                new object[] { 4, 9, 10.0, "MSMS", "" },
            };
            foreach (object[] s in spectra)
            {
                // A null CE or record type is stored as DBNull.Value, so spectrum 4 lacks a CE and
                // spectrum 8 lacks a record type.
                spec.Rows.Add(s[0], s[1], s[2] ?? DBNull.Value, s[3] ?? DBNull.Value);
                double[] x, y;
                // Spectrum 9's empty text gives zero points, so it gets no Peak rows.
                Peaks((string)s[4], out x, out y);
                for (int i = 0; i < x.Length; i++)
                    peak.Rows.Add(s[0], s[1], x[i], y[i]);
            }
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SearchEngineTests-" + Guid.NewGuid() + ".cdb");
            // WriteSchema keeps the column types, so reading the file back yields ints and doubles
            // rather than strings.
            ds.WriteXml(path, XmlWriteMode.WriteSchema);
            AppDomain.CurrentDomain.ProcessExit += (o, e) => File.Delete(path);
            return path;
        }

        static DataTable Table(DataSet ds, string name, params object[] columns)
        {
            DataTable tbl = ds.Tables.Add(name);
            // Columns come as name, type pairs; an odd count throws IndexOutOfRangeException on
            // the missing type.
            for (int i = 0; i < columns.Length; i += 2)
                tbl.Columns.Add((string)columns[i], (Type)columns[i + 1]);
            return tbl;
        }

        // "mz:abundance mz:abundance ..."
        public static void Peaks(string peaks, out double[] x, out double[] y)
        {
            // RemoveEmptyEntries makes "" yield no points; "100:100 200:50" gives x {100, 200} and
            // y {100, 50}, and a point without ':' throws at p[1].
            string[][] points = peaks.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(':')).ToArray();
            x = points.Select(p => double.Parse(p[0], CultureInfo.InvariantCulture)).ToArray();
            y = points.Select(p => double.Parse(p[1], CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
