// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    /// <summary>
    /// The load state and the creating version of an opened file.
    /// </summary>
    public class ExperimentFileManager
    {
        public bool IsLoadedSuccessfully { get; internal set; }

        /// <summary>
        /// The CreatingVersion text of experimentCollection.xml.
        /// </summary>
        public string Version { get; internal set; }
    }
}
