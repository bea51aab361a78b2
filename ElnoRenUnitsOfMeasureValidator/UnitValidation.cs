/*
 * Runs a units-of-measure check over a set of source files. The static Validate builds an instance
 * whose constructor does all the work and records the outcome in Success. The work parses the
 * files and builds an NRefactory compilation with the referenced assemblies. It then registers
 * units declared by assembly attributes, annotates each syntax tree with units in a resolve pass,
 * and validates the trees in parallel. Success is cleared through a callback given to the wrapping
 * log.
 */
using ICSharpCode.NRefactory;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.CSharp.Resolver;
using ICSharpCode.NRefactory.CSharp.TypeSystem;
using ICSharpCode.NRefactory.TypeSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;


namespace ElnoRen.UnitsOfMeasure.Validator
{
  public class UnitValidation
  {
    private readonly string[] files;
    private readonly string[] referencedAssemblies;
    private readonly UnitValidationContext unitValidationContext;
    private readonly ILog log;
    private readonly IUnitParser unitParser;
    private readonly IUnitRegistry unitRegistry;

    /// <summary>
    /// The context can be passed to many Validate calls, so its assembly cache is kept between
    /// runs.
    /// </summary>
    public static IValidationContext CreateNewContext(IUnitParser unitParser)
    {
      return new UnitValidationContext(unitParser);
    }

    public static bool Validate(string[] files, string[] assemblies, ILog log, IValidationContext context)
    {
      var stopwatch = Stopwatch.StartNew();
      // Only contexts made by CreateNewContext are accepted; any other kind raises
      // ArgumentOutOfRangeException before any work is done.
      if (!(context is UnitValidationContext))
      {
        throw new ArgumentOutOfRangeException("context");
      }

      // Constructing the instance runs the whole validation, so the measured time covers all of
      // it.
      var unitValidation = new UnitValidation(files, assemblies, log, (UnitValidationContext) context);
      stopwatch.Stop();

      log.LogMessage(string.Format(Language.Messages.ProcessingTimeX0, stopwatch.Elapsed));

      return unitValidation.Success;
    }


    private UnitValidation(string[] files, string[] referencedAssemblies, ILog log, UnitValidationContext unitValidationContext)
    {
      if (files == null)
      {
        throw new ArgumentNullException("files");
      }
      if (referencedAssemblies == null)
      {
        throw new ArgumentNullException("referencedAssemblies");
      }
      if (log == null)
      {
        throw new ArgumentNullException("log");
      }

      this.files = files;
      this.referencedAssemblies = referencedAssemblies;

      Success = true;
      // Success starts true, and the callback given to the wrapping log sets it to false. Success
      // therefore stays true only if the wrapper never invokes that callback during this run.
      this.log = new ThreadSafeNotifyErrorLog(log, () => Success = false);
      this.unitValidationContext = unitValidationContext;

      // The registry of attribute-declared units is added to the composed list before the
      // context's parser, and the cache wraps both.
      this.unitRegistry = new RegisteredUnitParser();
      var composedUnitParser = new ComposedUnitParser();
      composedUnitParser.UnitParsers.Add((RegisteredUnitParser) this.unitRegistry);
      composedUnitParser.UnitParsers.Add(unitValidationContext.UnitParser);
      this.unitParser = new CachedUnitParser(composedUnitParser);
      Validate();
    }

    public bool Success { get; private set; }


    private void RegisterAssemblyUnits(IEnumerable<IAssembly> assemblies)
    {
      foreach (var assembly in assemblies)
      {
        foreach (var attribute in assembly.AssemblyAttributes)
        {
          // Attributes come from the compilation's type system, not from loaded types, so they are
          // matched by full type name.
          if (attribute.AttributeType.FullName == typeof(UnitDefinitionAttribute).FullName)
          {
            // The first positional argument is the symbol and the second the description. A third
            // argument is a definition to parse; without it, a new base unit is registered. Either
            // way the unit is stored under the symbol, replacing any earlier one with that symbol.
            var symbol = attribute.PositionalArguments[0].ConstantValue as string;
            var description = attribute.PositionalArguments[1].ConstantValue as string;

            if (description == null)
            {
              log.LogError(attribute.Region, Language.Messages.UnitNameCannotBeNullForX0, attribute);
            }
            else if (symbol == null)
            {
              log.LogError(attribute.Region, Language.Messages.UnitAbbreviationCannotBeNullForX0, attribute);
            }
            else if (attribute.PositionalArguments.Count == 3)
            {  
              var definition = attribute.PositionalArguments[2].ConstantValue as string;
              try
              {
                // Parsing goes through this.unitParser, whose composed list includes the registry,
                // so a definition can refer to units registered by earlier attributes in this
                // loop.
                var unit = this.unitParser.Parse(definition, symbol, description, true);

                this.unitRegistry.RegisteredUnits[symbol] = unit;
              }
              catch (FormatException)
              {
                log.LogError(attribute.Region, Language.Messages.CouldNotParseUnitStringX0, definition);
              }
            }
            else
            {
              unitRegistry.RegisteredUnits[symbol] = new BaseUnit(symbol, description);
            }
          }
        }
      }
    }

    private void Validate()
    {
      try
      {
        var unresolvedAssemblies = unitValidationContext.GetProjectReferences(this.referencedAssemblies);

        var parsedFiles = unitValidationContext.ParseFiles(this.files);

        IProjectContent projectContent = new CSharpProjectContent();

        var syntaxTrees = new Dictionary<IUnresolvedFile, SyntaxTree>();
        foreach (var file in parsedFiles)
        {
          // Validation ends at the first file with parse errors, and nothing after it is checked.
          if (file.Key.Errors.Count > 0)
          {
            return;
          }
          syntaxTrees.Add(file.Key, file.Value);
          // Project content is immutable; each update returns a new instance, which must be kept.
          projectContent = projectContent.UpdateProjectContent(null, file.Key);
        }

        projectContent = projectContent.AddAssemblyReferences(unresolvedAssemblies);
        var compilation = projectContent.CreateCompilation();

        RegisterAssemblyUnits(compilation.Assemblies);

        var argumentsFinder = new ArgumentsFinder();

        var unitInference = new UnitInference(log, argumentsFinder);

        // Member units come from XML documentation and from attributes. The external provider is
        // added ahead of this provider in the composed list and is given the compilation's
        // assemblies.
        var unitDescriptionProvider = new SplittedUnitDescriptionProvider(log, unitInference,
                                                                          unitParser);
        unitDescriptionProvider.UnitExtractors.Add(new XmlDocumentationUnitDescriptionProvider(log, unitParser));
        unitDescriptionProvider.UnitExtractors.Add(new AttributeUnitDescriptionProvider(log, unitParser));

        var composedUnitDescriptionProvider = new ComposedUnitDescriptionProvider();
        composedUnitDescriptionProvider.UnitDescriptionProviders.Add(new ExternalUnitDescriptionProvider(log, unitInference,
                                                            unitParser, compilation.Assemblies));
        composedUnitDescriptionProvider.UnitDescriptionProviders.Add(unitDescriptionProvider);

        // One scope and one extractor are shared by all files, so a member referenced from several
        // files maps to the same shared element.
        var sharedElementScope = new SharedElementScope();
        var unitExtractor = new UnitExtractor(log, sharedElementScope, unitParser, composedUnitDescriptionProvider);

        // Annotation runs file by file and finishes for every file before the parallel validation
        // below starts.
        foreach (var parsedFile in projectContent.Files)
        {
          var astResolver = new CSharpAstResolver(compilation, syntaxTrees[parsedFile], (CSharpUnresolvedFile) parsedFile);
          astResolver.ApplyNavigator(unitExtractor);
        }

        IAstValidator astValidator = new AstValidator(log, unitInference, argumentsFinder);
        Parallel.ForEach(syntaxTrees.Values, astValidator.Validate);
      }
      catch (AggregateException aggregate)
      {
        foreach (var innerException in aggregate.InnerExceptions)
        {
          log.LogError(innerException.Message);
        }
      }
      catch (Exception exception)
      {
        log.LogError(exception.Message);
      }
    }
  }
}
