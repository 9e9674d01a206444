// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// The parts of one .brml file (a zip of XML parts), read when the file is opened.
    /// </summary>
    public class DataExtraction
    {
        private static readonly Regex RawDataPart = new Regex(@"^Experiment0/RawData(\d+)\.xml$");

        // The RawData parts as text, in the order of their number.
        private readonly List<string> rawDataParts = new List<string>();

        private DataExtraction()
        {
            this.ExperimentFileManager = new ExperimentFileManager();
        }

        public ExperimentFileManager ExperimentFileManager { get; }

        /// <summary>
        /// Does not throw for a bad file: a missing file, one that is not a zip, or one whose
        /// experimentCollection.xml is missing or not XML is returned as not loaded.
        /// </summary>
        public static DataExtraction ExtractDataFromFile(string path)
        {
            var result = new DataExtraction();
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    ZipArchiveEntry collection = zip.GetEntry("experimentCollection.xml");
                    if (collection == null)
                    {
                        return result;
                    }

                    XDocument doc = XDocument.Parse(ReadText(collection));
                    result.ExperimentFileManager.Version = doc.Root.Element("CreatingVersion")?.Value;

                    var parts = from entry in zip.Entries
                                let match = RawDataPart.Match(entry.FullName)
                                where match.Success
                                orderby long.Parse(match.Groups[1].Value)
                                select ReadText(entry);
                    result.rawDataParts.AddRange(parts);
                    result.ExperimentFileManager.IsLoadedSuccessfully = true;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                result.ExperimentFileManager.IsLoadedSuccessfully = false;
            }

            return result;
        }

        /// <summary>
        /// Only files whose major version is 3 or more hold the DataRoutes layout that this reader
        /// knows.
        /// </summary>
        public static bool IsVersionValidForReading(string version)
        {
            return int.TryParse(version?.Split('.')[0], out int major) && major >= 3;
        }

        /// <summary>
        /// One entry per RawData part, in the order of its number; null where a part is not
        /// well-formed XML.
        /// </summary>
        public List<RawDataInformation> RetrieveScanInformation()
        {
            try
            {
                return this.rawDataParts.Select(text => new RawDataInformation(XDocument.Parse(text).Root)).ToList();
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static string ReadText(ZipArchiveEntry entry)
        {
            using (var reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
