/*
 * Resolves the unit of a member's value, which is either fixed in advance or built dynamically
 * from a template string. A fixed unit is wrapped once in a cached result that Resolve returns at
 * once. A dynamic unit is resolved per use site: the unit inferred for the target expression
 * replaces each "@" in the template, and the resulting string is parsed. The result is stored as
 * an annotation on the context node so later calls for that node reuse it.
 */
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using System;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    class SimpleUnitDescription : ValidationTask, IUnitDescription
    {
        private readonly UnitResolveResult cachedResult;
        private readonly DynamicUnit dynamicUnit;
        private readonly IUnitInference unitInference;
        private readonly IUnitParser unitParser;

        /// <summary>
        /// This constructor is for a unit known up front; Resolve always returns the cached result,
        /// so no inference or parser is needed.
        /// </summary>
        public SimpleUnitDescription(ILog log, Unit unit)
            : base(log)
        {
            cachedResult = new UnitResolveResult(unit);
        }

        public SimpleUnitDescription(ILog log, IUnresolvedUnit resultUnit, IUnitInference unitInference, IUnitParser unitParser)
            : base(log)
        {
            if (unitInference == null)
            {
                throw new ArgumentNullException("unitInference");
            }
            if (unitParser == null)
            {
                throw new ArgumentNullException("unitParser");
            }

            this.unitInference = unitInference;
            this.unitParser = unitParser;

            // A null unresolved unit means no unit. It is cached as a result holding a null unit.
            if (resultUnit == null)
            {
                cachedResult = new UnitResolveResult(null);
                return;
            }
            else
            {
                var staticResultUnit = resultUnit as StaticUnit;

                // Only a StaticUnit gets a cached result. A DynamicUnit leaves cachedResult null,
                // which makes Resolve compute the unit for each context.
                cachedResult = staticResultUnit != null ? new UnitResolveResult(staticResultUnit.Unit) : null;

                dynamicUnit = resultUnit as DynamicUnit;
            }
        }

        public IUnitResolveResult Resolve(AstNode context, Expression target, Expression[] arguments)
        {
            if(cachedResult != null)
            {
                return cachedResult;
            }

            IUnitResolveResult result = null;
            if (context != null)
            {
                // A result already annotated on this node is reused, so the template is parsed and
                // any error is logged only once per node.
                result = context.Annotation<IUnitResolveResult>();
            }

            if (result == null)
            {
                if (arguments != null && arguments.Length != 0)
                {
                    // Dynamic units take no call arguments, so a non-empty arguments array throws.
                    throw new ArgumentOutOfRangeException("arguments");
                }

                // With no target, or a target with no inferable unit, Dimensionless is substituted
                // into the template.
                Unit unitSample = target != null ? unitInference.InfereUnit(target) ?? Unit.Dimensionless : Unit.Dimensionless;

                // Example: for the template "@^2" and a target whose unit prints as "m", the
                // string parsed is "m^2".
                string unitString = dynamicUnit.UnitString.Replace("@", unitSample.ToString());
                Unit unit = unitParser.TryParse(unitString);
                if (unit == null)
                {
                    LogHelper.LogError(Log, dynamicUnit.Region, Language.Messages.CouldNotParseUnitStringX0, unitString);
                }
                // A failed parse is still wrapped and cached, holding a null unit, so the error is
                // not logged again for this node.
                result = new UnitResolveResult(unit);


                if (context != null)
                {
                    context.AddAnnotation(result);
                }
            }

            return result;
        }
    }
}
