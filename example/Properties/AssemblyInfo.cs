using System.Reflection;
using ElnoRen.UnitsOfMeasure;

// Assembly attributes stand in a file of their own: NRefactory 5.3 gives an [assembly: ...]
// section right before a type declaration to that type.
[assembly: AssemblyTitle("Example")]

// A unit of this assembly, derived from the units of the default library.
[assembly: UnitDefinition("rpm", "revolutions per minute", "1/min")]

// Units for a member whose source is not checked: Math.Abs(double) gives the unit of its argument
// (an empty parameter unit takes the unit of the argument).
[assembly: UnitDescription("System.Math.Abs", Overloading = "System.Double", ResultUnit = "{0}", ParameterUnits = "")]
