/*
 * Acts as a resolve navigator. The resolver calls Resolved for each node, and each resolved symbol
 * is mapped to a shared element from the shared scope and attached to the node as an annotation.
 * Non-parameter locals get their unit from a single-line comment right after the declaration.
 * Other symbols get it from the description provider the first time they are seen. For method and
 * constructor declarations, the description is resolved into parameter units and a result unit,
 * which are attached to the parameter annotations and to the node.
 */
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.Semantics;
using ICSharpCode.NRefactory.TypeSystem;
using System;
using System.Text.RegularExpressions;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal class UnitExtractor : ValidationTask, IResolveVisitorNavigator
  {
    private readonly IUnitParser unitParser;
    private readonly SharedElementScope sharedElementScope;
    private readonly IUnitDescriptionProvider unitDescriptionProvider;

    /// <summary>
    /// Matches a comment that begins, after optional whitespace, with a unit in square brackets,
    /// optionally followed by whitespace and free text; for example " [m/s] speed" gives "m/s".
    /// </summary>
    private readonly Regex commentRegex =
      new Regex(@"^ \s* \[ (?<unit> .*?) \]  (\s.*)?  $", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

    public UnitExtractor(ILog log, SharedElementScope sharedElementScope, IUnitParser unitParser,
                         IUnitDescriptionProvider unitDescriptionProvider) : base(log)
    {
      if (sharedElementScope == null)
      {
        throw new ArgumentNullException("sharedElementScope");
      }
      if (unitParser == null)
      {
        throw new ArgumentNullException("unitParser");
      }
      if (unitDescriptionProvider == null)
      {
        throw new ArgumentNullException("unitDescriptionProvider");
      }

      this.sharedElementScope = sharedElementScope;
      this.unitParser = unitParser;
      this.unitDescriptionProvider = unitDescriptionProvider;
    }

    /// <summary>
    /// Asking for Resolve on every node makes the resolver call Resolved across the whole tree.
    /// </summary>
    public ResolveVisitorNavigationMode Scan(AstNode node)
    {
      return ResolveVisitorNavigationMode.Resolve;
    }

    /// <summary>
    /// Conversions are not inspected.
    /// </summary>
    public void ProcessConversion(Expression expression, ResolveResult result, Conversion conversion, IType targetType)
    {

    }

    /// <summary>
    /// Returns null both when the comment has no bracketed unit and when the unit cannot be parsed.
    /// Only the second case logs an error.
    /// </summary>
    private Unit GetUnitFromComment(Comment comment)
    {
      var match = commentRegex.Match(comment.Content);
      if (match.Success)
      {
        var unitString = match.Result("${unit}");
        var unit = unitParser.TryParse(unitString);

        if (unit == null)
        {
          Log.LogError(comment.GetRegion(), Language.Messages.CouldNotParseUnitStringX0, unitString);
        }

        return unit;
      }

      return null;
    }

    private IUnitDescription GetUnitForLocalElement(VariableDeclarationStatement declaration)
    {
      // The comment must be the node right after the declaration, as in "double d = 0; // [m]".
      // Block comments and comments on other lines are not considered.
      if (declaration.NextSibling is Comment && ((Comment) declaration.NextSibling).CommentType == CommentType.SingleLine)
      {
        var unit = GetUnitFromComment((Comment) declaration.NextSibling);

        if (unit != null)
        {
          return new SimpleUnitDescription(Log, unit);
        }
      }

      return null;
    }

    public void Resolved(AstNode node, ResolveResult result)
    {
      bool isNew;
      var sharedElement = sharedElementScope.GetSharedElement(result, out isNew);

      if (sharedElement != null)
      {
        node.AddAnnotation(sharedElement);

        // A non-parameter local takes its unit from its declaration comment, overwriting any
        // earlier description, possibly with null. Members get a description only when their
        // shared element is first created, so later references reuse it.
        if (node is VariableInitializer && node.Parent is VariableDeclarationStatement &&
            result is LocalResolveResult && !((LocalResolveResult) result).IsParameter)
        {
          sharedElement.UnitDescription = GetUnitForLocalElement((VariableDeclarationStatement) node.Parent);
        }
        else if (isNew)
        {
          var memberResolveResult = result as MemberResolveResult;
          if (memberResolveResult != null)
          {
            sharedElement.UnitDescription = unitDescriptionProvider.GetUnitDescription(memberResolveResult.Member);
          }
        }

        var methodDeclaration = node as MethodDeclaration;
        var constructorDeclaration = node as ConstructorDeclaration;
        if (methodDeclaration != null || constructorDeclaration != null)
        {
          // Resolving with no target and no arguments yields the declaration's own units.
          // ArgumentUnits is indexed in parameter order, so it needs at least one entry per
          // declared parameter.
          var resolveResults = sharedElement.UnitDescription.Resolve(node, null, null);
          AstNodeCollection<ParameterDeclaration> parameterDeclarations = null;
          if (methodDeclaration != null)
          {
            parameterDeclarations = methodDeclaration.Parameters;
          }
          else if (constructorDeclaration != null)
          {
            parameterDeclarations = constructorDeclaration.Parameters;
          }

          int i = 0;
          foreach (var parameterDeclaration in parameterDeclarations)
          {
            var argumentUnit = resolveResults.ArgumentUnits[i++];
            if (argumentUnit == null)
            {
              continue;
            }
            // Parameters without a shared element annotation keep whatever description they had.
            var parField = parameterDeclaration.Annotation<ISharedElement>();
            if (parField != null)
            {
              parField.UnitDescription = new SimpleUnitDescription(Log, argumentUnit);
            }
          }

          if (resolveResults.ResultUnit != null)
          {
            node.AddAnnotation(resolveResults.ResultUnit);
          }
        }
      }
      // The resolve result is attached to every node, whether or not a shared element was found.
      node.AddAnnotation(result);
    }
  }
}
