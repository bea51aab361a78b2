using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Gives units to a member whose source is not analysed, by its full name. Overloading lists the
  /// parameter types that pick an overload, ParameterUnits one unit per parameter, both separated
  /// by commas.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public class UnitDescriptionAttribute : Attribute
  {
    public UnitDescriptionAttribute(string memberFullName)
    {
      MemberFullName = memberFullName;
    }

    public string MemberFullName { get; private set; }

    public string Overloading { get; set; }

    public string ResultUnit { get; set; }

    public string ParameterUnits { get; set; }
  }
}
