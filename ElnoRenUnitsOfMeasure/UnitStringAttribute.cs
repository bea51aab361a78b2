using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A string parameter whose argument is a unit text; UnderlayingUnitConstraint names the kind
  /// of unit the text must have.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public class UnitStringAttribute : Attribute
  {
    public string UnderlayingUnitConstraint { get; set; }
  }
}
