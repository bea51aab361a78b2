/*
 * Asks a list of unit description providers in order and returns the first non-null description
 * for a member. It returns null when every provider returns null or the list is empty, so the list
 * order sets priority.
 */
using ICSharpCode.NRefactory.TypeSystem;
using System.Collections.Generic;
using System.Linq;

namespace ElnoRen.UnitsOfMeasure.Validator
{
    internal class ComposedUnitDescriptionProvider : IUnitDescriptionProvider
    {
        public ComposedUnitDescriptionProvider()
        {
            UnitDescriptionProviders = new List<IUnitDescriptionProvider>();
        }

        public IList<IUnitDescriptionProvider> UnitDescriptionProviders { get; private set; }

        public IUnitDescription GetUnitDescription(IMember member)
        {
            // Select is evaluated lazily, so providers after the first non-null answer are never
            // called.
            return UnitDescriptionProviders.Select(p => p.GetUnitDescription(member)).Where(r => r != null).FirstOrDefault();
        }
    }
}
