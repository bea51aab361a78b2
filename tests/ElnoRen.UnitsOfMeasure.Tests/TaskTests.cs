/*
 * Runs UnitValidationTask as MSBuild would and checks what it reports through a build engine that
 * records only errors. The source is written to a file by ValidatorTests.WriteSources and checked
 * against ValidatorTests.References. A unit mismatch must fail the task with one error at the
 * right file and line. The same source with matching units must pass with no errors.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElnoRen.UnitsOfMeasure.Validator;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using Xunit;

namespace ElnoRen.UnitsOfMeasure.Tests
{
  public class TaskTests
  {
    /// <summary>
    /// Records the errors that a task logs, as MSBuild would list them.
    /// </summary>
    class RecordingBuildEngine : IBuildEngine
    {
      /// <summary>
      /// Warnings, messages and custom events are discarded, so the assertions see errors alone.
      /// </summary>
      public readonly List<BuildErrorEventArgs> Errors = new List<BuildErrorEventArgs>();

      public void LogErrorEvent(BuildErrorEventArgs e) { Errors.Add(e); }
      public void LogWarningEvent(BuildWarningEventArgs e) { }
      public void LogMessageEvent(BuildMessageEventArgs e) { }
      public void LogCustomEvent(CustomBuildEventArgs e) { }
      public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) { return false; }
      public bool ContinueOnError { get { return false; } }
      public int LineNumberOfTaskNode { get { return 0; } }
      public int ColumnNumberOfTaskNode { get { return 0; } }
      public string ProjectFileOfTaskNode { get { return "test.proj"; } }
    }

    static bool Execute(RecordingBuildEngine engine, string source, out string file)
    {
      // Only the first written file is given to the task. Its path is returned so the error's file
      // can be compared with it.
      file = ValidatorTests.WriteSources(source)[0];
      var task = new UnitValidationTask
                   {
                     BuildEngine = engine,
                     Files = new ITaskItem[] { new TaskItem(file) },
                     References = ValidatorTests.References.Select(r => (ITaskItem) new TaskItem(r)).ToArray()
                   };
      return task.Execute();
    }

    [Fact]
    public void TheTaskFailsWithTheErrorAtItsFileAndLineAndPassesCleanCode()
    {
      const string source = @"
class C
{
  /// <summary>[s]</summary>
  double time;
  void M()
  {
    double d; // [m]
    d = time;
  }
}";
      var engine = new RecordingBuildEngine();
      string file;
      Assert.False(Execute(engine, source, out file));
      var error = Assert.Single(engine.Errors);
      Assert.Equal(file, error.File);
      // The source string starts with a line break, so the assignment d = time falls on its ninth
      // line.
      Assert.Equal(9, error.LineNumber);
      // The field is in seconds by its doc comment and the local is in metres by its trailing
      // comment. The message names the expected unit first.
      Assert.Equal("m expected but get s", error.Message);

      engine = new RecordingBuildEngine();
      // With the field also in metres the only mismatch is gone.
      Assert.True(Execute(engine, source.Replace("[s]", "[m]"), out file));
      Assert.Empty(engine.Errors);
    }
  }
}
