/*
 * Parses unit text over a dictionary this parser owns: the shared expression reader calls back
 * once per symbol, and the lookup answers from RegisteredUnits or with null. The reader turns a
 * null into a FormatException or a null result. Units added to the dictionary later are seen by
 * the next parse.
 */
using System.Collections.Generic;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Parses unit expressions over the symbols in its own registry.
  /// </summary>
  public class RegisteredUnitParser : IUnitParser, IUnitRegistry
  {
    public RegisteredUnitParser()
    {
      RegisteredUnits = new Dictionary<string, Unit>();
    }

    public IDictionary<string, Unit> RegisteredUnits { get; private set; }

    public Unit Parse(string definition, string symbol, string description, bool throwOnError)
    {
      return UnitExpression.Parse(definition, symbol, description, throwOnError, s =>
                                                                               {
                                                                                 Unit unit;
                                                                                 // An unknown symbol gives null rather than throwing,
                                                                                 // so ComposedUnitParser can try its next parser.
                                                                                 return RegisteredUnits.TryGetValue(s, out unit) ? unit : null;
                                                                               });
    }
  }
}
