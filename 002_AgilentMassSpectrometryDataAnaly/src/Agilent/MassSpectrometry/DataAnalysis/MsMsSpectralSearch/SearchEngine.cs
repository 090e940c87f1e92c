/*
 * Matches a query MS/MS spectrum against spectra from a compound library and returns ranked hits.
 * A search first normalizes the query intensities. It then runs a CDBQuery filter against the
 * library and derives mass-tolerance limits from SearchOption. Each returned library spectrum is
 * scored with a match-factor formula in the forward direction, the reverse direction or both. The
 * hits are then sorted by score and trimmed to the hit limit. The IMassSpectrum overload can
 * instead keep, per compound, only the library spectrum whose collision energy is closest to the
 * input's, and in Both mode the shared SearchOption's SearchType is switched temporarily while
 * each row is scored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Agilent.MassSpectrometry.DataAnalysis.Compounds;
using System.Linq;
using System.Collections;

namespace Agilent.MassSpectrometry.DataAnalysis.MsMsSpectralSearch
{
    /// <summary>
    /// Library search contract: exposes the library connection and two Search entry points, one
    /// taking raw m/z and intensity arrays and one taking a spectrum object.
    /// </summary>
    public interface ISearchEngine
    {
        CDBData CdbData { get; }
        ISearchHit[] Search(double[] xvals, double[] yvals, CDBQuery filter, SearchOption option);
        ISearchHit[] Search(IMassSpectrum spectrum, CDBQuery filter, SearchOption option);
    }

    /// <summary>
    /// Forward scores the query against the library spectrum; Reverse swaps the two, so query peaks
    /// without a library counterpart do not lower the score; Both keeps a hit only if both scores
    /// pass their own cutoffs.
    /// </summary>
    public enum SearchType { Forward, Reverse, Both }

    // just a class to tolerance windown input
    public class ToleranceWindow
    {
        /// <summary>
        /// When set on SearchOption, both parts are added into one half-width: m/z × ppm /
        /// 1,000,000 + mDa / 1000, e.g. 20 ppm and 5 mDa at m/z 500 give 0.01 + 0.005 = 0.015 Da
        /// either side.
        /// </summary>
        private double _ppm, _mda;
        public ToleranceWindow(double ppm, double mda)
        {
            _ppm = ppm; _mda = mda;
        }
        public double Ppm { get { return _ppm; } }
        public double Mda { get { return _mda; } }
    }

    // just a container to keep necessary match information. 
    public interface ISearchHit
    {
        int CompoundId { get;  }
        int SpectrumId { get; }
        double ForwardScore { get; }
        double ReverseScore { get; }
        double CombinedScore { get; }
        SearchType SearchType { get; }
        int NumMatchedIons { get; }
    }

    public class SearchHit : ISearchHit
    {
        /// <summary>
        /// The score value when score is not available
        /// </summary>
        public static double NO_SCORE = -1;

        int _compoundId;
        int _spectrumId;
        SearchType _searchType; 
        int _numMatchedIons;
        double _forwardScore = NO_SCORE;
        double _reverseScore = NO_SCORE;
        double _combinedScore = NO_SCORE;

        public SearchHit(int cmpId, int specId, SearchType searchType,
                            double forwardScore, double reverseScore, double combinedScore, int numMatchedIons)
        {
            _compoundId = cmpId;
            _spectrumId = specId;

            _searchType = searchType;

            _forwardScore = forwardScore;
            _reverseScore = reverseScore;
            _combinedScore = combinedScore;

            _numMatchedIons = numMatchedIons;
        }

        int ISearchHit.CompoundId { get { return _compoundId; } }
        int ISearchHit.SpectrumId { get { return _spectrumId; } }
        double ISearchHit.ForwardScore { get { return _forwardScore; } }
        double ISearchHit.ReverseScore { get { return _reverseScore; } }
        double ISearchHit.CombinedScore { get { return _combinedScore; } }
        SearchType ISearchHit.SearchType { get { return _searchType; } }
        int ISearchHit.NumMatchedIons { get { return _numMatchedIons; } }
    }

    public class SearchOption
    {
        public static double ACCURATE_MASS_TOLERANCE = 20;  // 20 ppm
        public static double UNIT_MASS_TOLERANCE = 200;  // 200 mDa
        
        /// <summary>
        /// Default of 10 hits; PostProcessHitList trims only when this is zero or more, so a
        /// negative value keeps every hit.
        /// </summary>
        long _maxHits = 10;
        SearchType _searchType;
        /// <summary>
        /// Only the Center of a ppm range is read by the search, as the ppm half-width, so this
        /// default means 20 ppm either side of each peak.
        /// </summary>
        IRange _peakWidth = new CenterWidthPpmRange(ACCURATE_MASS_TOLERANCE, ACCURATE_MASS_TOLERANCE);        
        MassUnits _peakWidthUnit;
        /// <summary>
        /// When non-null, this takes precedence over PeakWidth and PeakWidthUnit in both the limit
        /// setup and the window computation.
        /// </summary>
        ToleranceWindow _peakWidthDynamic; // represents a tolerance window with ppm and mda

        /// <summary>
        /// Defaults differ (80 reverse, 20 forward), so reading ScoreCutoff throws until its setter
        /// has made them equal.
        /// </summary>
        double _scoreReverseCutoff = 80;
        double _scoreForwardCutoff = 20;

        bool _searchClosestCe;

        public SearchType SearchType { 
            get { return _searchType; } 
            set { _searchType = value; } 
        }

        public long MaxHit { get { return _maxHits; } set { _maxHits = value; } }

        public ToleranceWindow PeakWidthDynamic { get { return _peakWidthDynamic; } }

        public IRange PeakWidth { get { return _peakWidth; } }
        public MassUnits PeakWidthUnit { get { return _peakWidthUnit; } }

        /// <summary>
        /// Enforces that the range type fits the unit: ppm needs a center-width ppm range, every
        /// other unit needs a min-max range, because the search casts PeakWidth according to
        /// PeakWidthUnit.
        /// </summary>
        public void SetPeakWidth(IRange peakWidthRange, MassUnits unit)
        {            
            if (unit == MassUnits.ppm)
            {
                if (!(peakWidthRange is ICenterWidthPpmRange))
                {
                    throw new ArgumentException("Must use CenterWidthPpmRange for ppm unit");
                }
            }
            else
            {
                if (!(peakWidthRange is IMinMaxRange))
                {
                    throw new ArgumentException("Must use MinMaxRange for mDa unit");
                }
            }
            _peakWidth = peakWidthRange;
            _peakWidthUnit = unit;
        }
        public void SetPeakWidthDynamic(ToleranceWindow tol)
        {
            _peakWidthDynamic = tol;
        }

        // this original score cutoff is applied for the case that forward and reverse search is done separately
        public double ScoreCutoff
        {
            get {
                // A single cutoff only exists when both directions share it; otherwise the getter
                // throws.
                if (_scoreReverseCutoff != _scoreForwardCutoff)
                    throw new ApplicationException();
                return _scoreReverseCutoff;
            }
            set
            {
                // Setting one cutoff overwrites both direction-specific cutoffs.
                _scoreForwardCutoff = value;
                _scoreReverseCutoff = value;
            }
        }

        // this is only applied when both forward and reverse search is done
        public double ScoreReverseCutoff
        {
            get { return _scoreReverseCutoff; }
            set { _scoreReverseCutoff = value; }
        }

        // this is only applied when both forward and reverse search is done
        public double ScoreForwardCutoff
        {
            get { return _scoreForwardCutoff; }
            set { _scoreForwardCutoff = value; }
        }

        public bool SearchClosestCe
        {
            get { return _searchClosestCe; }
            set { _searchClosestCe = value; }
        }
    }

    /// <summary>
    /// Orders hits by descending score, picking forward, reverse or combined score according to the
    /// hits' SearchType.
    /// </summary>
    public class SearchHitComparer : IComparer<ISearchHit>
    {
        public int Compare(ISearchHit h1, ISearchHit h2)
        {
            // Hits from one search always share a type, because SpectralCompare tags each hit with
            // the option's mode, so this only fires on mixed lists.
            if (h1.SearchType != h2.SearchType)
            {
                throw new ApplicationException("Unable to compare two hits from different search types. Hit1: "
                            + h1.SearchType + ", Hit2: " + h2.SearchType);
            }
            double d1 = 0, d2 = 0;
            if (h1.SearchType == SearchType.Forward)
            {
                d1 = h1.ForwardScore;
                d2 = h2.ForwardScore;
            }
            else if (h1.SearchType == SearchType.Reverse)
            {
                d1 = h1.ReverseScore;
                d2 = h2.ReverseScore;
            }
            else
            {
                d1 = h1.CombinedScore;
                d2 = h2.CombinedScore;
            }

            // Returning -1 for the larger score makes List.Sort place the best hit first.
            if (d1 > d2)
                return -1;
            else if (d1 < d2)
                return 1;
            else
                return 0;
        }
    }

    /// <summary>
    /// Class to perform a MSMS library search
    /// </summary>
    public class SearchEngine : ISearchEngine
    {
        /// <summary>
        /// Static, so it is shared by every engine and reassigned by each constructor call.
        /// </summary>
        private static IComparer<ISearchHit> _searchHitComparer = null;

        CDBData _spectralLib;       

        private static String DATABASE_FILE = @"C:\DevUser\MassHunterInstall\Databases\Demo.cdb";

        /// <summary>
        ///  for test
        /// </summary>
        /// <param name="argv"></param>
        public static void Main(string[] argv)
        {
            // An optional first argument replaces the default library path used by the test run.
            if (argv.Length > 0) DATABASE_FILE = argv[0]; // the library file to use instead
            DoSearch();
        }

        /// <summary>
        ///  for test
        /// </summary>
        private static void DoSearch()
        {
            // The conditions select compounds with exact mass in [190, 196] measured at collision
            // energy 10.
            CDBQuery filter = new CDBQuery();
            filter.AddCondition(CDBQuery.CDBField.ExactMass, CDBQuery.CDBCompare.GreatherOrEqual, 190.0);
            filter.AddCondition(CDBQuery.CDBField.ExactMass, CDBQuery.CDBCompare.LessOrEqual, 196.0);
            filter.AddCondition(CDBQuery.CDBField.CollisionEnergyValue, CDBQuery.CDBCompare.Equal, 10);            
            
            CDBData cdb = new CDBData();
            cdb.Initialize("", "none");
            cdb.SetDatabase(DATABASE_FILE); // set the CDB filename
            // get pointer to DataSet result table
            DataSet ds = cdb.QueryLibrary(filter); // call the query entry point in the CDB API
            DataTable tbl = ds.Tables[0];

            Console.WriteLine("# of tables in the DataSet: " + ds.Tables.Count);
            // Print the formatted results of the query
            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                // Prints column by column, so each column name appears once per result row.
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    Console.WriteLine(col.ColumnName + ": " + row[col]);
                }
            }

            // The first returned spectrum becomes the query, so the test searches the library with
            // one of its own spectra.
            int cpdId = (int)tbl.Rows[0][CDBQuery.CDBField.CompoundId.ToString()];
            int specId = (int)tbl.Rows[0][CDBQuery.CDBField.SpectrumId.ToString()];

            double[] xvals, yvals;
            cdb.GetSpectralPoints(cpdId, specId, out xvals, out yvals);
            
            ISearchEngine searchEngine = new SearchEngine(DATABASE_FILE);
            CDBQuery filter2 = new CDBQuery();
            SearchOption option = new SearchOption();
            // A Both search with a 3-hit limit and a 20 ppm window, the query spectrum being
            // searched against an unrestricted library query.
            option.SearchType = SearchType.Both;
            option.MaxHit = 3;
            IRange r = new CenterWidthPpmRange(SearchOption.ACCURATE_MASS_TOLERANCE, 0);
            option.SetPeakWidth(r, MassUnits.ppm);
            searchEngine.Search(xvals, yvals, filter2, option);
        }

        /// <summary>
        /// Opens the library at libPath and installs the shared hit comparer used by
        /// PostProcessHitList.
        /// </summary>
        public SearchEngine(String libPath)
        {            
            _spectralLib = new CDBData();
            _spectralLib.Initialize("", "none");
            _spectralLib.SetDatabase(libPath);
            _searchHitComparer = new SearchHitComparer();       
        }

        CDBData ISearchEngine.CdbData { get { return _spectralLib; } }
       
        ISearchHit[]  ISearchEngine.Search(double[] xvals, double[] yvals,
                                        CDBQuery filter, SearchOption option)
        {
            // Closest-CE search needs the collision energy from a spectrum description, which raw
            // arrays cannot supply.
            if (option.SearchClosestCe)
            {
                throw new NotSupportedException("Search closest CE is not supported by this method");
            }
            ValidateInput(xvals, yvals);
            // Rescales yvals in place, so the caller's array is modified.
            Normalize(xvals, yvals);

            // Adds a condition to the caller's filter object, so reusing the same filter
            // accumulates this condition.
            filter.AddCondition(CDBQuery.CDBField.MSRecordType, CDBQuery.CDBCompare.NotEqual,
                        null);
            DataSet queryResult = _spectralLib.QueryLibrary(filter);
            DataTable libSpectrumTbl = queryResult.Tables[0];

            // peak width & peak width unit are only valid for forward search; 
            // use them also for reverse search in case of dynamic tol
            List<ISearchHit> res = new List<ISearchHit>();
            // Neutral defaults: zero mDa limits and a ppm scale of 1; they are only replaced when
            // the query returns rows.
            double mzLowLimit = 0, mzHighLimit = 0, ppmScaleToDalton = 1;
            if (libSpectrumTbl.Rows.Count > 0)
            {
                // handle dynamic tolerance
                if (option.PeakWidthDynamic != null)
                {
                    // Dynamic mode uses the same mDa value on both sides and converts ppm to a
                    // fraction, e.g. 20 ppm becomes 0.00002.
                    mzLowLimit = option.PeakWidthDynamic.Mda / 1000;
                    mzHighLimit = mzLowLimit;
                    ppmScaleToDalton = option.PeakWidthDynamic.Ppm / 1000000;
                }
                else if (option.PeakWidth != null)
                {
                    if (option.PeakWidthUnit == MassUnits.mDA)
                    {
                        IMinMaxRange mmRange = option.PeakWidth as IMinMaxRange;
                        // mDa limits are converted to Da; the low and high sides may differ, e.g.
                        // Min 5 and Max 10 give a window of m/z − 0.005 to m/z + 0.01.
                        mzLowLimit = mmRange.Min/1000;
                        mzHighLimit = mmRange.Max/1000;
                    }
                    else // ppm
                    {
                        ICenterWidthPpmRange cwRange = option.PeakWidth as ICenterWidthPpmRange;
                        ppmScaleToDalton = cwRange.Center / 1000000; // use left end for approximation
                    }
                }
            }

            // Every returned library spectrum is scored; rows that fail a cutoff or have no points
            // yield null and are dropped.
            foreach (DataRow rw in libSpectrumTbl.Rows)
            {
                SearchHit hit = SpectralCompare(xvals, yvals, rw, option, mzLowLimit, mzHighLimit, ppmScaleToDalton);
                if (hit != null)
                {
                    res.Add(hit);
                }
            }
            // Sorts best first and trims to MaxHit before the list is returned as an array.
            PostProcessHitList(res, option);
            return res.ToArray();
        }

        ISearchHit[] ISearchEngine.Search(IMassSpectrum spectrum, CDBQuery filter, SearchOption option)
        {
            // The spectrum's XY store is expected to be an IFXArrayStore; its float intensities
            // are copied into a new double array, so later normalization leaves the store
            // untouched.
            IFXArrayStore sSpectrum = spectrum.XYStore as IFXArrayStore;

            float[] yvals_ = sSpectrum.GetYArray();
            double[] yvals = new double[yvals_.Length];
            System.Array.Copy(yvals_, yvals, yvals_.Length);

            // Without closest-CE mode this defers to the array overload, which also rejects
            // closest-CE mode.
            if (!option.SearchClosestCe)
                return ((ISearchEngine)this).Search(sSpectrum.GetXArray(), 
                            yvals, filter, option);

            // closest CE search
            IMassSpecDescription ms = spectrum.Description;
            if (ms == null)
                throw new ApplicationException("Spectrum description cannot be null");

            double ce = 0;
            // need to determine the CE from spectrum
            if (ms.MSDetails.CollisionEnergyIsDynamic && ms.MSDetails.CollisionEnergy == 0)
                throw new ApplicationException("Unable to determine the CE on the input spectrum");
            ce = ms.MSDetails.CollisionEnergy;
            return SearchClosestCe(sSpectrum.GetXArray(), yvals, ce, filter, option);
        }

        private ISearchHit[] SearchClosestCe(double[] xvals, double[] yvals,
                                            double ce, CDBQuery filter, SearchOption option)
        {
            ValidateInput(xvals, yvals);
            Normalize(xvals, yvals);

            filter.AddCondition(CDBQuery.CDBField.MSRecordType, CDBQuery.CDBCompare.NotEqual,
                        null);
            DataSet queryResult = _spectralLib.QueryLibrary(filter);
            DataTable libSpectrumTbl = queryResult.Tables[0];
            List<ISearchHit> res = new List<ISearchHit>();
            // With no candidate rows an empty array is returned before any tolerance setup or
            // post-processing.
            if (libSpectrumTbl.Rows.Count == 0)
            {
                return res.ToArray(); 
            }

            // peak width & peak width unit are only valid for forward search; 
            // use them also for reverse search in case of dynamic tol
            double mzLowLimit = 0, mzHighLimit = 0, ppmScaleToDalton = 1;
            if (libSpectrumTbl.Rows.Count > 0)
            {
                // handle dynamic tolerance
                if (option.PeakWidthDynamic != null)
                {
                    mzLowLimit = option.PeakWidthDynamic.Mda / 1000;
                    mzHighLimit = mzLowLimit;
                    ppmScaleToDalton = option.PeakWidthDynamic.Ppm / 1000000;
                }
                else if (option.PeakWidth != null)
                {
                    if (option.PeakWidthUnit == MassUnits.mDA)
                    {
                        IMinMaxRange mmRange = option.PeakWidth as IMinMaxRange;
                        mzLowLimit = mmRange.Min / 1000;
                        mzHighLimit = mmRange.Max / 1000;
                    }
                    else // ppm
                    {
                        ICenterWidthPpmRange cwRange = option.PeakWidth as ICenterWidthPpmRange;
                        ppmScaleToDalton = cwRange.Center / 1000000; // use left end for approximation
                    }
                }
            }

            // Hits are appended to res by reference, then sorted and trimmed exactly as in the
            // array search.
            SearchClosestCe(xvals, yvals, ce, libSpectrumTbl, option,
                            mzLowLimit, mzHighLimit, ppmScaleToDalton, ref res);

            PostProcessHitList(res, option);
            return res.ToArray();
        }

        /// <summary>
        /// For each compound in the table, picks one library spectrum whose collision energy is
        /// nearest inputSpecCe, scores only that spectrum, and appends a hit when it passes the
        /// cutoffs.
        /// </summary>
        private void SearchClosestCe(double[] xvals, double[] yvals,
                                        double inputSpecCe,
                                        DataTable librarySpecTable, 
                                        SearchOption option,
                                        double mzLowLimit, double mzHighLimit, double ppmScaleToDalton,
                                        ref List<ISearchHit> hitList)
        {
            String cpdIdStr = CDBQuery.CDBField.CompoundId.ToString();
            String specIdStr = CDBQuery.CDBField.SpectrumId.ToString();
            String ceStr = CDBQuery.CDBField.CollisionEnergyValue.ToString();
            // Distinct compound ids drive the loop; each id then re-scans the whole table for its
            // rows.
            var distinctCpdIds = (from row in librarySpecTable.AsEnumerable()
                                  select row[cpdIdStr]).Distinct();
                        
            foreach (int cpdId in distinctCpdIds)
            {
                DataRow[] rows = (from row in librarySpecTable.AsEnumerable()
                                  where (int)row[cpdIdStr] == cpdId
                                  select row).ToArray();
                DataRow chosenRow = null;
                // A compound with a single row uses it whatever its CE, even a missing one; with
                // several rows, rows lacking a CE are skipped.
                if (rows.Count() > 1)
                {
                    double minDiff = double.MaxValue;
                    int numPoints = 0;
                    foreach (DataRow rw in rows)
                    {
                        if (rw[ceStr] == DBNull.Value)
                            continue;
                        double ce = (double)rw[ceStr];
                        double diff = Math.Abs(ce - inputSpecCe);
                        int specId = (int)rw[specIdStr];

                        double[] temp_xvals, temp_yvals;
                        // The point count is fetched for every candidate so ties in CE distance
                        // can be broken by spectrum size.
                        this._spectralLib.GetSpectralPoints(cpdId, specId, out temp_xvals, out temp_yvals);
                        int tempNumPoints = 0;
                        if (temp_yvals != null)
                        {
                            tempNumPoints = temp_yvals.Count();
                        }
                        // Example: input CE 20 and rows at CE 10, 20 and 40 choose the CE-20 row;
                        // if two rows sit at CE 20 with 30 and 12 points, the 12-point row wins.
                        if (diff < minDiff)
                        {
                            chosenRow = rw;
                            minDiff = diff;
                            numPoints = tempNumPoints;
                        }
                        else if (diff == minDiff)
                        {
                            if (tempNumPoints < numPoints)
                            {
                                chosenRow = rw;
                                numPoints = tempNumPoints;
                            }
                        }
                    }
                }
                else
                {
                    // If every row of a multi-row compound lacks a CE, chosenRow stays null and
                    // SpectralCompare returns no hit.
                    chosenRow = rows[0];
                }

                SearchHit hit = SpectralCompare(xvals, yvals, chosenRow, option,
                                mzLowLimit, mzHighLimit, ppmScaleToDalton);
                if (hit != null)
                {
                    hitList.Add(hit);
                }
           }   
        }

        /// <summary>
        /// Loads the library spectrum for one table row and scores it against the normalized query
        /// according to the search mode, returning null when the row, its points or a cutoff rule
        /// excludes it.
        /// </summary>
        private SearchHit SpectralCompare(double[] xvals, double[] yvals,
                                    DataRow librarySpecRow, SearchOption option, 
                                    double mzLowLimit, double mzHighLimit, double ppmScaleToDalton)
        {
            if (librarySpecRow == null)
                return null;
            int cpdId = (int)librarySpecRow[CDBQuery.CDBField.CompoundId.ToString()];
            int specId = (int)librarySpecRow[CDBQuery.CDBField.SpectrumId.ToString()];
            Console.WriteLine("cpdID=" + cpdId + ", specID=" + specId);
            double[] yvals2, xvals2;
            _spectralLib.GetSpectralPoints(cpdId, specId, out xvals2, out yvals2);

            // A library spectrum with no stored points cannot be scored and produces no hit.
            if (yvals2 == null || xvals2 == null)
            {
                return null; // no ion found
            }
            int numMatchedPeaks;
            double combinedScore,forwardScore, reverseScore;
            
            // combined search
            if (option.SearchType == SearchType.Both)
            {
                // ComputeMatchScore reads option.SearchType to decide direction, so the shared
                // option is switched to Forward here and restored to Both on every return path
                // below.
                option.SearchType = SearchType.Forward;
                forwardScore = ComputeMatchScore(xvals, yvals, xvals2, yvals2,
                                            option, mzLowLimit, mzHighLimit,
                                            ppmScaleToDalton,
                                            out numMatchedPeaks);
                // Forward is checked first, so a spectrum failing the forward cutoff is never
                // reverse-scored.
                if (forwardScore < option.ScoreForwardCutoff)
                {
                    option.SearchType = SearchType.Both;
                    return null;
                }
                              
                // do reverse search
                option.SearchType = SearchType.Reverse;
                // numMatchedPeaks is overwritten, so a Both hit reports the reverse pass's match
                // count.
                reverseScore = ComputeMatchScore(xvals, yvals, xvals2, yvals2,
                                            option, mzLowLimit, mzHighLimit,
                                            ppmScaleToDalton,
                                            out numMatchedPeaks);
                if (reverseScore < option.ScoreReverseCutoff)
                {
                    option.SearchType = SearchType.Both;
                    return null;
                }
                option.SearchType = SearchType.Both;
                // In Both mode the combined score used for ranking is the reverse score.
                combinedScore = reverseScore;
                return new SearchHit(cpdId, specId, SearchType.Both,
                                        forwardScore, reverseScore, combinedScore, numMatchedPeaks);
            }
            else
            {
                // In single-direction modes the one computed score also fills the combined slot,
                // and the other direction gets NO_SCORE.
                combinedScore = ComputeMatchScore(xvals, yvals, xvals2, yvals2, 
                                            option, mzLowLimit, mzHighLimit,
                                            ppmScaleToDalton,
                                            out numMatchedPeaks);
                if (option.SearchType == SearchType.Forward)
                {
                    if (combinedScore >= option.ScoreForwardCutoff)
                    {
                        return new SearchHit(cpdId, specId, SearchType.Forward,
                                                combinedScore, SearchHit.NO_SCORE, combinedScore, numMatchedPeaks);
                    }
                }
                else if (option.SearchType == SearchType.Reverse)
                {
                    if (combinedScore >= option.ScoreReverseCutoff)
                    {
                        return new SearchHit(cpdId, specId, SearchType.Reverse,
                                                SearchHit.NO_SCORE, combinedScore, combinedScore, numMatchedPeaks);
                    }
                }
                else
                {
                    // Reached only for a SearchType value outside the three defined members.
                    throw new NotSupportedException(option.SearchType + " is not supported");
                }
            }             
            return null;
        }

        /// <summary>
        /// Sorts hits best first with the shared comparer, then keeps at most MaxHit of them.
        /// </summary>
        private void PostProcessHitList(List<ISearchHit> res, SearchOption option)
        {
            if (res == null)
            {
                return;
            }
            res.Sort(_searchHitComparer);
            // Example: 7 hits with MaxHit 3 remove 4 entries starting at index 3.
            if (option.MaxHit >= 0 && res.Count > option.MaxHit)
            {
                int numToRemove = res.Count - (int)option.MaxHit;
                res.RemoveRange((int)option.MaxHit, numToRemove);
            }
        }
        /// <summary>
        /// Forward, reverse score, Match Frequency Score(MF)
        /// 
        /// Formula: 100 x Sum(sqrt(X[i]*X'[i]))^2/(Sum(X[i])*Sum(X'[i]))
        /// </summary>
        private double ComputeMatchScore(double[] unknownXvals, double[] unknownYvals,
                                  double[] libXvals, double[] libYvals, 
                                  SearchOption option,
                                  double mzLowLimit, double mzHighLimit,
                                  double ppmScaleToDalton,
                                  out int nPeaksMatched)
        {
            //////////////////////////////////////////////////////////
            // for reverse search, inputs spectrum and library spectrum are reversed
            // so switch back here
            double[] forwardUnknownX = unknownXvals;
            double[] forwardUnknownY = unknownYvals;
            double[] forwardLibX = libXvals;
            double[] forwardLibY = libYvals;
            // Reverse mode swaps the spectra, so the library spectrum is walked as the "unknown"
            // and its total intensity forms one factor of the denominator.
            if (option.SearchType == SearchType.Reverse)
            {
                forwardUnknownX = libXvals;
                forwardUnknownY = libYvals;
                forwardLibX = unknownXvals;
                forwardLibY = unknownYvals;
            }
            //////////////////////////////////////////////////////////
            double totalUnknownScore = 0;
            double totalLibScore = 0;
            // The denominator factor for the walked spectrum always covers all of its peaks.
            for (int i = 0; i < forwardUnknownY.Length; i++)
                totalUnknownScore += forwardUnknownY[i];

            double numerator = 0;
            // Two-pointer walk: both x arrays must be sorted ascending, and each walked peak can
            // match at most one peak of the other spectrum, which is then consumed.
            int lib_i = 0; // index for the library spectrum
            bool pointerIsEnd = false;
            nPeaksMatched = 0; 
            for (int i = 0; i < forwardUnknownX.Length; i++)
            {
                // if library spectrum traversing is already finished
                if (lib_i >= forwardLibX.Length)
                    break;

                // compute the window
                double forwardUnknownMinValue = forwardUnknownX[i];
                double forwardUnknownMaxValue = forwardUnknownX[i];                
                double currPeakValue = forwardUnknownY[i];
                // compute an initial search window for the MF formula
                if (option.PeakWidthDynamic != null)
                {
                    // Dynamic window half-width is proportional to m/z plus a fixed mDa part, e.g.
                    // 20 ppm at m/z 500 adds 0.01 Da.
                    double add = forwardUnknownMinValue * ppmScaleToDalton
                                + mzLowLimit;
                    forwardUnknownMinValue -= add;
                    forwardUnknownMaxValue += add;
                }
                else if (option.PeakWidth != null)
                {
                    if (option.PeakWidthUnit == MassUnits.mDA)
                    {
                        // mDa windows can be asymmetric, using the low limit below the peak and
                        // the high limit above it.
                        forwardUnknownMinValue -= mzLowLimit;
                        forwardUnknownMaxValue += mzHighLimit;
                    }
                    else // ppm, already in the form of center - width
                    {
                        double add = forwardUnknownMinValue * ppmScaleToDalton;
                        forwardUnknownMinValue -= add;
                        forwardUnknownMaxValue += add;
                    }
                }

                // Skips library peaks below the window; running off the end ends the whole walk,
                // since later walked peaks have higher m/z.
                while (forwardLibX[lib_i] < forwardUnknownMinValue)
                {
                    lib_i++;
                    if (lib_i >= forwardLibX.Length)
                    {
                        pointerIsEnd = true;
                        break;
                    }
                }
                if (pointerIsEnd) // break outer loop
                    break;
                // The peak is matched only if the first library peak at or above the lower bound
                // also lies below the upper bound; otherwise the library pointer stays for the
                // next walked peak.
                if (forwardLibX[lib_i] >= forwardUnknownMinValue && forwardLibX[lib_i] <= forwardUnknownMaxValue)                
                // assume only one window length
                {
                   numerator += Math.Sqrt(currPeakValue * forwardLibY[lib_i]);
                   totalLibScore += forwardLibY[lib_i];
                   lib_i++;
                   nPeaksMatched++;
                }
            }

            double finalScore = 0;
            // No intensity, or no matched peaks (which leaves totalLibScore at zero), scores 0
            // instead of dividing by zero.
            if (totalUnknownScore == 0 || totalLibScore == 0)
            {
                 finalScore = 0;
            }
            else
            {
                if (option.SearchType == SearchType.Forward)
                {
                    // in case of forward search, use all the peaks from the library
                    totalLibScore = 0;
                    // Forward mode replaces the matched-only sum with the whole library intensity,
                    // so unmatched library peaks lower the score; reverse mode keeps only the
                    // matched query intensity.
                    for (int k = 0; k < forwardLibY.Length; k++)
                        totalLibScore += forwardLibY[k];
                }
                // basic formula: 100 x Sum(sqrt(X[i]*X'[i]))^2/(Sum(X[i])*Sum(X'[i]))
                finalScore = (Math.Pow(numerator, 2)) / (totalUnknownScore * totalLibScore);

                // Capped at 1 before scaling. Example: identical spectra with intensities {100,
                // 50} give numerator 100 + 50 = 150, so 150² / (150 × 150) = 1, scoring 100.
                if (finalScore > 1)
                {
                    finalScore = 1;
                }
            }

            return finalScore * 100;
        }

        /// <summary>
        /// Rejects null arrays, arrays of unequal length and empty spectra with ArgumentException
        /// before normalization indexes yvals[0].
        /// </summary>
        private void ValidateInput(double[] xvals, double[] yvals)
        {
            if (xvals == null || yvals == null)
            {
                throw new ArgumentException("X and Y arrays cannot be null");
            }
            if (xvals.Length != yvals.Length)
            {
                throw new ArgumentException("X and Y arrays must contains the same number of points");
            }
            if (xvals.Length == 0)
            {
                throw new ArgumentException("Zero spectrum points");
            }
        }
        /// <summary>
        /// Rescales intensities in place so the tallest peak becomes 100, e.g. {20, 50, 10} becomes
        /// {40, 100, 20}; xvals is not changed.
        /// </summary>
        private void Normalize(double[] xvals, double[] yvals)
        {
            int maxIndex = 0;
            double maxValue = yvals[maxIndex];
            for (int i = 1; i < yvals.Length; i++)
            {
                if (yvals[i] > maxValue)
                {
                    maxIndex = i;
                    maxValue = yvals[i];
                }
            }
            for (int i = 0; i < yvals.Length; i++)
            {
                yvals[i] = (yvals[i] / maxValue) * 100;
            }
        }
    }
}
