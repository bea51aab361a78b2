using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// The unit of a field, property, parameter or return value, such as "m/s".
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
  public class UnitAttribute : Attribute
  {
    public UnitAttribute(string unit)
    {
      Unit = unit;
    }

    public string Unit { get; private set; }
  }
}
