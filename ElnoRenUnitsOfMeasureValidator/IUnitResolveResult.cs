/*
 * Outcome of unit resolution: one unit for the result plus an array of argument units.
 */
namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IUnitResolveResult
    {
        Unit ResultUnit { get; }
        Unit[] ArgumentUnits { get; }
    }
}
