/*
 * Given a context node, target expression and arguments, Resolve yields the result unit and
 * argument units.
 */
using ICSharpCode.NRefactory.CSharp;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IUnitDescription
    {
        IUnitResolveResult Resolve(AstNode context, Expression target, Expression[] arguments);
    }
}
