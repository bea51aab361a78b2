/*
 * Wraps an already known unit as an unresolved unit. Equality, hash code and text all come from
 * that unit, so two StaticUnits are equal when Unit's == operator says their units are.
 */
namespace ElnoRen.UnitsOfMeasure.Validator
{
    class StaticUnit : IUnresolvedUnit
    {
        public StaticUnit(Unit unit)
        {
            Unit = unit;
        }

        public Unit Unit { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is StaticUnit && ((StaticUnit)obj).Unit == Unit;
        }

        public override int GetHashCode()
        {
            return Unit.GetHashCode();
        }

        public override string ToString()
        {
            return Unit.ToString();
        }
    }
}
