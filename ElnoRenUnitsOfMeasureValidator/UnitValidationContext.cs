/*
 * Holds state reused across validation runs: the external unit parser and a cache of loaded
 * assemblies. Assemblies are loaded with Cecil and keyed by path plus last write time, so a
 * rewritten file gets a new key. The assembly that defines object is always added after the
 * caller's references. Source files are parsed again on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ICSharpCode.NRefactory.CSharp;
using ICSharpCode.NRefactory.TypeSystem;

namespace ElnoRen.UnitsOfMeasure.Validator
{
  internal class UnitValidationContext : IValidationContext
  {
    public IUnitParser UnitParser { get; private set; }

    private readonly CachedFactory<string, string, IUnresolvedAssembly> assemblyCache =
      new CachedFactory<string, string, IUnresolvedAssembly>(parameter => new CecilLoader(false).LoadAssemblyFile(parameter),
                                                             4, TimeSpan.FromMinutes(5));

    public UnitValidationContext(IUnitParser unitParser)
    {
      if (unitParser == null)
      {
        throw new ArgumentNullException("unitParser");
      }

      this.UnitParser = unitParser;
    }

    public IUnresolvedAssembly[] GetProjectReferences(string[] referencedAssemblies)
    {
      if (referencedAssemblies == null)
      {
        throw new ArgumentNullException("referencedAssemblies");
      }

      var assemblies = new Assembly[]
                         {
                           typeof (object).Assembly
                         };

      var assemblyPaths =
        referencedAssemblies.Concat(assemblies.Select(a => a.Location)).ToArray();
       // For example, a path p last written at time t gets the key "p:t", so a rebuilt assembly is
       // not matched to its old entry.
       var assemblyIdentifiers = assemblyPaths.Select(s => s + ":" + File.GetLastWriteTime(s)).ToArray();

      var projectContents = new IUnresolvedAssembly[assemblyPaths.Length];
      for (var i = 0; i < assemblyPaths.Length; i++)
      {
        // This first pass passes no path and false. Entries still null afterwards are filled in
        // parallel below, with the path and true.
        projectContents[i] = assemblyCache.Get(assemblyIdentifiers[i], null, false);
      }

      Parallel.ForEach(projectContents.Select((value, index) => new
                                                                  {
                                                                    value,
                                                                    index
                                                                  }).Where(p => p.value == null), element => 
                                                                  {
                                                                    projectContents[element.index] = assemblyCache.Get(
                                                                      assemblyIdentifiers[element.index],
                                                                      assemblyPaths[element.index], true);
                                                                  });

      // This is called once per run, after every lookup has finished.
      assemblyCache.AsyncNextGeneration();
      return projectContents;
    }


    /// <summary>
    /// Both the syntax tree and its type-system form are returned. The resolver needs the tree, and
    /// the project content needs the unresolved file.
    /// </summary>
    private static KeyValuePair<IUnresolvedFile, SyntaxTree> ParseFile(string file)
    {
      using (FileStream stream = File.OpenRead(file))
      {
        var parser = new CSharpParser();
        var parsedUnit = parser.Parse(stream, file);
        var parsedFile = parsedUnit.ToTypeSystem();

        return new KeyValuePair<IUnresolvedFile, SyntaxTree>(parsedFile, parsedUnit);
      }
    }
    private readonly CachedFactory<string, string, KeyValuePair<IUnresolvedFile, SyntaxTree>> parsedFileCache =
      new CachedFactory<string, string, KeyValuePair<IUnresolvedFile, SyntaxTree>>(ParseFile, 4, TimeSpan.FromMinutes(5));

    /// <summary>
    /// Reads and parses every file on each call, in parallel; the result need not keep the order
    /// of filePaths.
    /// </summary>
    public KeyValuePair<IUnresolvedFile, SyntaxTree>[] ParseFiles(string[] filePaths)
    {
      if (filePaths == null)
      {
        throw new ArgumentNullException("filePaths");
      }
      return filePaths.AsParallel().Select(ParseFile).ToArray();
    }
  }
}
