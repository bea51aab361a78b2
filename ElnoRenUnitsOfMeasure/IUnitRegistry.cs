using System.Collections.Generic;

namespace ElnoRen.UnitsOfMeasure
{
  public interface IUnitRegistry
  {
    /// <summary>
    /// The known units by symbol.
    /// </summary>
    IDictionary<string, Unit> RegisteredUnits { get; }
  }
}
