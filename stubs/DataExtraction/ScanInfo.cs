// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// One DataRoute: the scan range that its ScanInformation gives and one step for each Datum.
    /// </summary>
    public class ScanInfo
    {
        internal ScanInfo(XElement dataRoute)
        {
            XElement scan = dataRoute.Element("ScanInformation");
            this.Name = (string)scan?.Attribute("ScanName");
            this.ScanType = (string)scan?.Attribute("VisibleName");
            this.TimePerStep = (float)ReadNumber((string)scan?.Element("TimePerStep"));

            var axes = scan?.Elements("ScanAxes").Elements("ScanAxisInfo").ToList() ?? new List<XElement>();
            this.XAxisInfo = axes.Select(axis => new AxisInfo((string)axis.Attribute("AxisName"))).ToList();
            XElement first = axes.FirstOrDefault();
            this.Start = (float)ReadNumber((string)first?.Element("Start"));
            this.Stop = (float)ReadNumber((string)first?.Element("Stop"));
            this.Increment = (float)ReadNumber((string)first?.Element("Increment"));

            // A step is "time, absorption, 2theta, theta, counts": the first field is the
            // counting time, the last the intensity.
            foreach (string[] fields in dataRoute.Elements("Datum").Select(datum => datum.Value.Split(',')))
            {
                this.TimeValues.Add(ReadNumber(fields[0]));
                this.Values.Add(ReadNumber(fields[fields.Length - 1]));
            }
        }

        public string Name { get; }

        public string ScanType { get; }

        public List<AxisInfo> XAxisInfo { get; }

        public float Start { get; }

        public float Stop { get; }

        public float Increment { get; }

        public float TimePerStep { get; }

        public List<double> Values { get; } = new List<double>();

        public List<double> TimeValues { get; } = new List<double>();

        /// <summary>
        /// A number of the file, read with the invariant culture; NaN where it is not a number.
        /// </summary>
        internal static double ReadNumber(string text)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
        }

        public class AxisInfo
        {
            internal AxisInfo(string name)
            {
                this.Name = name;
            }

            public string Name { get; }
        }
    }
}
