/*
 * Exercises the spectral search engine against the library Lib writes. It covers the console
 * program, searches from arrays and from spectrum objects, library queries, score cutoffs, peak
 * tolerances, hit limits, bad input and option rules. Each test builds its own engine on the
 * shared file, and Search turns a peak string plus query conditions into one engine call. The
 * expected ids and scores follow from the spectra in Lib.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Compounds;
using Xunit;
using C = Agilent.MassSpectrometry.DataAnalysis.Compounds.CDBQuery.CDBCompare;
using F = Agilent.MassSpectrometry.DataAnalysis.Compounds.CDBQuery.CDBField;

// Main and the search print to the console, which the Main test captures.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.MassSpectrometry.DataAnalysis.MsMsSpectralSearch.Tests
{
    public class SearchEngineTests
    {
        #region Program, searches and library

        [Fact]
        public void Main_PrintsQueryRowsAndEverySpectrumCompared()
        {
            // Invariant culture makes the printed doubles match the expected text, e.g. 194.08
            // with a point.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The finally block restores the console even when Main throws, so later tests still
            // print normally.
            Console.SetOut(output);
            try { SearchEngine.Main(new[] { Lib.Path }); }
            finally { Console.SetOut(console); }
            // mass 190 to 196 and CE 10: spectra 1, 8 and 9; spectrum 8 has no record type, so the search skips it
            Assert.Equal("# of tables in the DataSet: 1|CompoundId: 1|CompoundId: 4|CompoundId: 4|"
                + "ExactMass: 194.08|ExactMass: 195|ExactMass: 195|SpectrumId: 1|SpectrumId: 8|SpectrumId: 9|"
                + "CollisionEnergyValue: 10|CollisionEnergyValue: 10|CollisionEnergyValue: 10|"
                + "MSRecordType: MSMS|MSRecordType: |MSRecordType: MSMS|cpdID=1, specID=1|cpdID=1, specID=2|"
                + "cpdID=1, specID=3|cpdID=1, specID=4|cpdID=2, specID=5|cpdID=2, specID=6|cpdID=3, specID=7|"
                + "cpdID=4, specID=9",
                output.ToString().TrimEnd().Replace(Environment.NewLine, "|"));
        }

        [Fact]
        public void SearchArrays_ScoresLibrarySpectraBestFirst()
        {
            // Spectrum 8 has no record type and spectrum 9 has no peaks, so only 1 to 7 are
            // scored.
            ISearchHit[] hits = Search("100:100 200:50", Opt(SearchType.Both));
            Assert.Equal("1,2,3,4,5,6,7", Ids(hits.OrderBy(h => h.SpectrumId)));
            Assert.Equal(hits.Select(h => h.CombinedScore).OrderByDescending(s => s), hits.Select(h => h.CombinedScore));
            // Spectrum 1 holds the same two peaks as the query, so both sides score 100 with 2
            // matched ions.
            Assert.Equal("100.0/100.0/100.0/2", Describe(hits.Single(h => h.SpectrumId == 1)));
        }

        [Theory]
        [InlineData(false, 12, "1,2,3,4,5,6,7")]
        [InlineData(true, 12, "1,7")]   // CE 10 is nearest; compound 2 has no CE anywhere; compound 4's spectrum has no peaks
        [InlineData(true, 28, "3,7")]   // spectra 2 and 3 tie at CE 30: the one with fewer points wins
        public void SearchSpectrum_ClosestCePicksOneSpectrumPerCompound(bool closest, double ce, string ids)
        {
            // Zero cutoffs and MaxHit -1 keep every scored spectrum, leaving only the closest-CE
            // choice to filter.
            SearchOption option = Opt(SearchType.Forward, 0, 0, -1);
            option.SearchClosestCe = closest;
            ISearchHit[] hits = Engine().Search(new Spectrum(ce, false, true), new CDBQuery(), option);
            Assert.Equal(ids, Ids(hits.OrderBy(h => h.SpectrumId)));
        }

        [Fact]
        public void Library_JoinsSpectraToCompoundsWithPeaksInMzOrder()
        {
            CDBData cdb = Engine().CdbData;
            DataTable tbl = cdb.QueryLibrary(new CDBQuery()).Tables[0];
            Assert.Equal("CompoundId:Int32 ExactMass:Double SpectrumId:Int32 CollisionEnergyValue:Double MSRecordType:String",
                string.Join(" ", tbl.Columns.Cast<DataColumn>().Select(c => c.ColumnName + ":" + c.DataType.Name)));
            // Row 3 is compound 1's spectrum 4, whose missing CE comes back as DBNull.Value.
            Assert.Equal(new object[] { 1, 194.08, 4, DBNull.Value, "MSMS" }, tbl.Rows[3].ItemArray);
            double[] x, y;
            // Spectrum 1 was written as 200:50 then 100:100; the points come back sorted by m/z.
            cdb.GetSpectralPoints(1, 1, out x, out y);
            Assert.Equal(new[] { 100.0, 200.0 }, x);
            Assert.Equal(new[] { 100.0, 50.0 }, y);
            cdb.GetSpectralPoints(4, 9, out x, out y);
            // A spectrum with no peaks yields null arrays rather than empty ones.
            Assert.Null(x);
            Assert.Null(y);
        }

        [Theory]
        [InlineData("1,8,9", F.ExactMass, C.GreatherOrEqual, 190.0, F.CollisionEnergyValue, C.Equal, 10)]
        [InlineData("5,6", F.CompoundId, C.Equal, 2, F.ExactMass, C.LessOrEqual, 180.0)]
        [InlineData("4,5,6,7", F.CollisionEnergyValue, C.Equal, null)]
        [InlineData("1,2,3,4,5,6,7,9", F.MSRecordType, C.NotEqual, null)]
        [InlineData("2,3", F.CollisionEnergyValue, C.NotEqual, 10)]   // a spectrum without CE fails any comparison with a value
        public void QueryLibrary_KeepsSpectraMeetingEveryCondition(string ids, params object[] conditions)
        {
            // Conditions arrive as field, comparison, value triples, with ints, doubles and nulls
            // straight from InlineData.
            DataTable tbl = Engine().CdbData.QueryLibrary(Query(conditions)).Tables[0];
            Assert.Equal(ids, string.Join(",", tbl.AsEnumerable().Select(r => r["SpectrumId"])));
        }

        #endregion

        #region Search rules

        // against spectrum 2 (100:100 150:20 200:50): forward 66.2, reverse 88.2, each with its own cutoff
        [Theory]
        [InlineData(SearchType.Forward, 20, 90, "66.2/-1.0/66.2/2")]
        [InlineData(SearchType.Reverse, 70, 80, "-1.0/88.2/88.2/2")]
        [InlineData(SearchType.Both, 20, 80, "66.2/88.2/88.2/2")]
        [InlineData(SearchType.Forward, 70, 80, "")]
        [InlineData(SearchType.Reverse, 20, 90, "")]
        [InlineData(SearchType.Both, 70, 80, "")]
        [InlineData(SearchType.Both, 20, 90, "")]
        public void Search_ScoresEachTypeAndAppliesItsCutoff(SearchType type, double forwardCutoff, double reverseCutoff, string hit)
        {
            // Describe prints forward/reverse/combined/matched; an unscored side shows -1.0, and
            // under Both the combined score here is the larger side, 88.2.
            ISearchHit[] hits = Search("100:100 200:50 300:50", Opt(type, forwardCutoff, reverseCutoff), F.SpectrumId, C.Equal, 2);
            Assert.Equal(hit, string.Join(",", hits.Select(Describe)));
        }

        // 100.001 against spectrum 7's peak at 100.000: 10 ppm, 1 mDa below
        [Theory]
        [InlineData("ppm", 20, 0, true)]
        [InlineData("ppm", 5, 0, false)]
        [InlineData("mDa", 2, 0, true)]
        [InlineData("mDa", 0, 2, false)]   // Max widens only above the peak
        [InlineData("dynamic", 5, 0.6, true)]
        [InlineData("dynamic", 5, 0.4, false)]   // overrides the default 20 ppm
        public void Search_MatchesPeaksWithinEachToleranceKind(string kind, double a, double b, bool match)
        {
            // The default window is replaced in every branch; 100.001 against 100.000 is 10 ppm
            // off and 1 mDa above.
            SearchOption option = Opt(SearchType.Forward);
            if (kind == "ppm")
                option.SetPeakWidth(new CenterWidthPpmRange(a, 0), MassUnits.ppm);
            else if (kind == "mDa")
                option.SetPeakWidth(new MinMaxRange(a, b), MassUnits.mDA);
            else
                option.SetPeakWidthDynamic(new ToleranceWindow(a, b));
            Assert.Equal(match ? 1 : 0, Search("100.001:100", option, F.SpectrumId, C.Equal, 7).Length);
        }

        // forward scores: spectrum 1 100, 3 99.7, 2 88.2, 4 to 7 66.7
        [Theory]
        [InlineData(3, 3, "1,3,2")]
        [InlineData(-1, 7, "1,3,2")]
        [InlineData(0, 0, "")]
        public void Search_KeepsMaxHitBestHits(long maxHit, int count, string best)
        {
            // MaxHit -1 keeps all 7 hits and 0 keeps none; Take(3) of no hits joins to "".
            ISearchHit[] hits = Search("100:100 200:50", Opt(SearchType.Forward, 0, 0, maxHit));
            Assert.Equal(count, hits.Length);
            Assert.Equal(best, Ids(hits.Take(3)));
        }

        /// <summary>
        /// The first three pass invalid arrays; closest CE with arrays has no CE to compare; a
        /// spectrum without a description, or with a dynamic CE, cannot supply one.
        /// </summary>
        public static TheoryData<Type, Func<ISearchEngine, object>> BadInputs = new TheoryData<Type, Func<ISearchEngine, object>>
        {
            { typeof(ArgumentException), e => e.Search(null, new double[1], new CDBQuery(), new SearchOption()) },
            { typeof(ArgumentException), e => e.Search(new double[2], new double[1], new CDBQuery(), new SearchOption()) },
            { typeof(ArgumentException), e => e.Search(new double[0], new double[0], new CDBQuery(), new SearchOption()) },
            { typeof(NotSupportedException), e => e.Search(new[] { 100.0 }, new[] { 1.0 }, new CDBQuery(), new SearchOption { SearchClosestCe = true }) },
            { typeof(ApplicationException), e => e.Search(new Spectrum(10, false, false), new CDBQuery(), new SearchOption { SearchClosestCe = true }) },
            { typeof(ApplicationException), e => e.Search(new Spectrum(0, true, true), new CDBQuery(), new SearchOption { SearchClosestCe = true }) },
        };

        [Theory]
        [MemberData(nameof(BadInputs))]
        public void Search_RejectsBadInput(Type exception, Func<ISearchEngine, object> search)
        {
            // Built outside the lambda, so a failure in the constructor is not counted as the
            // expected exception.
            ISearchEngine engine = Engine();
            Assert.Throws(exception, () => search(engine));
        }

        #endregion

        #region Option rules

        [Theory]
        [InlineData(MassUnits.ppm, "Must use CenterWidthPpmRange for ppm unit")]
        [InlineData(MassUnits.mDA, "Must use MinMaxRange for mDa unit")]
        public void SetPeakWidth_TakesOnlyTheRangeOfItsUnit(MassUnits unit, string message)
        {
            IRange ppm = new CenterWidthPpmRange(20, 0), mda = new MinMaxRange(1, 1);
            SearchOption option = new SearchOption();
            // A range of the wrong kind throws with the given message; the matching kind is then
            // accepted and the unit recorded.
            Assert.Equal(message, Assert.Throws<ArgumentException>(() => option.SetPeakWidth(unit == MassUnits.ppm ? mda : ppm, unit)).Message);
            option.SetPeakWidth(unit == MassUnits.ppm ? ppm : mda, unit);
            Assert.Equal(unit, option.PeakWidthUnit);
        }

        [Fact]
        public void ScoreCutoff_ExistsOnlyWhileForwardAndReverseAgree()
        {
            SearchOption option = new SearchOption();
            // A fresh option's combined getter throws; setting it writes one value to both sides,
            // after which it reads back.
            Assert.Throws<ApplicationException>(() => option.ScoreCutoff);
            option.ScoreCutoff = 50;
            Assert.Equal(new[] { 50.0, 50.0, 50.0 }, new[] { option.ScoreCutoff, option.ScoreForwardCutoff, option.ScoreReverseCutoff });
        }

        [Fact]
        public void SearchHitComparer_RejectsMixedSearchTypes()
        {
            // Hits scored under different search types cannot be ordered against each other.
            Assert.Throws<ApplicationException>(() => new SearchHitComparer().Compare(
                new SearchHit(1, 1, SearchType.Forward, 50, -1, 50, 1), new SearchHit(1, 2, SearchType.Both, 50, 90, 90, 1)));
        }

        #endregion

        #region Helpers

        static ISearchEngine Engine() { return new SearchEngine(Lib.Path); }

        /// <summary>
        /// Default cutoffs of 20 forward and 80 reverse, keeping at most 10 hits.
        /// </summary>
        static SearchOption Opt(SearchType type, double forwardCutoff = 20, double reverseCutoff = 80, long maxHit = 10)
        {
            return new SearchOption { SearchType = type, ScoreForwardCutoff = forwardCutoff, ScoreReverseCutoff = reverseCutoff, MaxHit = maxHit };
        }

        static CDBQuery Query(object[] conditions)
        {
            CDBQuery query = new CDBQuery();
            // A trailing group shorter than three throws IndexOutOfRangeException.
            for (int i = 0; i < conditions.Length; i += 3)
                query.AddCondition((F)conditions[i], (C)conditions[i + 1], conditions[i + 2]);
            return query;
        }

        static ISearchHit[] Search(string peaks, SearchOption option, params object[] conditions)
        {
            double[] x, y;
            Lib.Peaks(peaks, out x, out y);
            return Engine().Search(x, y, Query(conditions), option);
        }

        static string Ids(IEnumerable<ISearchHit> hits) { return string.Join(",", hits.Select(h => h.SpectrumId)); }

        static string Describe(ISearchHit h)
        {
            // F1 keeps one decimal, e.g. 66.2, and shows an unscored -1 as -1.0.
            return string.Format(CultureInfo.InvariantCulture, "{0:F1}/{1:F1}/{2:F1}/{3}", h.ForwardScore, h.ReverseScore, h.CombinedScore, h.NumMatchedIons);
        }

        // an input spectrum with peaks 100:100 200:50
        class Spectrum : IMassSpectrum, IFXArrayStore, IMassSpecDescription, IMSDetails
        {
            double _ce; bool _dynamic, _described;
            public Spectrum(double ce, bool dynamic, bool described) { _ce = ce; _dynamic = dynamic; _described = described; }
            /// <summary>
            /// Returns itself, so the engine reads the peaks through the IFXArrayStore members
            /// below.
            /// </summary>
            public object XYStore { get { return this; } }
            /// <summary>
            /// Null when not described, which the closest-CE search rejects with
            /// ApplicationException.
            /// </summary>
            public IMassSpecDescription Description { get { return _described ? this : null; } }
            public IMSDetails MSDetails { get { return this; } }
            public bool CollisionEnergyIsDynamic { get { return _dynamic; } }
            public double CollisionEnergy { get { return _ce; } }
            /// <summary>
            /// The same peaks as "100:100 200:50" in the array tests, with abundances given as
            /// floats.
            /// </summary>
            public double[] GetXArray() { return new[] { 100.0, 200.0 }; }
            public float[] GetYArray() { return new[] { 100f, 50f }; }
        }

        #endregion
    }
}
