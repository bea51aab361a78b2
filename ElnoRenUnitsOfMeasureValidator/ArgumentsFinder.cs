/*
 * Extracts, from a syntax node, the expression a member is accessed on and the expressions that
 * act as arguments. A member access gives only a target. An invocation gives its target and
 * arguments, with the target put first when the call is an extension method or has no resolve
 * annotation. An object creation gives only its constructor arguments.
 */
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.TypeSystem;
using System.Collections.Generic;
using ICSharpCode.NRefactory.CSharp.Resolver;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal class ArgumentsFinder : IArgumentsFinder
  {
    public void GetInfo(AstNode node, out Expression target, out IEnumerable<Expression> arguments)
    {
      // These defaults cover every other node kind: no target and an empty argument sequence.
      // Callers therefore never get a null sequence back.
      arguments = new Expression[0];
      target = null;
      var memberReferenceExpression = node as MemberReferenceExpression;
      if (memberReferenceExpression != null)
      {
        target = memberReferenceExpression.Target;
      }

      var invocationExpression = node as InvocationExpression;
      if (invocationExpression != null)
      {
        var referenceExpression = invocationExpression.Target as MemberReferenceExpression;
        if (referenceExpression != null)
        {
          target = referenceExpression.Target;
        }

        arguments = invocationExpression.Arguments;
        var memberResolveResult = node.Annotation<CSharpInvocationResolveResult>();
        // An extension call is written x.M(a) but binds as M(x, a), so the receiver is placed in
        // front. For x.Sum(y) the result is [x, y]. A call without a resolve annotation is treated
        // the same way.
        if (memberResolveResult == null || memberResolveResult.IsExtensionMethodInvocation)
        {
          arguments = new[]
                        {
                          target
                        }.Concat(arguments);
        }
      }
      else
      {
        // This is reached only when the node is not an invocation. A member access therefore keeps
        // the empty argument list set above.
        var objectCreateExpression = node as ObjectCreateExpression;
        if (objectCreateExpression != null)
        {
          arguments = objectCreateExpression.Arguments;
        }
      }
    }
  }
}
