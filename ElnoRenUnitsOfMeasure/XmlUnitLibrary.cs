using System;
using System.Xml.Linq;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A list of units in XML: each "unit" element has a symbol and a name, and a unit with a
  /// definition is derived from the units listed before it; one without is a base unit.
  /// </summary>
  public class XmlUnitLibrary
  {
    private const string DefaultLibraryResource = "ElnoRen.UnitsOfMeasure.Units.xml";

    private readonly XDocument document;

    private XmlUnitLibrary(XDocument document)
    {
      this.document = document;
    }

    /// <summary>
    /// The library embedded in this assembly: the SI base and derived units and a few scaled
    /// units.
    /// </summary>
    public static XmlUnitLibrary NewDefaultLibrary()
    {
      using (var stream = typeof(XmlUnitLibrary).Assembly.GetManifestResourceStream(DefaultLibraryResource))
      {
        return new XmlUnitLibrary(XDocument.Load(stream));
      }
    }

    /// <summary>
    /// Registers the units in document order; definitions are parsed with the given parser, which
    /// must see the registry for a definition to use the units before it.
    /// </summary>
    public void LoadTo(IUnitRegistry registry, IUnitParser parser)
    {
      if (registry == null)
      {
        throw new ArgumentNullException("registry");
      }
      if (parser == null)
      {
        throw new ArgumentNullException("parser");
      }

      foreach (var element in document.Root.Elements("unit"))
      {
        var symbol = (string) element.Attribute("symbol");
        var name = (string) element.Attribute("name");
        var definition = (string) element.Attribute("definition");
        registry.RegisteredUnits[symbol] = definition == null
                                             ? new BaseUnit(symbol, name)
                                             : parser.Parse(definition, symbol, name, true);
      }
    }
  }
}
