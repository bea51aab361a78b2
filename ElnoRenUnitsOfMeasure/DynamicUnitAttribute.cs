using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A unit worked out at each use: "@" stands for the unit of the target, "{param}" for the
  /// unit of a parameter's argument and "[param]" for the text of a literal argument.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public class DynamicUnitAttribute : Attribute
  {
    public DynamicUnitAttribute(string unit)
    {
      Unit = unit;
    }

    public string Unit { get; private set; }
  }
}
