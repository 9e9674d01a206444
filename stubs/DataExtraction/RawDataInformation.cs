// Stand-in for the instrument maker's data extraction library (not served by any registry).
// It reads the .brml layout described in the README; only the members that Brml2Topas calls.
namespace BrukerAXS.Common.DataExtraction
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// One RawData part: its status, its scan ranges and the instrument it was measured with.
    /// </summary>
    public class RawDataInformation
    {
        public enum MeasStatus
        {
            Unknown,
            NotMeasured,
            Measured,
            MeasuredBeforeXCEL,
            MeasuredWithAntiScatter,
            NotMeasuredMigrated
        }

        internal RawDataInformation(XElement rawData)
        {
            string status = rawData.Element("MeasurementStatus")?.Value;
            // A missing or unlisted status text is Unknown, the first name of the enum.
            this.MeasurementStatus = Enum.GetValues<MeasStatus>().FirstOrDefault(s => s.ToString() == status);

            this.ScanInfos = rawData.Elements("DataRoutes").Elements("DataRoute").Select(route => new ScanInfo(route)).ToList();

            XElement fixedInformation = rawData.Element("FixedInformation");
            XElement instrument = fixedInformation?.Element("Instrument");
            this.PrimaryTrack = TrackInfo.Read(instrument?.Element("PrimaryTracks"));
            this.SecondaryTrack = TrackInfo.Read(instrument?.Element("SecondaryTracks"));
            this.TubeInfo = this.PrimaryTrack?.TubeInfo;

            XElement detectors = fixedInformation?.Element("Detectors");
            if (detectors != null)
            {
                this.DetectorInfo = new DetectorInfo(detectors.Elements("InfoData").Select(d => new InfoDataReader(d)).ToList());
            }
        }

        public MeasStatus MeasurementStatus { get; }

        public List<ScanInfo> ScanInfos { get; }

        public TubeInfo TubeInfo { get; }

        public DetectorInfo DetectorInfo { get; }

        public TrackInfo PrimaryTrack { get; }

        public TrackInfo SecondaryTrack { get; }
    }
}
