namespace ElnoRen.UnitsOfMeasure
{
  public static class UnitParserExtension
  {
    /// <summary>
    /// Gives null for text that cannot be parsed.
    /// </summary>
    public static Unit TryParse(this IUnitParser unitParser, string unitString)
    {
      return unitParser.Parse(unitString, null, null, false);
    }

    /// <summary>
    /// Throws FormatException for text that cannot be parsed.
    /// </summary>
    public static Unit Parse(this IUnitParser unitParser, string unitString)
    {
      return unitParser.Parse(unitString, null, null, true);
    }
  }
}
