namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A unit that is not defined by others: its symbol to the first power, with factor 1.
  /// </summary>
  public class BaseUnit : Unit
  {
    public BaseUnit(string symbol)
      : this(symbol, symbol)
    {
    }

    public BaseUnit(string symbol, string description)
      : base(symbol, description)
    {
    }
  }
}
