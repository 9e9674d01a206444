/*
 * Runs the converter's entry point in the test process on .brml zips that the tests build or copy
 * into a temporary folder, then checks the console text and the .xy file written next to the
 * input. MakeBrml and RawData assemble the zip layout that DataExtraction reads, and Run captures
 * what Main prints.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using BrmlToTopas;
using Xunit;

namespace BrmlToTopas.Tests
{
  /// <summary>
  /// Runs the program's Main with the console captured. Main keeps its writer in a static field
  /// and the console is shared, so these tests stay in one class, which xunit runs serially.
  /// </summary>
  public class ProgramTests : IDisposable
  {
    /// <summary>
    /// One DataRoute with a TwoTheta axis from 1 to 2 in steps of 1 and two Datum steps. The last
    /// field of each Datum is read as the intensity, so this range gives the counts 5 and 6 and the
    /// header "_start_finish_npts 1 2 2" (start, finish, number of points).
    /// </summary>
    private const string Range =
      "<DataRoute><ScanInformation><ScanAxes><ScanAxisInfo AxisName=\"TwoTheta\"><Start>1</Start><Stop>2</Stop>" +
      "<Increment>1</Increment></ScanAxisInfo></ScanAxes></ScanInformation><Datum>1,5</Datum><Datum>1,6</Datum></DataRoute>";

    /// <summary>
    /// xunit builds a new instance for each test, so each test gets its own folder, and Dispose
    /// removes it recursively.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("brml2topas").FullName;

    public ProgramTests()
    {
      // The expected .xy lines use a dot as the decimal separator, so the current culture is set
      // to invariant before any run.
      CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    public void Dispose()
    {
      Directory.Delete(this.folder, true);
    }

    /// <summary>
    /// The args array is wrapped in an object[] so Invoke passes it as Main's single string[]
    /// parameter instead of spreading it. The finally block puts the real console back even when
    /// Main throws.
    /// </summary>
    private static string Run(params string[] args)
    {
      var console = new StringWriter();
      TextWriter original = Console.Out;
      Console.SetOut(console);
      try
      {
        typeof(UnitConverter).Assembly.EntryPoint.Invoke(null, new object[] { args });
      }
      finally
      {
        Console.SetOut(original);
      }
      return console.ToString();
    }

    /// <summary>
    /// fixedInformation is placed after DataRoutes, inside RawData, which is where
    /// RawDataInformation looks for FixedInformation.
    /// </summary>
    private static string RawData(string status, string fixedInformation = "")
    {
      return "<RawData><MeasurementStatus>" + status + "</MeasurementStatus><DataRoutes>" + Range + "</DataRoutes>" + fixedInformation + "</RawData>";
    }

    /// <summary>
    /// The entry names match the Experiment0/RawData&lt;n&gt;.xml pattern, and the part order
    /// follows i. Each writer is disposed before the zip, so every entry is flushed.
    /// </summary>
    private string MakeBrml(string name, string version, params string[] rawDataParts)
    {
      string path = Path.Combine(this.folder, name);
      using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
      {
        using (var writer = new StreamWriter(zip.CreateEntry("experimentCollection.xml").Open()))
        {
          writer.Write("<ExperimentCollection><CreatingVersion>" + version + "</CreatingVersion></ExperimentCollection>");
        }
        for (int i = 0; i < rawDataParts.Length; i++)
        {
          using (var writer = new StreamWriter(zip.CreateEntry("Experiment0/RawData" + i + ".xml").Open()))
          {
            writer.Write(rawDataParts[i]);
          }
        }
      }
      return path;
    }

    [Fact]
    public void ConvertsTheExampleIntoOneBlockPerMeasuredRange()
    {
      string input = Path.Combine(this.folder, "sample.brml");
      File.Copy(Path.Combine(AppContext.BaseDirectory, "sample.brml"), input);

      string output = Run(input);

      Assert.Contains("Success", output);
      string[] expected =
      {
        "_num_ranges 2 {", "_start_finish_npts 10 11 5", "120", "135", "310", "142", "118", "}",
        "{", "_start_finish_npts 20 20.5 6", "80", "95", "260", "410", "230", "90", "}",
      };
      // Two measured ranges, each in its own braces; only the first line carries _num_ranges.
      Assert.Equal(expected, File.ReadAllLines(Path.Combine(this.folder, "sample.xy")));

      // A tube that gives a wave length but no anode material must not stop the conversion.
      string tubeWithoutMaterial = "<FixedInformation><Instrument><PrimaryTracks><TrackInfoData><MountedOptics>" +
        "<InfoData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:type=\"TubeInfoData\"><WaveLengthAlpha1 Value=\"1.5406\" /></InfoData>" +
        "</MountedOptics></TrackInfoData></PrimaryTracks></Instrument></FixedInformation>";
      Assert.Contains("Success", Run(this.MakeBrml("tube.brml", "4.2", RawData("Measured", tubeWithoutMaterial))));
    }

    [Fact]
    public void CountsEveryRangeThatIsWritten()
    {
      // Of the three parts, only the Measured and MeasuredBeforeXCEL parts count as written
      // ranges, so the count is 2.
      string input = this.MakeBrml("mixed.brml", "4.2", RawData("Measured"), RawData("MeasuredBeforeXCEL"), RawData("NotMeasured"));

      Run(input);

      string[] lines = File.ReadAllLines(Path.ChangeExtension(input, ".xy"));
      Assert.Equal("_num_ranges 2 {", lines[0]);
      Assert.Equal(2, lines.Count(line => line == "}"));
    }

    [Fact]
    public void AddsTheExtensionAndNamesTheOutput()
    {
      string input = this.MakeBrml("plain.brml", "4.2", RawData("Measured"));

      // The input is given without an extension, and the run still finds plain.brml and writes
      // plain.xy.
      Run(Path.ChangeExtension(input, null));
      Assert.Equal(new[] { "_num_ranges 1 {", "_start_finish_npts 1 2 2", "5", "6", "}" }, File.ReadAllLines(Path.ChangeExtension(input, ".xy")));

      string named = Path.Combine(this.folder, "named.txt");
      // A second argument names the output file instead of the .xy default.
      Run(input, named);
      Assert.True(File.Exists(named));
    }

    [Fact]
    public void PrintsTheUsageWithoutArguments()
    {
      Assert.Contains("usage: Brml2Topas input_filename [output_filename]", Run());
    }

    [Fact]
    public void RefusesBadInput()
    {
      Assert.Contains("only files with extension brml can be converted", Run(Path.Combine(this.folder, "data.raw")));
      // A missing file does not throw while loading; it is reported as not loaded.
      Assert.Contains("could not be loaded", Run(Path.Combine(this.folder, "missing.brml")));

      string old = this.MakeBrml("old.brml", "2.1.0", RawData("Measured"));
      // Major version 2 is below the required 3, so the run writes no .xy file.
      Assert.Contains("version 2.1.0 is too old", Run(old));
      Assert.False(File.Exists(Path.ChangeExtension(old, ".xy")));

      // A part that is not well-formed XML makes the scan information unreadable, and no output is
      // written.
      string broken = this.MakeBrml("broken.brml", "4.2", "<RawData><DataRoutes>");
      Assert.Contains("The scan information could not be read", Run(broken));
      Assert.False(File.Exists(Path.ChangeExtension(broken, ".xy")));
    }
  }
}
