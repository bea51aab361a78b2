using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ElnoRen.UnitsOfMeasure.Validator.Language;

namespace ElnoRen.UnitsOfMeasure.Validator
{
	class AstValidator : ValidationTask, IAstValidator
	{
		/// <summary>
		/// A comment with exactly this text beside an expression skips its unit check.
		/// </summary>
		private const String IgnoreUnit = "ignore unit";

		private readonly IUnitInference unitInference;
		private readonly IArgumentsFinder argumentsFinder;

		public AstValidator(ILog log, IUnitInference unitInference, IArgumentsFinder argumentsFinder)
			: base(log)
		{
			if(unitInference == null) throw new ArgumentNullException("unitInference");
			if(argumentsFinder == null) throw new ArgumentNullException("argumentsFinder");

			this.unitInference = unitInference;
			this.argumentsFinder = argumentsFinder;
		}

		void RequireUnitForExpression(AstNode node, Unit expectedUnit)
		{
			var r = unitInference.InfereUnit(node);
			if(!expectedUnit.Equals(r))
				LogHelper.LogError(Log,  node.GetRegion(), Messages.X0ExpectedButGetX1, expectedUnit, r);
		}

		/// <summary>
		/// Called for the operator token of an assignment; the left side's unit is read from the
		/// sibling before the token and the right side is the sibling after it, skipping one
		/// comment.
		/// </summary>
		private void VisitAssignment(CSharpTokenNode node)
		{
			var role = node.Role as TokenRole;
			Expression targetExpression = null; // the expression to the left of '.'
			ISharedElement resultUnit = null;
			if(node.PrevSibling is Identifier)
			{ // direct local identifier (variable or member)
				resultUnit = node.Parent.Annotation<ISharedElement>();
			}
			else if(node.PrevSibling is IdentifierExpression)
			{ // direct local identifier
				resultUnit = node.PrevSibling.Annotation<ISharedElement>();
			}
			else if(node.PrevSibling is MemberReferenceExpression)
			{ // with expression to the left of '.'
				targetExpression = ((MemberReferenceExpression)node.PrevSibling).Target;
				resultUnit = node.PrevSibling.Annotation<ISharedElement>();
			}
			if(resultUnit != null)
			{
				if(resultUnit.UnitDescription != null)
				{
					var resolvedUnit = resultUnit.UnitDescription.Resolve(node, targetExpression, null).ResultUnit;
					if(resolvedUnit != null)
					{
						var commentContent = ""; /*Search for comment which expresses to ignore the unit*/
						var expr = node.NextSibling;
						if(expr is Comment) { commentContent = ((Comment)expr).Content; expr = expr.NextSibling; }

						if(role != null)
						{ // invocation with assignment operator like "+="
							if(role.Token == "*=" || role.Token == "/=")
							{ // scalar multiplication and division are non commutative
								// For "*=" and "/=" the right side must be dimensionless, or the
								// left side's unit would change.
								resolvedUnit = Unit.Dimensionless;
							}
						}
						if(commentContent != IgnoreUnit)
						{/* If not explictly ignored, check the unit of the right side*/
							RequireUnitForExpression(expr, resolvedUnit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false when argument and parameter counts differ; a null parameter unit means the
		/// argument is not checked.
		/// </summary>
		bool CheckArguments(IEnumerable<Unit> parameterUnits, IEnumerable<Expression> arguments)
		{
			var pe = parameterUnits.GetEnumerator();
			var ae = arguments.GetEnumerator();
			while(pe.MoveNext())
			{
				if(!ae.MoveNext())
					return false; // no more arguments but parameters => error
				if(pe.Current != null)
				{
					var commentContent = ""; /*Search for comment which expresses to ignore the unit*/
					var expr = ae.Current.PrevSibling;
					// Only a comment right before the argument counts as an ignore marker.
					if(expr is Comment) commentContent = ((Comment)expr).Content;

					if(commentContent != IgnoreUnit)
					{
						RequireUnitForExpression(ae.Current, pe.Current);
					}
				}
				// we have nothing to check here
			}
			return !ae.MoveNext(); // if arguments remain => error
		}

		private void CheckArgumentsAndSharedElement(AstNode context, ISharedElement sharedElement, Expression target, IEnumerable<Expression> arguments)
		{
			if(sharedElement != null && sharedElement.UnitDescription != null)
			{
				var resolveResult = sharedElement.UnitDescription.Resolve(context, target, arguments.ToArray());
				CheckArguments(resolveResult.ArgumentUnits, arguments);
			}
		}

		private void VisitReturnStatement(ReturnStatement returnStatement)
		{
			var commentContent = ""; /*Search for comment after return ( return /*comment* / X;) which expresses to ignore the unit*/
			// Child 1 is the node right after the return keyword, where an ignore comment sits.
			var ret = returnStatement.Children.ElementAtOrDefault(1);
			if(ret is Comment) commentContent = ((Comment)ret).Content;

			if(commentContent == IgnoreUnit) return;

			AstNode p = returnStatement.Parent; ISharedElement el = null;
			// The nearest enclosing node with a shared element is taken as the member being
			// returned from.
			while(p != null)
			{ // search for a shared element with a unit description that is around the return statement
				el = p.Annotation<ISharedElement>();

				if(el != null)
					break;

				p = p.Parent;
			}
			if(el != null && el.UnitDescription != null)
			{
				var resolved = el.UnitDescription.Resolve(p, null, null);
				if(resolved.ResultUnit != null)
				{
					RequireUnitForExpression(returnStatement.Expression, resolved.ResultUnit);
				}
			}
		}

		public void Validate(AstNode node)
		{
			// Assignment operators appear as token nodes, so the check hangs on the token rather
			// than on the assignment expression.
			if(node is CSharpTokenNode && node.Role is TokenRole)
			{
				var opName = ((TokenRole)node.Role).Token;
				if(opName == "=" || opName == "+=" || opName == "-=" || opName == "*=" || opName == "/=")
				{
					VisitAssignment((CSharpTokenNode)node);
				}
			}
			if(node is ReturnStatement)
			{
				VisitReturnStatement((ReturnStatement)node);
			}

			if(node is InvocationExpression || node is ObjectCreateExpression)
			{ // interested in argument and node must contain something related to a unit
				Expression target;
				IEnumerable<Expression> arguments;
				argumentsFinder.GetInfo(node, out target, out arguments);
				CheckArgumentsAndSharedElement(node, node.Annotation<ISharedElement>(), target, arguments);
			}
			// Recurses through every child, so nested calls and assignments are checked too.
			foreach(var child in node.Children)
				Validate(child);
		}
	}
}
