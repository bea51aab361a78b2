/*
 * Builds the unit description of a member by asking every registered extractor for its units and
 * merging their answers. Methods get a return unit, fields and properties a member unit, and
 * parameterized members also one unit per parameter, each merged on its own. Extractors must be
 * added to UnitExtractors before descriptions are requested; with none, every unit is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.NRefactory.TypeSystem;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal class SplittedUnitDescriptionProvider : ValidationTask, IUnitDescriptionProvider
  {
    private readonly IUnitInference unitInference;
    private readonly IUnitParser unitParser;

    public SplittedUnitDescriptionProvider(ILog log, IUnitInference unitInference, IUnitParser unitParser) : base(log)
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
      UnitExtractors = new List<IUnitExtractor>();
    }

    /// <summary>
    /// Takes the first non-null unit as the answer and logs an error at the region for each later
    /// unit that does not equal it. The first unit is still returned. For answers null, m, s the
    /// result is m with one error for s; if all answers are null, the result is null.
    /// </summary>
    private IUnresolvedUnit CompareAndReturn(DomRegion region, IEnumerable<IUnresolvedUnit> results)
    {
      IUnresolvedUnit result = null;
      foreach (var unit in results)
      {
        if (unit == null)
        {
          continue;
        }
        if (result == null)
        {
          result = unit;
        }
        else if (!result.Equals(unit))
        {
          Log.LogError(region, Language.Messages.DifferentUnitsForSameElementX0X1, result, unit);
        }
      }
      return result;
    }

    private IUnresolvedUnit GetReturnUnit(IMethod method)
    {
      return CompareAndReturn(method.Region, UnitExtractors.Select(u => u.GetReturnUnit(method)));
    }

    private IUnresolvedUnit GetParameterUnit(IParameterizedMember method, IParameter parameter)
    {
      return CompareAndReturn(parameter.Region, UnitExtractors.Select(u => u.GetParameterUnit(method, parameter)));
    }

    private IUnresolvedUnit GetMemberUnit(IMember member)
    {
      return CompareAndReturn(member.Region, UnitExtractors.Select(u => u.GetMemberUnit(member)));
    }

    public ICollection<IUnitExtractor> UnitExtractors { get; private set; }

    public IUnitDescription GetUnitDescription(IMember member)
    {
      IUnresolvedUnit returnUnit = null;

      var method = member as IMethod;
      if (method != null)
      {
        returnUnit = GetReturnUnit(method);
      }
      else if(member is IField || member is IProperty)
      {
        returnUnit = GetMemberUnit(member);
      }

      // In NRefactory, methods and properties are both parameterized members, even with zero
      // parameters. A parameter with no unit keeps a null slot, so positions still match the
      // member's parameter list.
      var parameterizedMember = member as IParameterizedMember;
      if (parameterizedMember != null)
      {
        var parameterUnits = new IUnresolvedUnit[parameterizedMember.Parameters.Count];
        for (int i = 0; i < parameterizedMember.Parameters.Count; i++)
        {
          var parameter = parameterizedMember.Parameters[i];
          // A parameter is looked up on its member, which for an indexer is not an IMethod.
          parameterUnits[i] = GetParameterUnit(parameterizedMember, parameter);
        }

        return new ParameterizedUnitDescription(Log, unitInference, unitParser, parameterizedMember, returnUnit, parameterUnits);
      }

      // Other members, such as events, are described by the return unit alone. That unit is null
      // here, because neither branch above set it.
      return new SimpleUnitDescription(Log, returnUnit, unitInference, unitParser);
    }
  }
}
