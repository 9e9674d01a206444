// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System.Collections.Generic;

    /// <summary>
    /// The detectors that the file lists.
    /// </summary>
    public class DetectorInfo
    {
        internal DetectorInfo(List<InfoDataReader> detectors)
        {
            this.Detectors = detectors;
        }

        public List<InfoDataReader> Detectors { get; }
    }
}
