/*
 * Contract for validating one NRefactory C# syntax node; Validate returns no result.
 */
using ICSharpCode.NRefactory.CSharp;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    interface IAstValidator
    {
        void Validate(AstNode node);
    }
}
