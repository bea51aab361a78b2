namespace ElnoRen.UnitsOfMeasure
{
  public interface IUnitParser
  {
    /// <summary>
    /// Parses a unit expression such as "kg*m/s^2" or "1000*m"; with a symbol the result is named
    /// by it. Text that cannot be parsed throws FormatException when throwOnError is true, and
    /// gives null otherwise.
    /// </summary>
    Unit Parse(string definition, string symbol, string description, bool throwOnError);
  }
}
