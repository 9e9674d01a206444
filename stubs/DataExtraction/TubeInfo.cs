// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System.Xml.Linq;

    /// <summary>
    /// The tube mounted on the primary track: anode material and wave lengths as parameters.
    /// </summary>
    public class TubeInfo : InfoDataReader
    {
        internal TubeInfo(XElement element) : base(element)
        {
        }
    }
}
