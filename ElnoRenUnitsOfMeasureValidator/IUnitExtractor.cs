/*
 * Reads unresolved units from type-system members: a method's return value, one parameter of a
 * parameterized member, or a member itself.
 */
using ICSharpCode.NRefactory.TypeSystem;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IUnitExtractor
    {
        IUnresolvedUnit GetReturnUnit(IMethod method);
        IUnresolvedUnit GetParameterUnit(IParameterizedMember method, IParameter parameter);
        IUnresolvedUnit GetMemberUnit(IMember member);
    }
}
