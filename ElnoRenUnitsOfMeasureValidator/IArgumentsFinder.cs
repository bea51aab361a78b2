/*
 * Contract for pulling a call's target expression and argument expressions out of a syntax node.
 */
using ICSharpCode.NRefactory.CSharp;
using System.Collections.Generic;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal interface IArgumentsFinder
  {
    void GetInfo(AstNode node, out Expression target, out IEnumerable<Expression> arguments);
  }
}
