using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Compounds
{
    /// <summary>
    /// The compound and spectrum library. A library file is a DataSet written as XML with its schema,
    /// holding three tables: Compound (CompoundId, ExactMass), Spectrum (CompoundId, SpectrumId,
    /// CollisionEnergyValue, MSRecordType; a missing value is a spectrum without one) and
    /// Peak (CompoundId, SpectrumId, Mz, Abundance).
    /// </summary>
    public class CDBData
    {
        DataSet _library;

        /// <summary>
        /// Starts a new session without a library; the server and authentication arguments are for
        /// libraries kept on a server, and a library file needs neither.
        /// </summary>
        public void Initialize(String server, String authentication)
        {
            _library = null;
        }

        // reads the library file
        public void SetDatabase(String fileName)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(fileName, XmlReadMode.ReadSchema);
            _library = ds;
        }

        /// <summary>
        /// Returns one table with a row per spectrum joined to its compound, columns named by
        /// CDBQuery.CDBField, keeping the spectra that meet every condition of the query.
        /// </summary>
        public DataSet QueryLibrary(CDBQuery query)
        {
            DataTable tbl = new DataTable("Spectrum");
            tbl.Columns.Add(CDBQuery.CDBField.CompoundId.ToString(), typeof(int));
            tbl.Columns.Add(CDBQuery.CDBField.ExactMass.ToString(), typeof(double));
            tbl.Columns.Add(CDBQuery.CDBField.SpectrumId.ToString(), typeof(int));
            tbl.Columns.Add(CDBQuery.CDBField.CollisionEnergyValue.ToString(), typeof(double));
            tbl.Columns.Add(CDBQuery.CDBField.MSRecordType.ToString(), typeof(string));

            Dictionary<int, object> exactMasses = Library.Tables["Compound"].AsEnumerable()
                .ToDictionary(c => Convert.ToInt32(c["CompoundId"]), c => c["ExactMass"]);
            foreach (DataRow spec in Library.Tables["Spectrum"].Rows)
            {
                int cpdId = Convert.ToInt32(spec["CompoundId"]);
                DataRow row = tbl.NewRow();
                row[0] = cpdId;
                row[1] = exactMasses[cpdId];
                row[2] = spec["SpectrumId"];
                row[3] = spec["CollisionEnergyValue"];
                row[4] = spec["MSRecordType"];
                if (query.Matches(row))
                    tbl.Rows.Add(row);
            }
            DataSet ds = new DataSet();
            ds.Tables.Add(tbl);
            return ds;
        }

        /// <summary>
        /// The peaks of a spectrum in ascending m/z; both arrays are null when it has none.
        /// </summary>
        public void GetSpectralPoints(int compoundId, int spectrumId, out double[] xvals, out double[] yvals)
        {
            DataRow[] peaks = (from p in Library.Tables["Peak"].AsEnumerable()
                               where Convert.ToInt32(p["CompoundId"]) == compoundId
                                  && Convert.ToInt32(p["SpectrumId"]) == spectrumId
                               orderby Convert.ToDouble(p["Mz"])
                               select p).ToArray();
            xvals = yvals = null;
            if (peaks.Length == 0)
                return;
            xvals = peaks.Select(p => Convert.ToDouble(p["Mz"])).ToArray();
            yvals = peaks.Select(p => Convert.ToDouble(p["Abundance"])).ToArray();
        }

        DataSet Library
        {
            get
            {
                if (_library == null)
                    throw new InvalidOperationException("No library set; call SetDatabase first");
                return _library;
            }
        }
    }
}
