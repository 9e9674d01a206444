namespace BrmlToTopas
{
    using bd = BrukerAXS.Common.DataExtraction;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// This reads a brml file through the data extraction library and writes each imported scan
    /// range as a TOPAS block in braces after a range count.
    /// </summary>
    internal class Program
    {
        #region Code

        #region ENUMS and STRUCTS

        /// <summary>
        /// Common values for entities that have a reason to
        /// not hold a real value. There are use "huge invalid values"
        /// instead of lone -1.0f, because Topas resticts to use negative values as valid data. 
        /// </summary>
        public enum ECommon
        {
            /// <summary>
            /// some Topas interfaces allow to use "Other" values. This needs to be handled accordingly then.
            /// </summary>
            Other = -3,

            // we need the "invalids", a lone -1.0f would be confused with validdata

            /// <summary>
            /// We need this value for Topas4 compatibility
            /// but be can only use it, if we have a value of at least 1.0 for the other. 
            /// </summary>
            UnknownArgument = -1,

           
            /// <summary>
            /// The catchall Value.
            /// </summary>
            None = 0,

            /// <summary>
            /// maximum number of autodrives available
            /// </summary>
            MaxDrive = 19,

            /// <summary>
            /// Element content of this magnitude should be interpreted as unknown.
            /// </summary>
            Unknown = 9999,
        }

        /// <summary>
        /// This holds one scan range as read by ImportRange. Fields that have no value get 9999
        /// (ECommon.Unknown) or NaN instead of -1, because negative numbers can be valid data.
        /// </summary>
        public struct TopasData
        {
            /// <summary>
            /// The tubes anode material. {"W", "Ag", "Cr", "Cu", "Fe", "Mn", "Mo", "Rh", "Co", "Other"}
            /// </summary>
            public string Anode;

            /// <summary>
            /// The experimentally determined or assiged kAlpha1 wave length. 
            /// </summary>
            public float KA1;

            /// <summary>
            /// The experimentally determined or assiged kAlpha2 wave length. 
            /// </summary>
            public float KA2;

            /// <summary>
            /// The experimentally determined or assiged kBeta wave length. 
            /// </summary>
            public float KB;

            /// <summary>
            /// The interatity ratio of kAlpha1 to kAlpha2 wave length.
            /// </summary>
            public float KA2Ratio;

            /// <summary>
            /// Averaged k-Alpha wavelength as found by the automatic up-grade software in the instrument.
            /// </summary>
            public float KAActual;

            /// <summary>
            /// The detector the instrument is currently equipped with
            /// </summary>
            public string Detector;

            public float DetectorOpeningAngle;

            /// <summary>
            /// true=LynxEye 0D, false='not LynxEye 0D'
            /// </summary>
            public bool LynxEye0D;

            /// <summary>
            /// length of the equitorial sample profile; rather the width of a line. given in Millimeter
            /// </summary>
            public float SampleLengthEquitorial;

            /// <summary>
            /// The radius of the primary track
            /// </summary>
            public float RadiusPrimary;

            /// <summary>
            /// The distance from the center of the instrument to the detector, given in Millimiter
            /// </summary>
            public float RadiusSecondary;

            /// <summary>
            /// Width of the divengence slit, given in Millimiter
            /// </summary>
            public float DivergenceSlitOpening;

            /// <summary>
            /// Opening of the slit on the secondary side (anti-scatter slit)
            /// </summary>
            public float AntiscatterSlitOpening;

            /// <summary>
            /// Width of the detector slit; 9999=information not available
            /// </summary>
            public float DetectorSlitOpening;

            /// <summary>
            ///  length of x-ray line focus filament; rather width of a line. given in Millimeter
            /// </summary>
            public float FilamentLength;

            /// <summary>
            /// length of vertical profile of sample; rather height of a line. given in Millimeter
            /// </summary>
            public float SampleLengthAxial;

            /// <summary>
            /// length of receiving slit; this is for HighScore
            /// </summary>
            public float ReceivingSlitLength;

            /// <summary>
            /// axial divergence
            /// negative numbers are angular openings and positive the absolute axial divergence (used on primary side)
            /// in degree
            /// </summary>
            public System.Nullable<float> SollerSlitOpeningPrimary;

            /// <summary>
            /// axial divergence
            /// negative numbers are angular openings and positive the absolute axial divergence (used on secondary side)
            /// in degree
            /// </summary>
            public System.Nullable<float> SollerSlitOpeningSecondary;

            /// <summary>
            /// The axis which is scanned for the given range. Given as the internal spelling. <br/>
            /// <br/> Given as a String.
            /// As in "TwoTheta", "OmegaTheta", "Theta", "Chi", "Phi", "Gamma", "TwoThetaOmega", "Psi" or "PhiRotation"
            /// </summary>
            public string ScanAxis;

            /// <summary>
            /// As in "Locked Coupled/Coupled Two/Angular Range", "Locked Coupled/TwoThetaOmega", "Moving Detector", "2D Moving Detector", "User Defined"
            /// "SinglePosition", "TASE", "EnergyScan", "Grid", "2D Grid", "Hybrid2D", "AreaScan"
            /// </summary>
            public string ScanType;

            /// <summary>
            /// As the name suggests, angular start position of the range, given in Degree.
            /// </summary>
            public float Start;

            /// <summary>
            /// As the name suggests, angular stop position of the range, given in Degree.
            /// </summary>
            public float Stop;

            /// <summary>
            /// As the name suggests, angular step size of the range, given in Degree.
            /// </summary>
            public float StepSize;

            /// <summary>
            /// As the name suggests, the counting time per step.
            /// </summary>
            public float TimePerStep;

            /// <summary>
            /// The length of the raw Data; equals number of steps
            /// </summary>
            public int Length;

            public double[] xData;
            public double[] yData;
            public double[] timeData;
        };


        #endregion

        #region members

        private static StreamWriter topasFile;

        #endregion

        #region methods

        static void Main(string[] args)
        {
            if (args.Count() < 1)
            {
                System.Console.WriteLine("Brml2Topas: Conversion of brml files into TOPAS readable format");
                System.Console.WriteLine();
                System.Console.WriteLine("usage: Brml2Topas input_filename [output_filename]");
                System.Console.WriteLine("       The input_filename must be a valid path to a brml file.");
                System.Console.WriteLine("       If a file extension is not given, brml is assumed.");
                System.Console.WriteLine("       If no output_filename is given, a file with the same name");
                System.Console.WriteLine("       as the input_filename but with a xy extension is written.");
                System.Console.WriteLine();
                return;
            }

            var inFilePath = args[0];
            string outFilePath;
            // Any arguments after the second are ignored.
            if (args.Count() > 1)
            {
                outFilePath = args[1];
            }
            else
            {
                // The default output path is the input path as typed, with its extension changed
                // to .xy. This happens before ".brml" is added and before the path is made
                // absolute, so a relative input gives a relative output.
                outFilePath = Path.ChangeExtension(inFilePath, ".xy");
            }

            var ext = Path.GetExtension(inFilePath);
            if (!string.IsNullOrEmpty(ext))
            {
                // The extension check ignores case, so "x.BRML" is accepted. A name with no
                // extension at all gets ".brml" added.
                ext = ext.ToLower();
                if (ext != ".brml")
                {
                    System.Console.WriteLine("Error: only files with extension brml can be converted.");
                    return;
                }
            }
            else
            {
                inFilePath += ".brml";
            }

            if (!Path.IsPathRooted(inFilePath))
            {
                inFilePath = Path.GetFullPath(inFilePath);
            }

            try
            {
                bd.DataExtraction dataE = bd.DataExtraction.ExtractDataFromFile(inFilePath);
                if (dataE == null || !dataE.ExperimentFileManager.IsLoadedSuccessfully)
                {
                    System.Console.WriteLine("Error: xml read error. The brml file \"{0}\" could not be loaded.", inFilePath);
                    return;
                }

                string version = dataE.ExperimentFileManager.Version;
                // Files whose version the library will not read are turned away before any output
                // file is created.
                if (!bd.DataExtraction.IsVersionValidForReading(version))
                {
                    System.Console.WriteLine("Error: the brml file version " + version + " is too old for conversion.");
                    return;
                }

                var rawinfos = dataE.RetrieveScanInformation();
                if (rawinfos == null)
                {
                    System.Console.WriteLine("Error: xml read error. The scan information could not be read.");
                    return;
                }

                System.Console.WriteLine("Converting file \"" + inFilePath + "\" to \"" + outFilePath + "\"");

                WriteTopasFile(outFilePath, rawinfos);

                System.Console.WriteLine("Success");
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error: " + ex.Message);
            }
        }

        private static void WriteTopasFile(string fileName, IEnumerable<bd.RawDataInformation> rawinfos)
        {
            // The writer is kept in a static field so the WriteParameter overloads can reach it.
            // Only one file can be open at a time.
            topasFile = new StreamWriter(fileName);

            try
            {
                // number of ranges
                int numRanges = 0;
                // The count takes the ranges of every status that ImportRange writes: all but
                // NotMeasured and Unknown.
                foreach (var rawInfo in rawinfos)
                {
                    if (rawInfo.ScanInfos.Any() && rawInfo.MeasurementStatus != bd.RawDataInformation.MeasStatus.NotMeasured && rawInfo.MeasurementStatus != bd.RawDataInformation.MeasStatus.Unknown)
                    {
                        numRanges += rawInfo.ScanInfos.Count();
                    }
                }
                // This is the only parameter written to the file. It is written before any range
                // block, so rawinfos is enumerated twice and must give the same sequence both
                // times.
                WriteParameter("_num_ranges", numRanges);

                foreach (var rawinfo in rawinfos)
                {
                    if (rawinfo.ScanInfos.Count() > 0)
                    {
                        // The range number starts again at zero for each raw data entry and counts
                        // skipped ranges as well, so it is the position inside the entry, not the
                        // position in the output.
                        int rangeNumber = 0;
                        foreach (var scanInfo in rawinfo.ScanInfos)
                        {
                            // Ranges that are not imported are left out of the file with no
                            // marker; _num_ranges does not count them either.
                            if (ImportRange(rawinfo, scanInfo, rangeNumber, out TopasData data))
                            {
                                topasFile.WriteLine("{");

                                // The four branches pick the layout from which arrays are present:
                                // x, y and time; start, stop, count with y and time; x and y; or
                                // start, stop, count with y only. "_vct" is written only when
                                // counting times are present.
                                if (data.xData != null && data.xData.Any() && data.timeData != null && data.timeData.Any())
                                {
                                    topasFile.WriteLine("_vct");
                                    // The loop runs over yData.Length and indexes xData and
                                    // timeData with the same index, so those arrays must hold at
                                    // least as many entries as yData.
                                    for (int i = 0; i < data.yData.Length; i++)
                                    {
                                        topasFile.WriteLine(data.xData[i].ToString() + " " + data.yData[i].ToString() + " " + data.timeData[i].ToString());
                                    }
                                }
                                else if (data.timeData != null && data.timeData.Any())
                                {
                                    topasFile.WriteLine("_vct");
                                    // The point count is the number of intensities, not a value
                                    // worked out from start, stop and step, so the header always
                                    // matches the lines written below it.
                                    topasFile.WriteLine("_start_finish_npts {0} {1} {2}", scanInfo.Start, scanInfo.Stop, data.yData.Count());
                                    for (int i = 0; i < data.yData.Length; i++)
                                    {
                                        topasFile.WriteLine(data.yData[i].ToString() + " " + data.timeData[i].ToString());
                                    }
                                }
                                else if (data.xData != null && data.xData.Any())
                                {
                                    for (int i = 0; i < data.yData.Length; i++)
                                    {
                                        topasFile.WriteLine(data.xData[i].ToString() + " " + data.yData[i].ToString());
                                    }
                                }
                                else
                                {
                                    topasFile.WriteLine("_start_finish_npts {0} {1} {2}", scanInfo.Start, scanInfo.Stop, data.yData.Count());
                                    for (int i = 0; i < data.yData.Length; i++)
                                    {
                                        topasFile.WriteLine(data.yData[i].ToString());
                                    }
                                }

                                topasFile.WriteLine("}");
                            }

                            rangeNumber += 1;
                        }
                    }
                }

                // The writer is closed on both paths. The catch closes it and rethrows, so Main
                // reports the error, and a partly written file stays on disk.
                topasFile.Close();
            }
            catch (Exception)
            {
                topasFile.Close();
                throw;
            }
        }

        /// <summary>
        /// Skips an empty value, so nothing is written for it.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        private static void WriteParameter(string parameter, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // Every parameter ends with a space instead of a line break, so the parameters written
            // in a row share one line.
            topasFile.Write(parameter + " " + value + " ");
        }

        /// <summary>
        /// Skips an unknown value, so nothing is written for it.
        /// <br/>
        /// This is an overload, wich particularly takes values of type single, which in this project means: floats.
        /// <br/>
        /// Value 0 is not skipped, but treated as valid, but the invalid 9999 is.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        private static void WriteParameter(string parameter, float value)
        {
            // The float is compared with 9999 exactly, so a value such as 9999.5 is written.
            // Values that are zero or negative are written as well.
            if (value == (int)ECommon.Unknown)
            {
                // we do not even have the keyword here
                return;
            }

            topasFile.Write(parameter + " " + value.ToString() + " ");
        }

        /// <summary>
        /// Skips an empty or unknown value, so nothing is written for it.
        /// <br/>
        /// This is an overload, wich particularly takes values of type Nullable single, which in this project means: Nullable floats.
        /// <br/>
        /// Value 0 is not skipped, but treated as valid, but null and the invalid 9999 is.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        private static void WriteParameter(string parameter, System.Nullable<float> value)
        {
            // Null and 9999 are skipped. The Nullable ToString gives the same text as the float it
            // holds.
            if (value.HasValue && ((float)value) != (int)ECommon.Unknown)
            {
                topasFile.Write(parameter + " " + value.ToString() + " ");
            }
           
        }

        /// <summary>
        /// Reads the TOPAS data and other information from the BRML for the specified range.
        /// </summary>
        /// <param name="rawDataInformation"></param>
        /// <param name="scanInfo"></param>
        /// <param name="rangeNumber"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool ImportRange(bd.RawDataInformation rawDataInformation, bd.ScanInfo scanInfo, int rangeNumber, out TopasData data)
        {
            data = new TopasData { };
            // Only NotMeasured is rejected here. Any other status that the switch below does not
            // list is rejected there and gets the ScanType "Unknown".
            if (rawDataInformation.MeasurementStatus == bd.RawDataInformation.MeasStatus.NotMeasured)
                // skip the ones, which are not measured
            {
                data.ScanType = "Unmeasured";
                return false;
            }

            // When there is no tube info, the wavelengths are set to 9999 so the float
            // WriteParameter skips them. A tube parameter that is missing becomes NaN through
            // GetFloatValue, and NaN is not skipped.
            if (rawDataInformation.TubeInfo is bd.TubeInfo tubeInfo)
            {
                data.Anode = tubeInfo.Parameter("TubeMaterial")?.Value;

                data.KA1 = GetFloatValue(tubeInfo.Parameter("WaveLengthAlpha1"));
                data.KA2 = GetFloatValue(tubeInfo.Parameter("WaveLengthAlpha2"));
                data.KB = GetFloatValue(tubeInfo.Parameter("WaveLengthBeta"));
                data.KA2Ratio = GetFloatValue(tubeInfo.Parameter("WaveLengthRatio"));
                data.KAActual = GetFloatValue(tubeInfo.Parameter("WaveLengthAverage"));
            }
            else
            {
                data.KA1 = (int)ECommon.Unknown;
                data.KA2 = (int)ECommon.Unknown;
                data.KB = (int)ECommon.Unknown;
                data.KA2Ratio = (int)ECommon.Unknown;
                data.KAActual = (int)ECommon.Unknown;
            }

            // "Unknown" is not handled & not possible!
            switch (rawDataInformation.MeasurementStatus)
            {
                case bd.RawDataInformation.MeasStatus.Measured:
                case bd.RawDataInformation.MeasStatus.MeasuredBeforeXCEL:
                case bd.RawDataInformation.MeasStatus.MeasuredWithAntiScatter:
                case bd.RawDataInformation.MeasStatus.NotMeasuredMigrated:
                    if (scanInfo != null)
                    {
                        data.TimePerStep = scanInfo.TimePerStep;

                        int scanInfoCount = 0;
                        // Axis, scan type and range limits come only from the first scan info of
                        // the entry. Start, stop and step still come from the scanInfo passed in.
                        foreach (var entryScanInfo in rawDataInformation.ScanInfos)
                        {
                            scanInfoCount++;

                            if (scanInfoCount == 1)
                            {
                                if (entryScanInfo.XAxisInfo.Count > 0)
                                {
                                    data.ScanAxis = entryScanInfo.XAxisInfo[0].Name;
                                }
                                else
                                {
                                    data.ScanAxis = entryScanInfo.Name;
                                    // This replaces the name set on the line above, so ScanAxis is
                                    // always "TwoTheta" when the first scan has no x-axis info.
                                    data.ScanAxis = "TwoTheta"; // workaround for HighScore Plus 5.0
                                }

                                // resolves the possibilities from MEASUREMENTSTEPNODE and XAXISNODE
                                data.ScanType = entryScanInfo.ScanType;

                                data.Start = scanInfo.Start;
                                data.Stop = scanInfo.Stop;
                                data.StepSize = scanInfo.Increment;
                            }
                        }

                        // When the entry has no scan infos at all, axis and range are set to empty
                        // and zero instead of being left unset.
                        if (scanInfoCount == 0)
                        {
                            data.ScanAxis = "";
                            data.Start = 0;
                            data.Stop = 0;
                            data.StepSize = 0;
                        }

                        data.yData = scanInfo.Values.ToArray();

                        // Counting times are kept only when there is exactly one per intensity,
                        // because the writer indexes timeData with the same index as yData.
                        if (scanInfo.TimeValues.Count == scanInfo.Values.Count)
                        {
                            data.timeData = scanInfo.TimeValues.ToArray();
                        }

                        // xData is never filled from the file, so the writer always takes a branch
                        // that has no explicit x values.
                        data.xData = null;

                        // timeData is cleared here on every imported range, so the count check
                        // above never takes effect and the writer always falls to a branch without
                        // counting times.
                        data.timeData = null;
                    }

                    if (rawDataInformation.DetectorInfo != null && rawDataInformation.DetectorInfo.Detectors != null)
                    {
                        // The loop always ends at the first detector, on every path, so only that
                        // detector is looked at. An angular opening is used before a linear one,
                        // and a linear opening marks the detector as LynxEye 0D.
                        foreach (var detectorPhys in rawDataInformation.DetectorInfo.Detectors)
                        {
                            data.Detector = detectorPhys.VisibleName;

                            var openingAngle = detectorPhys.Parameter("AngularOpening");
                            if (openingAngle != null && openingAngle.Value != null)
                            {
                                // If the angular opening does not parse, the linear opening is not
                                // tried, and the opening angle and the LynxEye flag keep their
                                // defaults.
                                if (!float.TryParse(openingAngle.Value, out float oAngle))
                                {
                                    break;
                                }

                                data.DetectorOpeningAngle = oAngle;
                                data.LynxEye0D = false;

                                break;
                            }

                            var linearOpening = detectorPhys.Parameter("LinearOpening");
                            if (linearOpening == null || linearOpening.Value == null || !float.TryParse(linearOpening.Value, out float lOpening))
                            {
                                break;
                            }

                            data.DetectorOpeningAngle = lOpening;
                            data.LynxEye0D = true;

                            break;
                        }


                    }

                    if (rawDataInformation.PrimaryTrack != null)
                    {
                        data.RadiusPrimary = (float)rawDataInformation.PrimaryTrack.Radius;
                    }

                    if (rawDataInformation.SecondaryTrack != null)
                    {
                        data.RadiusSecondary = (float)rawDataInformation.SecondaryTrack.Radius;
                    }

                    // The Soller slits stay null when missing, while the other slits below get
                    // 9999. The Nullable WriteParameter overload skips both.
                    data.SollerSlitOpeningPrimary = ValidPhysicalValue(EvaluateSollerSlit(rawDataInformation.PrimaryTrack));

                    // The flag that marks fixed sample illumination is thrown away, so a
                    // fixed-height value cannot be told apart from a slit width here.
                    var physicalValue = EvaluateSlitMount(rawDataInformation.PrimaryTrack, out _);
                    if (physicalValue != null)
                    {
                        data.DivergenceSlitOpening = physicalValue.ToFloat();
                    }
                    else
                    {
                        data.DivergenceSlitOpening = (int)ECommon.Unknown;
                    }

                    data.SollerSlitOpeningSecondary = ValidPhysicalValue(EvaluateSollerSlit(rawDataInformation.SecondaryTrack));

                    physicalValue = EvaluateSlitMount(rawDataInformation.SecondaryTrack, out _);
                    if (physicalValue != null)
                    {
                        data.AntiscatterSlitOpening = physicalValue.ToFloat();
                    }
                    else
                    {
                        data.AntiscatterSlitOpening = (int)ECommon.Unknown;
                    }

                    physicalValue = EvaluateDetectorSlit(rawDataInformation.SecondaryTrack);
                    if (physicalValue != null)
                    {
                        data.DetectorSlitOpening = physicalValue.ToFloat();
                    }
                    else
                    {
                        data.DetectorSlitOpening = (int)ECommon.Unknown;
                    }
                    
                    break;

                default:

                    data.ScanType = "Unknown";
                    return false;
            }

            return true;
        }


        /// <summary>
        /// This returns null when there is no track or no slit info. Fixed slit info comes before
        /// variable slit info, and for a variable slit the fields are tried in the order SlitWidth,
        /// OpeningDegree, FixedSampleIllumination, and the first one present is used.
        /// </summary>
        internal static PhysicalValue<double> EvaluateSlitMount(bd.TrackInfo track, out bool fixedSampleIllumination)
        {
            PhysicalValue<double> physVal = null;
            fixedSampleIllumination = false;
            if (track == null)
            {
                return physVal;
            }

            // read flixed height as "optional output limiting slit" value
            if (track.FlixedSlitInfo != null)
            {
                physVal = GetPhysicalValue(track.FlixedSlitInfo, "Height");  // HOTFIX
                fixedSampleIllumination = true;
            }
            // or read variable slit mount value
            else if (track.VarSlitInfo != null)
            {
                // Read field "SlitWidth" (2014 and later - from 'VariableSlit3' or 'VAUTOMATIC_DIVERGENCESLIT1'
                physVal = GetPhysicalValue(track.VarSlitInfo, "SlitWidth");  // HOTFIX
                if (physVal != null)
                {
                    return physVal;
                }

                // Read field "OpeningDegree" (2013 and earlier - from 'VARIABLESLIT'
                physVal = GetPhysicalValue(track.VarSlitInfo, "OpeningDegree"); // HOTFIX
                if (physVal != null)
                {
                    return physVal;
                }

                // Read field "FixedSampleIllumination" - 2008 and earlier - from 'VARIABLESLIT'
                physVal = GetPhysicalValue(track.VarSlitInfo, "FixedSampleIllumination");  // HOTFIX
                // The flag is set whether or not FixedSampleIllumination is present. When it is
                // missing, the method returns null with the flag set to true.
                fixedSampleIllumination = true;
                if (physVal != null)
                {
                    return physVal;
                }
            }

            return physVal;
        }

        internal static PhysicalValue<double> EvaluateSollerSlit(bd.TrackInfo track)
        {
            if (track == null)
            {
                return null;
            }

            return GetPhysicalValue(track.Soller, "AxialDivergence");  // HOTFIX
        }

        internal static PhysicalValue<double> EvaluateDetectorSlit(bd.TrackInfo track)
        {
            if (track == null)
            {
                return null;
            }

            return GetPhysicalValue(track.DetectorSlitInfo, "SlitWidth"); // HOTFIX
        }

        private static PhysicalValue<double> GetPhysicalValue(bd.InfoDataReader element, string parameterName)
        {
            PhysicalValue<double> physVal = null;
            // This returns null when the element or the parameter is missing. The value is kept in
            // the unit that the file gives for it.
            if (element != null && element.Parameter(parameterName) != null) // HOTFIX
            {
                UnitSpec unit = UnitConverter.StringToUnit(true, element.Parameter(parameterName).Unit);
                physVal = new PhysicalValue<double>(unit, element.Parameter(parameterName).ValueAsDouble);
            }

            return physVal;

        }

        /// <summary>
        /// If the value is NULL, we return a Nullable NULL.
        /// <br/>
        /// Any other value is returned as a float.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static System.Nullable<float> ValidPhysicalValue(PhysicalValue<double> value)
        {
            if(value == null)
            {
                return null;
            }

            return value.ToFloat();
        }


        private static float GetFloatValue(bd.InfoDataReader.InfoDataParameter parameter)
        {
            // A missing parameter becomes NaN, not 9999. Because NaN never equals 9999,
            // WriteParameter would write it.
            return (float)(parameter?.ValueAsDouble ?? double.NaN);
        }
        #endregion
        #endregion
    }
}
