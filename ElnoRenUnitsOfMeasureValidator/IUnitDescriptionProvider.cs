/*
 * Looks up the unit description that belongs to a type-system member.
 */
using ICSharpCode.NRefactory.TypeSystem;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IUnitDescriptionProvider
    {
        IUnitDescription GetUnitDescription(IMember member);
    }
}
