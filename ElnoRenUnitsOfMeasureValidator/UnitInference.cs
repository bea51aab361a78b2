/*
 * Infers the physical unit of an expression from the syntax tree and logs an error wherever units
 * clash. InfereUnit caches the result as a Unit annotation on the node. GetUnit strips casts and
 * parentheses, then prefers a unit description reached through a shared-element annotation, and
 * otherwise recurses into binary and unary operators. Anything it cannot place is Dimensionless.
 * Comparisons, addition and subtraction require both sides to share a unit; multiplication and
 * division combine the two units.
 */
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    internal class UnitInference : ValidationTask, IUnitInference
    {
        private readonly IArgumentsFinder argumentsFinder;

        public UnitInference(ILog log, IArgumentsFinder argumentsFinder)
            : base(log)
        {
            if (argumentsFinder == null)
            {
                throw new ArgumentNullException("argumentsFinder");
            }
            this.argumentsFinder = argumentsFinder;
        }

        private Unit GetUnitFromUnaryOperatorExpression(UnaryOperatorExpression expression)
        {
            // The operand is inferred before the operator is checked, so clashes inside it are
            // logged even when the operator discards its unit.
            Unit unit = GetUnit(expression.Expression);

            switch (expression.Operator)
            {
                case UnaryOperatorType.Minus:
                case UnaryOperatorType.Plus:
                case UnaryOperatorType.Increment:
                case UnaryOperatorType.Decrement:
                case UnaryOperatorType.PostIncrement:
                case UnaryOperatorType.PostDecrement:
                    // Sign changes and increments keep the operand's unit. Any other unary
                    // operator, such as logical not, yields Dimensionless.
                    return unit;
                default:
                    return Unit.Dimensionless;
            }
        }


        private Unit GetUnitFromBinaryOperatorExpression(BinaryOperatorExpression expression)
        {
            // Both sides are inferred up front, so errors inside either operand are reported
            // whatever the operator turns out to be.
            Unit left = GetUnit(expression.Left);
            Unit right = GetUnit(expression.Right);
            string messageText;

            switch (expression.Operator)
            {
                case BinaryOperatorType.GreaterThan:
                case BinaryOperatorType.GreaterThanOrEqual:
                case BinaryOperatorType.Equality:
                case BinaryOperatorType.InEquality:
                case BinaryOperatorType.LessThan:
                case BinaryOperatorType.LessThanOrEqual:
                case BinaryOperatorType.Add:
                case BinaryOperatorType.Subtract:
                    
                    // On a mismatch the error is logged and Dimensionless is returned in place of
                    // either side's unit.
                    if (!left.IsUnit(right))
                    {
                        if (expression.Operator == BinaryOperatorType.Add)
	                    {
		                    messageText = Language.Messages.CannotAddDifferentUnitsX0X1;
	                    }
                        else
	                    {
                            messageText = Language.Messages.CannotSubstractDifferentUnitsX0X1;
	                    }
                        
                        LogHelper.LogError(Log, expression.GetRegion(), messageText, left, right);
                        return Unit.Dimensionless;
                    }

                    // A matching pair yields the left unit, and this also holds for comparisons: a
                    // < b with both in metres gives metres.
                    return left;
                case BinaryOperatorType.Multiply:
                    // Units combine through Unit's operators, so metres times seconds yields the
                    // product unit, and metres divided by seconds the quotient.
                    return left * right;
                case BinaryOperatorType.Divide:
                    return left / right;
                default:
                    return Unit.Dimensionless;
            };
        }

        private Unit GetUnit(AstNode node)
        {
            CastExpression castExpression = node as CastExpression;
            if (castExpression != null)
            {
                return GetUnit(castExpression.Expression);
            }

            ParenthesizedExpression parenthesizedExpression = node as ParenthesizedExpression;
            if (parenthesizedExpression != null)
            {
                return GetUnit(parenthesizedExpression.Expression);
            }
                                                
            // A node that refers to a shared symbol with a known description takes precedence over
            // operator handling.
            ISharedElement sharedElement = node.Annotation<ISharedElement>();

            if (sharedElement != null && sharedElement.UnitDescription != null)
            {
                Expression target;
                IEnumerable<Expression> arguments;

                // The arguments finder supplies the call target and arguments for this node, which
                // the description needs for dynamic units.
                argumentsFinder.GetInfo(node, out target, out arguments);

                Unit resultUnit = sharedElement.UnitDescription.Resolve(node, target, arguments.ToArray()).ResultUnit;
                
                if (resultUnit != null)
                {
                    return resultUnit;
                }
                else
                {
                    // A description that resolves to no unit is treated as Dimensionless.
                    return Unit.Dimensionless;
                }
            }
            
            BinaryOperatorExpression binaryOperatorExpression = node as BinaryOperatorExpression;
            if (binaryOperatorExpression != null)
            {
                return GetUnitFromBinaryOperatorExpression(binaryOperatorExpression);
            }

            UnaryOperatorExpression unaryOperatorExpression = node as UnaryOperatorExpression;
            if (unaryOperatorExpression != null)
            {
                return GetUnitFromUnaryOperatorExpression(unaryOperatorExpression);
            }

            return Unit.Dimensionless;
        }

        Unit IUnitInference.InfereUnit(AstNode node)
        {
            // A repeat call for the same node returns the annotation without recomputing, so
            // errors in the expression are not logged again.
            Unit unit = node.Annotation<Unit>();
            if(unit == null)
            {
                unit = GetUnit(node);
                node.AddAnnotation(unit);
            }

            return unit;
        }
    }
}
