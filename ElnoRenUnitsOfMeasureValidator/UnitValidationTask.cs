/*
 * Runs unit validation over the build's source files and references, reporting through MsBuildLog.
 * The parser and unit library context is built once per process and kept in a static field that
 * every task instance reuses. The lock lets only one concurrent build do that setup.
 */
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    public class UnitValidationTask : Task
    {
        static readonly object SyncRoot = new object();
        static IValidationContext unitValidationContext;

        [Required]
        public ITaskItem[] Files { get; set; }

        string[] GetFiles()
        {
            // The FullPath metadata gives absolute paths whatever form the item specs take.
            return Files.Select(f => f.GetMetadata("FullPath")).ToArray();
        }

        [Required]
        public ITaskItem[] References { get; set; }

        string[] GetReferences()
        {
            // Empty item specs are dropped, and the others pass through as written.
            return References.Select(r => r.ItemSpec).Where(str => !string.IsNullOrEmpty(str)).ToArray();
        }

        public override bool Execute()
        {
            lock (SyncRoot)
            {
                if (unitValidationContext == null)
                {
                    var parser = ComposedUnitParser.NewDefaultUnitParser();
                    var library = XmlUnitLibrary.NewDefaultLibrary();
                    // Units must be loaded into the parser's registry before the context is
                    // created from that parser.
                    library.LoadTo(parser.GetUnitRegistry(), parser);
                    unitValidationContext = UnitValidation.CreateNewContext(parser);
                }
            }
            // Validation runs outside the lock and uses the shared cached context.
            return UnitValidation.Validate(GetFiles(), GetReferences(), new MsBuildLog(Log), unitValidationContext);
        }
    }
}
