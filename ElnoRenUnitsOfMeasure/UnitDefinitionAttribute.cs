using System;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Defines a unit for the code that references this assembly: a base unit by symbol and
  /// description, or a derived unit with a definition such as "kg*m/s^2".
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
  public class UnitDefinitionAttribute : Attribute
  {
    public UnitDefinitionAttribute(string symbol, string description)
      : this(symbol, description, null)
    {
    }

    public UnitDefinitionAttribute(string symbol, string description, string definition)
    {
      Symbol = symbol;
      Description = description;
      Definition = definition;
    }

    public string Symbol { get; private set; }

    public string Description { get; private set; }

    public string Definition { get; private set; }
  }
}
