/*
 * Computes the result unit and the per-parameter units of a member whose unit attributes may be
 * dynamic strings. Resolve is the entry point: it returns a result cached as an annotation on the
 * context node, or resolves every parameter unit and then the result unit (index -1) through the
 * two ResolveUnit overloads. A ResolveStatus array shared by the recursion marks which parameters
 * are being resolved so that a cycle is reported. When no arguments are given (a declaration), a
 * local parser is built that knows "{name}" and "{index}" placeholders for the parameters.
 */
using System;
using System.Linq;
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ElnoRen.UnitsOfMeasure.Validator.Language;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ElnoRen.UnitsOfMeasure.Validator
{
	// resolves: (Static Unit, Dynamic Unit) x Unit -> Unit
	class ParameterizedUnitDescription : ValidationTask, IUnitDescription
	{
		private enum ResolveStatus
		{
			NotResolved,
			Resolving,
			Resolved
		}
		private readonly IParameter[] parameters;
		private readonly IUnresolvedUnit resultUnit;
		private readonly IUnresolvedUnit[] parameterUnits;
		/// <summary>
		/// Matches "{p}" placeholders, which are replaced by the unit of parameter p.
		/// </summary>
		private readonly Regex unitReplaceRegex = new Regex(@"\{(\w+)\}", RegexOptions.Compiled);
		/// <summary>
		/// Matches "[p]" placeholders, which are replaced by the literal value of argument p.
		/// </summary>
		private readonly Regex valueReplaceRegex = new Regex(@"\[(\w+)\]", RegexOptions.Compiled);
		private readonly IUnitInference unitInference;
		private readonly IUnitParser unitParser;

		public ParameterizedUnitDescription(ILog log, IUnitInference unitInference, IUnitParser unitParser, IParameterizedMember member, IUnresolvedUnit resultUnit, IUnresolvedUnit[] parameterUnits)
			: base(log)
		{
			if(unitInference == null) throw new ArgumentNullException("unitInference");
			if(member == null) throw new ArgumentNullException("member");
			if(parameterUnits == null) throw new ArgumentNullException("parameterUnits");
			if(unitParser == null) throw new ArgumentNullException("unitParser");

			this.resultUnit = resultUnit;
			this.parameterUnits = parameterUnits;
			this.unitParser = unitParser;
			this.unitInference = unitInference;
			this.parameters = member.Parameters.ToArray();
		}

		private bool CanBeAnyUnit(IParameter p)
		{
			foreach(var a in p.Attributes)
			{
				if(a.AttributeType.FullName == typeof(AnyUnitAttribute).FullName)
					return true;
			}
			return false;
		}

		private int GetIndexOfParameter(String parameter, DomRegion region)
		{
			// A reference may be the parameter name or its zero-based index in invariant culture,
			// so for (a, b) both "{b}" and "{1}" give index 1.
			for(int i = 0; i < parameters.Length; ++i)
				if(parameters[i].Name == parameter || i.ToString(CultureInfo.InvariantCulture) == parameter)
					return i;
			LogHelper.LogError(Log,  region, Messages.ReferencedParameterX0NotFound, parameter);
			return -1;
		}

		private Unit ResolveUnit(int currentIndex, ResolveStatus[] resolved, Unit[] resolvedInputs, Expression[] arguments, Unit targetUnit, DomRegion region, IUnitParser localUnitParser)
		{
			// Index -1 selects the result unit; any other index selects that parameter's unit.
			var t = currentIndex > -1 ? parameterUnits[currentIndex] : resultUnit;
			if(t == null && currentIndex > -1)
			{
				// A parameter without a declared unit takes its unit from the argument at a call.
				// At a declaration it becomes the "{name}" unit registered by Resolve if it is
				// marked AnyUnit, and null otherwise.
				if(arguments == null)
				{ // no concrete parametrisation given => we can have an unknown unit (dynamic unit)
					if(CanBeAnyUnit(parameters[currentIndex]))
						return UnitParserExtension.Parse(localUnitParser, "{"+parameters[currentIndex].Name+"}");
					else
						return null;
				}
				else
				{
					return unitInference.InfereUnit(arguments[currentIndex]); // set parameterized unit to the unit of the parameter
				}
			}
			var staticUnit = t as StaticUnit;
			if(staticUnit != null)
			{
				return staticUnit.Unit; // take static unit as parameterized unit
			}
			var dynamicUnit = t as DynamicUnit;
			if(dynamicUnit != null)
			{
				// A region passed by the caller takes precedence over the attribute's region for
				// error reports.
				return ResolveUnit(resolved, resolvedInputs, arguments, targetUnit, region != DomRegion.Empty ? region : dynamicUnit.Region, dynamicUnit.UnitString, localUnitParser);
			}
			return null;
		}

		private Unit ResolveUnit(ResolveStatus[] resolved, Unit[] resolvedInputs, Expression[] arguments, Unit targetUnit, DomRegion region, string dynamicUnitStr, IUnitParser localUnitParser)
		{
			// At a declaration there are no argument values, and without a target there is no '@'
			// unit, so such strings cannot be resolved and stay null.
			if(arguments == null && ((targetUnit == null && dynamicUnitStr.Contains("@")) || valueReplaceRegex.IsMatch(dynamicUnitStr)))
			{ // at a declaration the target and the values of a call are unknown => unit stays unresolved
				return null;
			}
			if(targetUnit != null)
			{
				dynamicUnitStr = dynamicUnitStr.Replace("@", targetUnit.ToString()); // replace target unit
			}

			dynamicUnitStr = unitReplaceRegex.Replace(dynamicUnitStr, m =>
			 {
				 var index = GetIndexOfParameter(m.Groups[1].Value, region);
				 if(index == -1)
					 return m.Value;
				 // Reaching a parameter that is still Resolving means its unit refers back to
				 // itself, for example a = "{b}" and b = "{a}". The placeholder text is left in
				 // place and the error is logged.
				 if(resolved[index] == ResolveStatus.Resolving)
				 {                                                                          // loop detected
					 LogHelper.LogError(Log, region, Messages.ReferenceLoopToX0Found, m.Value);// throw error
					 return m.Value;
				 }
				 else if(resolved[index] == ResolveStatus.NotResolved)
				 {
					 resolved[index] = ResolveStatus.Resolving;
					 resolvedInputs[index] = ResolveUnit(index, resolved, resolvedInputs, arguments, targetUnit, region, localUnitParser);
					 resolved[index] = ResolveStatus.Resolved;
				 }
				 // An unresolved parameter is substituted as "1", so "{a}*{b}" with only b
				 // resolved to s becomes "1*" followed by s's text.
				 if(resolvedInputs[index] == null)
					 return "1"; // Parameter did not resolve, assume 1
				 return resolvedInputs[index].ToString();
			 });

			dynamicUnitStr = valueReplaceRegex.Replace(dynamicUnitStr, m =>
			 {
				 var index = GetIndexOfParameter(m.Groups[1].Value, region);
				 if(index == -1)
					 return m.Value;
				 // Only literal arguments can be inserted as values; a variable or a computed
				 // expression is reported and its placeholder is left unchanged.
				 var pe = arguments[index] as PrimitiveExpression;
				 if(pe == null || pe.Value == null)
				 {
					 LogHelper.LogError(Log, arguments[index].GetRegion(), Messages.BadArgumentForDynamicUnitParameterX0, arguments[index]); // Only primitives are allowed
					 return m.Value;
				 }
				 var unitStringAttribute = parameters[index].Attributes.FirstOrDefault(a => a.AttributeType.FullName == typeof(UnitStringAttribute).FullName);
				 if(unitStringAttribute != null)
				 {
					 // When the parameter carries a UnitStringAttribute with
					 // UnderlayingUnitConstraint, both the constraint and the literal are resolved
					 // as unit strings, and the literal's unit must satisfy IsUnit against the
					 // constraint.
					 var namedUnderlayingUnitConstraint = unitStringAttribute.NamedArguments.FirstOrDefault(n => n.Key.FullName == typeof(UnitStringAttribute).FullName + ".UnderlayingUnitConstraint").Value;
					 if(namedUnderlayingUnitConstraint != null)
					 {
						 var underlayingUnitConstraintValue = namedUnderlayingUnitConstraint.ConstantValue as String;
						 if(underlayingUnitConstraintValue != null)
						 { // A underlaying unit constraint exist
							 var constraint = ResolveUnit(resolved, resolvedInputs, arguments, targetUnit, arguments[index].GetRegion(), underlayingUnitConstraintValue, localUnitParser);
							 var unit = ResolveUnit(resolved, resolvedInputs, arguments, targetUnit, arguments[index].GetRegion(), pe.Value.ToString(), localUnitParser);
							 if(unit != null && !unit.IsUnit(constraint))
								 LogHelper.LogError(Log, arguments[index].GetRegion(), Messages.UnderlayingUnitConstraintFailsX0X1IsNotX2X3, m.Value, unit, underlayingUnitConstraintValue, constraint);
						 }
					 }
				 }
				 return pe.Value.ToString();
			 });

			// After all substitutions the text must parse as a unit; on failure null is returned
			// and the error is logged.
			var u = UnitParserExtension.TryParse(localUnitParser, dynamicUnitStr);
			if(u == null)
			{ // error during parsing => no unit found: Fatal
				LogHelper.LogError(Log, region, Messages.CouldNotParseUnitStringX0, dynamicUnitStr);
			}
			return u;
		}

		public IUnitResolveResult Resolve(AstNode context, Expression target, Expression[] arguments)
		{
			var dr = DomRegion.Empty;
			IUnitResolveResult result = null;
			if(context != null)
			{ // try to resolve from cache
				// The cache is keyed only by the context node, so a later call with the same node
				// returns the first result even if the target or arguments differ.
				result = context.Annotation<IUnitResolveResult>();
				dr = context.GetRegion();
			}
			if(result == null) // if not found in cache => resolve manual
			{
				var resolvedInputs = new Unit[parameterUnits.Length];
				Unit resultUnit = null;
				// If the argument count differs from the parameter-unit count, nothing is
				// resolved, and the result holds a null unit and all-null inputs.
				if(arguments == null || arguments.Length == parameterUnits.Length) // no arguments given at call => resolve to SomeUnit & resolve missing arguments to SomeUnit
				{
					var resolved = new ResolveStatus[parameterUnits.Length]; // recursion lock for recursive unit definition detection
					Unit targetUnit = null;
					if(target != null)
					{
						targetUnit = unitInference.InfereUnit(target); // infere the unit of the target for replacment of '@'
					}

					var localUnitParser = unitParser;
					if(arguments == null)
					{ // Parser given units like "{v}" or "{0}" to unit registry
						// Both "{v}" and "{0}" are registered for each parameter that has a static
						// unit, a dynamic unit or AnyUnit. Static ones map to their unit and the
						// others to a new base unit of that name, so declaration-time strings can
						// still be parsed.
						var cp = ComposedUnitParser.NewDefaultUnitParser();
						var registeredUnits = cp.GetUnitRegistry().RegisteredUnits;
						for(int j = 0; j < parameterUnits.Length; ++j)
						{
							Unit toRegister = null;
							StaticUnit su = parameterUnits[j] as StaticUnit;
							if(su != null)
							{
								toRegister = su.Unit; // static units parameterized by their static unit
							}
							else if(parameterUnits[j] is DynamicUnit || CanBeAnyUnit(parameters[j]))
							{
								toRegister = new BaseUnit("{" + parameters[j].Name + "}"); // dynamic units are parameterized by their parameter name
							}

							if(toRegister != null)
							{
								registeredUnits.Add("{" + parameters[j].Name + "}", toRegister);
								registeredUnits.Add("{" + j + "}", toRegister);
							}
						}
						// The outer parser is appended last so that names not in the fresh
						// registry still parse.
						cp.UnitParsers.Add(unitParser);
						localUnitParser = cp; // Add old parser to the created unit parser as a fallback to modify registry
					}

					// Parameters already resolved through a placeholder earlier in this loop are
					// skipped, so each is computed once.
					for(int i = 0; i < parameterUnits.Length; ++i)
					{
						if(resolved[i] == ResolveStatus.NotResolved)
						{
							resolved[i] = ResolveStatus.Resolving;
							resolvedInputs[i] = ResolveUnit(i, resolved, resolvedInputs, arguments, targetUnit, dr, localUnitParser);
							resolved[i] = ResolveStatus.Resolved;
						}
					}
					resultUnit = ResolveUnit(-1, resolved, resolvedInputs, arguments, targetUnit, dr, localUnitParser);
				}
				result = new UnitResolveResult(resultUnit, resolvedInputs);
				if(context != null)
				{ // if context is given => cache result
					context.AddAnnotation(result);
				}
			}
			return result;
		}
	}
}
