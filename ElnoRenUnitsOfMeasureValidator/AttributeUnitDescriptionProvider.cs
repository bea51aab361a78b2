/*
 * Reads unit attributes from NRefactory type-system entities (method return values, parameters and
 * members) and turns them into unresolved units. All three public getters go through one private
 * scan that returns on the first recognised attribute. A fixed unit string is parsed right away
 * into a StaticUnit. A dynamic unit string is kept raw, with the attribute's source region, so it
 * can be resolved later. A null result means no recognised attribute was present.
 */
using ICSharpCode.NRefactory.TypeSystem;
using System;
using System.Collections.Generic;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    class AttributeUnitDescriptionProvider : ValidationTask, IUnitExtractor
    {
        private readonly IUnitParser unitParser;

        public AttributeUnitDescriptionProvider(ILog log, IUnitParser unitParser) : base(log)
        {
            if (unitParser == null)
            {
                throw new ArgumentNullException("unitParser");
            }

            this.unitParser = unitParser;
        }

        /// <summary>
        /// Attributes are checked in order, and the first one of the three recognised kinds decides
        /// the result, so any later unit attributes are ignored. The region argument is used only
        /// for the parse warning.
        /// </summary>
        private IUnresolvedUnit GetUnitFromAttribute( DomRegion region, IEnumerable<IAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                // Types are matched by full name because these attributes come from the analysed
                // code's type system rather than from loaded runtime types.
                if (attribute.AttributeType.FullName == typeof(UnitAttribute).FullName)
                {
                    // The unit string is the attribute's first positional argument, read as its
                    // compile-time constant value.
                    string unitString = (string)attribute.PositionalArguments[0].ConstantValue;
                    Unit unit = unitParser.TryParse(unitString);
                    if (unit == null)
                    {
                        LogHelper.LogWarning(Log, region, Language.Messages.CouldNotParseUnitStringX0, unitString);
                    }

                    // A failed parse still returns a StaticUnit, which holds a null unit, after
                    // the warning has been logged.
                    return new StaticUnit(unit);
                }
                else if (attribute.AttributeType.FullName == typeof(DynamicUnitAttribute).FullName)
                {
                    string unitString = (string)attribute.PositionalArguments[0].ConstantValue;
                    // The attribute's own region is stored so that errors raised when the string
                    // is resolved later point at the attribute.
                    return new DynamicUnit(unitString, attribute.Region);
                }
                else if (attribute.AttributeType.FullName == typeof(UnitStringAttribute).FullName)
                {
                    return new StaticUnit(Unit.Dimensionless);
                }
            }

            return null;
        }
        
        public IUnresolvedUnit GetReturnUnit(IMethod method)
        {
            return GetUnitFromAttribute(method.Region, method.ReturnTypeAttributes);
        }
        
        /// <summary>
        /// Only the parameter's attributes are read; the method argument is not used.
        /// </summary>
        public IUnresolvedUnit GetParameterUnit(IParameterizedMember method, IParameter parameter)
        {
            return GetUnitFromAttribute(parameter.Region, parameter.Attributes);
        }
        
        public IUnresolvedUnit GetMemberUnit(IMember member)
        {
            return GetUnitFromAttribute(member.Region, member.Attributes);
        }
    }
}
