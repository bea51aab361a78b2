/*
 * Holds a unit written as text together with the source region it came from. Equality and hashing
 * use only the text, so the same unit string found in two places compares equal.
 */
using System;
using ICSharpCode.NRefactory.TypeSystem;

namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal class DynamicUnit : IUnresolvedUnit
  {
    public DynamicUnit(string unitString, DomRegion region)
    {
      // Empty text is rejected too, reported with ArgumentNullException.
      if (string.IsNullOrEmpty(unitString))
      {
        throw new ArgumentNullException("unitString");
      }

      UnitString = unitString;
      Region = region;
    }

    public override bool Equals(object obj)
    {
      return obj is DynamicUnit && ((DynamicUnit) obj).UnitString == UnitString;
    }

    public override int GetHashCode()
    {
      return UnitString.GetHashCode();
    }
    public override string ToString()
    {
      return UnitString;
    }


    public string UnitString { get; private set; }

    public DomRegion Region { get; private set; }
  }
}
