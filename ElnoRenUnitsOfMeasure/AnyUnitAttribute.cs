using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A parameter that takes an argument of any unit, which "{param}" then refers to.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class AnyUnitAttribute : Attribute
  {
  }
}
