using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElnoRen.UnitsOfMeasure.Validator;
using Xunit;

namespace ElnoRen.UnitsOfMeasure.Tests
{
  /// <summary>
  /// Runs UnitValidation.Validate on small source files, with the parser UnitValidationTask builds.
  /// </summary>
  public class ValidatorTests
  {
    /// <summary>
    /// Errors and warnings go into one list, prefixed with their line number, and warnings are
    /// marked by "warning". Each add is made under a lock on its own list, so calls from several
    /// threads cannot corrupt either list.
    /// </summary>
    internal class RecordingLog : ILog
    {
      public readonly List<string> Errors = new List<string>();
      public readonly List<string> Messages = new List<string>();

      public void LogError(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
      {
        lock (Errors) Errors.Add(lineNumber + ": " + message);
      }

      public void LogWarning(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
      {
        lock (Errors) Errors.Add(lineNumber + ": warning " + message);
      }

      public void LogMessage(string file, int lineNumber, int columnNumber, int endLineNumber, int endColumnNumber, string message)
      {
        lock (Messages) Messages.Add(message);
      }
    }

    /// <summary>
    /// All tests share this one context, built once when the class is first used.
    /// </summary>
    static readonly IValidationContext context = NewContext();

    static IValidationContext NewContext()
    {
      var parser = ComposedUnitParser.NewDefaultUnitParser();
      // The library's units are loaded into the parser's registry before the context is created,
      // so names such as m, s and km parse in the sources.
      XmlUnitLibrary.NewDefaultLibrary().LoadTo(parser.GetUnitRegistry(), parser);
      return UnitValidation.CreateNewContext(parser);
    }

    /// <summary>
    /// Each source is written after a using of the units library, which stands on the line of the
    /// source's opening quote: that line is line 1.
    /// </summary>
    internal static string[] WriteSources(params string[] sources)
    {
      // A new GUID-named directory per call keeps files from different tests apart, even though
      // file names repeat as File0, File1.
      var directory = Path.Combine(Path.GetTempPath(), "units-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(directory);
      return sources.Select((source, i) =>
                              {
                                var file = Path.Combine(directory, "File" + i + ".cs");
                                File.WriteAllText(file, "using ElnoRen.UnitsOfMeasure;" + source);
                                return file;
                              }).ToArray();
    }

    /// <summary>
    /// The units assembly is passed as a reference so attributes such as Unit and DynamicUnit
    /// resolve in the sources.
    /// </summary>
    internal static readonly string[] References = { typeof(Unit).Assembly.Location };

    /// <summary>
    /// The errors as "line: message", sorted.
    /// </summary>
    static List<string> Errors(params string[] sources)
    {
      var log = new RecordingLog();
      UnitValidation.Validate(WriteSources(sources), References, log, context);
      // Ordinal sorting compares characters, so "11: ..." sorts before "8: ..." and expected lists
      // put two-digit lines first.
      return log.Errors.OrderBy(e => e, StringComparer.Ordinal).ToList();
    }

    [Fact]
    public void ValidateLogsTheProcessingTimeAndFailsOnAnError()
    {
      var log = new RecordingLog();
      var files = WriteSources(@"
class C
{
  /// <summary>[s]</summary>
  double time;
  void M()
  {
    double d; // [m]
    d = time;
  }
}");
      Assert.False(UnitValidation.Validate(files, References, log, context));
      Assert.Contains(log.Messages, m => m.StartsWith("Processing time "));
      // A context not made by UnitValidation.CreateNewContext is rejected with
      // ArgumentOutOfRangeException.
      Assert.Throws<ArgumentOutOfRangeException>(() => UnitValidation.Validate(files, References, log, new ForeignContext()));
    }

    class ForeignContext : IValidationContext
    {
    }

    [Fact]
    public void DeclaredUnits()
    {
      var errors = Errors(@"
class Body
{
  /// <summary>[s]</summary>
  public double Time;
  [Unit(""m"")] public double Length;
  /// <summary>[m]</summary>
  [Unit(""s"")] public double Both;
  public Body([Unit(""m"")] double length) { Length = length; }
  /// <returns>[m]</returns>
  public double GetLength() { return Time; }
  [return: Unit(""s"")] double GetTime() { return Time; }
  /// <param name=""length"">[m]</param>
  void Move(double length) { }
  void M()
  {
    double d; // [m]
    d = Time;
    d = /*ignore unit*/ Time;
    Move(Time);
    new Body(Time);
    d = Length + Time;
    d = Length + Length;
  }
}");
      Assert.Equal(new[]
                     {
                       "11: m expected but get s",
                       "18: m expected but get s",
                       "20: m expected but get s",
                       "21: m expected but get s",
                       "22: Cannot add different units \"m\" and \"s\"",
                       "22: m expected but get 1",
                       "8: Different units for same element \"m\" and \"s\"",
                     }, errors);
    }

    [Fact]
    public void DynamicUnits()
    {
      // "@" stands for the unit of the instance, so v.Square() with v in [m] gives m^2. Times
      // gives m*m from the argument's unit, and Convert takes its unit from the string, so "km"
      // meets [m] and fails. Loop and NestedLoop make parameter references that cycle, and Missing
      // refers to a parameter that does not exist.
      var errors = Errors(@"
class Vector
{
  [return: DynamicUnit(""@^2"")] public double Square() { return 0; }
  [return: DynamicUnit(""{value}*{value}"")] static double Times([AnyUnit] double value) { return value * value; }
  [return: DynamicUnit(""[unit]"")] static double Convert(double value, [UnitString(UnderlayingUnitConstraint = ""m"")] string unit) { return value; }
  [return: DynamicUnit(""{a}"")] static double Loop([DynamicUnit(""{b}"")] double a, [DynamicUnit(""{a}"")] double b) { return a; }
  [return: DynamicUnit(""{missing}"")] static double Missing(double a) { return a; }
  [return: DynamicUnit(""{a}"")] static double NestedLoop([DynamicUnit(""{b}"")] double a, [DynamicUnit(""{b}"")] double b) { return a; }
  void M()
  {
    double len; // [m]
    double area; // [m^2]
    Vector v; // [m]
    area = v.Square();
    len = v.Square();
    area = Times(len);
    len = Times(len);
    len = Convert(1, ""km"");
    len = Convert(1, ""s"");
  }
}");
      Assert.Equal(new[]
                     {
                       "16: m expected but get m^2",
                       "18: m expected but get m^2",
                       "19: m expected but get km",
                       "20: Underlaying unit constraint fails, \"[unit]\" : \"m\" is not \"s\" :m",
                       "20: m expected but get s",
                       "7: Reference loop to \"{a}\" found",
                       "8: Could not parse unit string \"{missing}\"",
                       "8: Referenced parameter \"missing\" not found",
                       "9: Reference loop to \"{b}\" found",
                     }, errors);
    }

    [Fact]
    public void AssemblyUnitDescriptions()
    {
      // The first source holds only assembly attributes and is numbered separately. Abs returns
      // the unit of argument {0}, so Abs(PI) gives s, Abs(-2) gives 1, and Max(PI, len) takes PI's
      // s.
      var errors = Errors(@"
[assembly: UnitDescription(""System.Math.Abs"", Overloading = ""System.Double"", ResultUnit = ""{0}"", ParameterUnits = """")]
[assembly: UnitDescription(""System.Math.Max"", Overloading = ""System.Double, System.Double"", ResultUnit = ""{0}"", ParameterUnits = "","")]
[assembly: UnitDescription(""System.Math.PI"", ResultUnit = ""s"")]", @"
class C
{
  void M()
  {
    double len; // [m]
    len = System.Math.Abs(len);
    len = System.Math.Abs(System.Math.PI);
    len = System.Math.Abs(-2);
    len = System.Math.Max(System.Math.PI, len);
  }
}");
      Assert.Equal(new[] { "10: m expected but get s", "8: m expected but get s", "9: m expected but get 1" }, errors);
    }

    [Fact]
    public void AssemblyUnitDefinitions()
    {
      var errors = Errors(@"
[assembly: UnitDefinition(""px"", ""pixel"")]
[assembly: UnitDefinition(""ppm"", ""pixels per metre"", ""px/m"")]
[assembly: UnitDefinition(""ppkm"", ""pixels per kilometre"", ""ppm*km/m"")]
[assembly: UnitDefinition(""bad"", ""broken"", ""px/"")]", @"
class C
{
  void M()
  {
    double density; // [ppm]
    double pixels; // [px]
    double length; // [m]
    double distance; // [km]
    density = pixels / length;
    density = pixels / distance;
  }
}");
      Assert.Equal(new[] { "11: ppm expected but get (0.001*px/m)", "5: Could not parse unit string \"px/\"" }, errors);
    }

    [Fact]
    public void SlipsSeenOnNRefactory53()
    {
      // a unit comment after a space, an indexer, and declarations of units that need the call
      var errors = Errors(@"
using System.Collections.Generic;
class C
{
  /// <summary>[s]</summary>
  double time;
  [return: DynamicUnit(""[unit]"")] static double Convert(double value, [UnitString(UnderlayingUnitConstraint = ""m"")] string unit) { return value; }
  [return: DynamicUnit(""@*{factor}"")] double Scaled([Unit(""s"")] double factor) { return factor; }
  void M(List<double> list)
  {
    double d; // [m] a length
    d = time;
    double x = list[0];
  }
}");
      // Only the assignment of time in [s] to d in [m] is reported. The trailing text after [m]
      // and the list indexer give no error.
      Assert.Equal(new[] { "12: m expected but get s" }, errors);
    }
  }
}
