/*
 * Pairs the unit of an expression's result with the units of its arguments in parameter order. The
 * result and the entries may be null, and the one-argument constructor gives an empty argument
 * array.
 */
using System;


namespace ElnoRen.UnitsOfMeasure.Validator
{
internal class UnitResolveResult : IUnitResolveResult
  {
    public UnitResolveResult(Unit resultUnit)
      : this(resultUnit, new Unit[0])
    {}

    public UnitResolveResult(Unit resultUnit, Unit[] argumentUnits)
    {
      if (argumentUnits == null)
      {
        throw new ArgumentNullException("argumentUnits");
      }

      ResultUnit = resultUnit;
      ArgumentUnits = argumentUnits;
    }

    public Unit ResultUnit { get; private set; }

    public Unit[] ArgumentUnits { get; private set; }
  }
}
