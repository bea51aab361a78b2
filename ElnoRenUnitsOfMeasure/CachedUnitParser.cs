using System;
using System.Collections.Concurrent;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Gives the answers of another parser, remembering each parsed text; safe across threads.
  /// Only successful parses without a symbol are remembered, so a text that failed before a
  /// symbol was registered is parsed again.
  /// </summary>
  public class CachedUnitParser : IUnitParser
  {
    private readonly IUnitParser unitParser;
    private readonly ConcurrentDictionary<string, Unit> cache = new ConcurrentDictionary<string, Unit>();

    public CachedUnitParser(IUnitParser unitParser)
    {
      if (unitParser == null)
      {
        throw new ArgumentNullException("unitParser");
      }
      this.unitParser = unitParser;
    }

    public Unit Parse(string definition, string symbol, string description, bool throwOnError)
    {
      Unit unit;
      if (symbol != null || definition == null)
      {
        return unitParser.Parse(definition, symbol, description, throwOnError);
      }
      if (cache.TryGetValue(definition, out unit))
      {
        return unit;
      }
      unit = unitParser.Parse(definition, null, null, throwOnError);
      if (unit != null)
      {
        cache[definition] = unit;
      }
      return unit;
    }
  }
}
