/*
 * Exposes a unit description that callers may both read and reassign.
 */
namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface ISharedElement
    {
        IUnitDescription UnitDescription { get; set; }
    }
}
