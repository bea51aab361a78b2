/*
 * Infers the unit of a syntax node and returns it as a Unit.
 */
using ICSharpCode.NRefactory.CSharp;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IUnitInference
    {
        Unit InfereUnit(AstNode node);
    }
}
