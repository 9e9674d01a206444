// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The first TrackInfoData of a track list: its radius and the optics mounted on it.
    /// </summary>
    public class TrackInfo
    {
        private static readonly XName XsiType = XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance");

        private readonly XElement optics;

        private TrackInfo(XElement track)
        {
            this.optics = track.Element("MountedOptics");
            double.TryParse(track.Element("Radius")?.Attribute("Value")?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double radius);
            this.Radius = radius;
            this.TubeInfo = this.Optic("TubeInfoData") is XElement tube ? new TubeInfo(tube) : null;
            this.Soller = this.Reader("SollerInfoData");
            this.FlixedSlitInfo = this.Reader("FixedSlitInfoData");
            this.VarSlitInfo = this.Reader("VariableSlitInfoData");
            this.DetectorSlitInfo = this.Reader("DetectorSlitInfoData");
        }

        /// <summary>
        /// Null where the file holds no track in the list.
        /// </summary>
        internal static TrackInfo Read(XElement tracks)
        {
            XElement track = tracks?.Element("TrackInfoData");
            return track == null ? null : new TrackInfo(track);
        }

        public double Radius { get; }

        public InfoDataReader FlixedSlitInfo { get; }

        public InfoDataReader VarSlitInfo { get; }

        public InfoDataReader Soller { get; }

        public InfoDataReader DetectorSlitInfo { get; }

        internal TubeInfo TubeInfo { get; }

        private XElement Optic(string type)
        {
            return this.optics?.Elements("InfoData").FirstOrDefault(o => (string)o.Attribute(XsiType) == type);
        }

        private InfoDataReader Reader(string type)
        {
            return this.Optic(type) is XElement optic ? new InfoDataReader(optic) : null;
        }
    }
}
