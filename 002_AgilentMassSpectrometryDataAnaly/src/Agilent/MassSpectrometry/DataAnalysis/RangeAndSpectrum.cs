namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Unit of a peak width. ppm comes first so that it is the enum's default value.
    /// </summary>
    public enum MassUnits { ppm, mDA }

    // a mass range; see ICenterWidthPpmRange and IMinMaxRange for its two forms
    public interface IRange
    {
    }

    public interface ICenterWidthPpmRange : IRange
    {
        double Center { get; }
    }

    public interface IMinMaxRange : IRange
    {
        double Min { get; }
        double Max { get; }
    }

    /// <summary>
    /// A range given by center and width in ppm; the search takes Center as the ppm tolerance.
    /// </summary>
    public class CenterWidthPpmRange : ICenterWidthPpmRange
    {
        double _center, _width;

        public CenterWidthPpmRange(double center, double width)
        {
            _center = center; _width = width;
        }
        public double Center { get { return _center; } }
        public double Width { get { return _width; } }
    }

    /// <summary>
    /// A range given by its two ends; as a peak width in mDa, Min widens below a peak and Max above it.
    /// </summary>
    public class MinMaxRange : IMinMaxRange
    {
        double _min, _max;

        public MinMaxRange(double min, double max)
        {
            _min = min; _max = max;
        }
        public double Min { get { return _min; } }
        public double Max { get { return _max; } }
    }

    // the points of a spectrum: m/z values and their abundances, in the same order
    public interface IFXArrayStore
    {
        double[] GetXArray();
        float[] GetYArray();
    }

    public interface IMSDetails
    {
        bool CollisionEnergyIsDynamic { get; }
        double CollisionEnergy { get; }
    }

    public interface IMassSpecDescription
    {
        IMSDetails MSDetails { get; }
    }

    // a measured spectrum as a caller hands it in; XYStore holds its points (an IFXArrayStore)
    public interface IMassSpectrum
    {
        object XYStore { get; }
        IMassSpecDescription Description { get; }
    }
}
