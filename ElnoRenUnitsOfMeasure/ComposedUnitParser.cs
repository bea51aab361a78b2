using System.Collections.Generic;
using System.Linq;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Parses a unit expression whose symbols may come from different parsers: each symbol is
  /// looked up in the parsers in list order, and the first that knows it gives its unit.
  /// </summary>
  public class ComposedUnitParser : IUnitParser
  {
    public ComposedUnitParser()
    {
      UnitParsers = new List<IUnitParser>();
    }

    public IList<IUnitParser> UnitParsers { get; private set; }

    /// <summary>
    /// A parser holding one fresh, empty RegisteredUnitParser.
    /// </summary>
    public static ComposedUnitParser NewDefaultUnitParser()
    {
      var parser = new ComposedUnitParser();
      parser.UnitParsers.Add(new RegisteredUnitParser());
      return parser;
    }

    /// <summary>
    /// The registry of the first parser that is one, such as the one NewDefaultUnitParser holds.
    /// </summary>
    public IUnitRegistry GetUnitRegistry()
    {
      return UnitParsers.OfType<IUnitRegistry>().FirstOrDefault();
    }

    public Unit Parse(string definition, string symbol, string description, bool throwOnError)
    {
      return UnitExpression.Parse(definition, symbol, description, throwOnError,
                                  s => UnitParsers.Select(p => p.TryParse(s)).FirstOrDefault(u => u != null));
    }
  }
}
