/*
 * Collects unit annotations that are declared as assembly-level attributes and, for a given
 * member, returns the unit description that applies to it. The constructor walks the attributes of
 * all given assemblies and parses each UnitDescriptionAttribute once into a private
 * UnitDescription holding a member name, an optional overload signature and the result and
 * parameter units. GetUnitDescription later tests a member against these in the order they were
 * read. It wraps the first match in a simple or a parameterized description and passes on the
 * shared inference and parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using ElnoRen.UnitsOfMeasure.Validator.Language;

namespace ElnoRen.UnitsOfMeasure.Validator
{
	class ExternalUnitDescriptionProvider : ValidationTask, IUnitDescriptionProvider
	{
		readonly IUnitInference unitInference;
		readonly IUnitParser unitParser;
		readonly List<UnitDescription> unitDescriptions = new List<UnitDescription>();

		public ExternalUnitDescriptionProvider(ILog log, IUnitInference unitInference, IUnitParser unitParser, IEnumerable<IAssembly> assemblies)
			: base(log)
		{
			this.unitInference = unitInference;
			this.unitParser = unitParser;

			foreach(var assembly in assemblies)
			{
				foreach(var ua in assembly.AssemblyAttributes)
				{
					// Matching is done by full name string because the attributes come from the
					// NRefactory type system, whose IType cannot be compared directly with a
					// reflection Type.
					if(ua.AttributeType.FullName == typeof(UnitDescriptionAttribute).FullName)
						unitDescriptions.Add(new UnitDescription(ua, unitParser, Log));
				}
			}
		}

		private class UnitDescription
		{
			public UnitDescription(IAttribute attribute, IUnitParser unitParser, ILog log)
			{
				if(unitParser == null) throw new ArgumentNullException("unitParser");
				// The first positional argument must be the member's full name, since CanApplyTo
				// compares it with IMember.FullName.
				this.MemberName = attribute.PositionalArguments[0].ConstantValue as String;
				var parameterTypesStr = GetNamedArgumentValue(attribute, "Overloading");
				if(parameterTypesStr != null)
					this.parameterTypes = parameterTypesStr.Split(',').Select(t => t.Trim()).ToArray();
				var resultUnitStr = GetNamedArgumentValue(attribute, "ResultUnit");
				this.ResultUnit = ParseUnresolvedUnitString(resultUnitStr, unitParser, attribute.Region, log);
				var parameterUnitsStr = GetNamedArgumentValue(attribute, "ParameterUnits");
				if(parameterUnitsStr != null)
				{
					// Each comma-separated entry becomes one parameter unit, in parameter order.
					// Without this argument the array is empty rather than null, which is what
					// makes GetUnitDescription pick the simple description.
					var units = parameterUnitsStr.Split(',');
					this.ParameterUnits = new IUnresolvedUnit[units.Length];
					for(int i = 0; i < units.Length; ++i)
						this.ParameterUnits[i] = ParseUnresolvedUnitString(units[i].Trim(), unitParser, attribute.Region, log);
				}
				else
					this.ParameterUnits = new IUnresolvedUnit[0];
			}

			static string GetNamedArgumentValue(IAttribute attribute, string property)
			{
				foreach(var na in attribute.NamedArguments)
				{
					if(na.Key.Name == property)
						return na.Value.ConstantValue as string;
				}
				return null;
			}

			static IUnresolvedUnit ParseUnresolvedUnitString(string str, IUnitParser unitParser, DomRegion region, ILog log)
			{
				if(String.IsNullOrEmpty(str))
					return null;

				// '[', '{' and '@' refer to argument values, to other parameters' units or to the
				// target's unit, so such strings are kept as text and resolved per call site by
				// ParameterizedUnitDescription.
				if(str.Contains("[") || str.Contains("{") || str.Contains("@"))
				{ // is a dynamic unit description
					return new DynamicUnit(str, region);
				}
				else
				{ // is a normal unit String
					var resolvedUnits = unitParser.TryParse(str);
					if(resolvedUnits == null)
					{
						// A parse failure is reported at the attribute's region and yields null,
						// which later counts as no unit.
						LogHelper.LogError(log,  region, Messages.CouldNotParseUnitStringX0, str);
						return null;
					}
					return new StaticUnit(resolvedUnits);
				}
			}

			private readonly String[] parameterTypes;
			public String MemberName { get; private set; }

			public IUnresolvedUnit ResultUnit { get; private set; }

			public IUnresolvedUnit[] ParameterUnits { get; private set; }

			public bool CanApplyTo(IMember member)
			{
				if(member.FullName != MemberName)
					return false;
				var pm = member as IParameterizedMember;
				if(pm != null)
				{ // check if overloading is matching
					if(parameterTypes != null)
					{
						// With an overload list, both the count and each parameter's type text
						// must match exactly; for example, a two-entry list never matches a
						// three-parameter overload.
						if(parameterTypes.Length != pm.Parameters.Count) // maybe param is in paramsarray
							return false;
						for(int i = 0; i < parameterTypes.Length; ++i)
						{ // check every parameter of the overload if they match the signature
							if(parameterTypes[i] != pm.Parameters[i].Type.ToString())
								return false;
						}
					}
					// Apart from the overload list, the number of parameter units must equal the
					// parameter count. A two-parameter method therefore needs exactly two
					// ParameterUnits entries, and omitting them only fits a method with no
					// parameters.
					if(this.ParameterUnits == null || pm.Parameters.Count != this.ParameterUnits.Length)
						return false; // no parameter unit descriptions match!
				}
				else if(this.ParameterUnits.Length != 0)
					return false; // attribute has parameter description, but member is no parameter container
				return true;
			}
		}

		public IUnitDescription GetUnitDescription(IMember member)
		{
			// Descriptions are tried in the order they were read from the assemblies, and the
			// first one that applies wins; null means the member has no external unit description.
			foreach(var unitDescription in unitDescriptions)
			{
				if(unitDescription.CanApplyTo(member))
				{
					if(unitDescription.ParameterUnits.Length == 0)
						return new SimpleUnitDescription(this.Log, unitDescription.ResultUnit, unitInference, unitParser);
					return new ParameterizedUnitDescription(this.Log, unitInference, unitParser, member as IParameterizedMember, unitDescription.ResultUnit, unitDescription.ParameterUnits);
				}
			}
			return null;
		}
	}
}
