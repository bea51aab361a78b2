/*
 * Checks unit parsing over the embedded default library, which NewLibraryParser loads into a fresh
 * composed parser. That parser is also given to LoadTo as the parser for definitions, so each
 * definition can use the units registered before it. The cases cover Equals against IsUnit,
 * ToString text that parses back inside a longer unit string, lookup across several parsers, bad
 * text and a few library units.
 */
using System;
using Xunit;

namespace ElnoRen.UnitsOfMeasure.Tests
{
  public class UnitParserTests
  {
    static ComposedUnitParser NewLibraryParser()
    {
      var parser = ComposedUnitParser.NewDefaultUnitParser();
      XmlUnitLibrary.NewDefaultLibrary().LoadTo(parser.GetUnitRegistry(), parser);
      return parser;
    }

    [Fact]
    public void IsUnitIgnoresTheFactorButEqualsDoesNot()
    {
      var parser = NewLibraryParser();
      Assert.True(parser.Parse("km").IsUnit(parser.Parse("m")));
      // km and m share the exponents m^1 but have factors 1000 and 1, so IsUnit holds while Equals
      // fails.
      Assert.NotEqual(parser.Parse("km"), parser.Parse("m"));
      Assert.True(parser.Parse("N") == parser.Parse("kg*m/s^2"));
      Assert.False(parser.Parse("N") != parser.Parse("kg*m/s^2"));
      // kg*m/s has s^-1 where N has s^-2.
      Assert.False(parser.Parse("N").IsUnit(parser.Parse("kg*m/s")));
    }

    [Fact]
    public void ToStringReadsBackInsideALongerUnitString()
    {
      var parser = NewLibraryParser();
      var speed = parser.Parse("m") / parser.Parse("s");
      Assert.Equal(parser.Parse("m^2/s^2"), parser.Parse("@^2".Replace("@", speed.ToString())));
      // speed prints as "(m/s)". The parentheses make "s/(m/s)" read as s^2/m instead of s/m/s,
      // which is 1/m.
      Assert.Equal(parser.Parse("s^2/m"), parser.Parse("s/{0}".Replace("{0}", speed.ToString())));
      var scaled = parser.Parse("km*h");
      // km*h has factor 1000*3600 = 3600000 and prints as "(3600000*m*s)". Squaring it gives
      // 12960000000000*m^2*s^2.
      Assert.Equal(parser.Parse("12960000000000*m^2*s^2"), parser.Parse("@^2".Replace("@", scaled.ToString())));
      Assert.Equal("1", Unit.Dimensionless.ToString());
      Assert.Equal("km", parser.Parse("km").ToString());
    }

    [Fact]
    public void ComposedParserLooksUpEachSymbolInItsParsersInOrder()
    {
      var parser = ComposedUnitParser.NewDefaultUnitParser();
      var velocity = new BaseUnit("{v}");
      parser.GetUnitRegistry().RegisteredUnits.Add("{v}", velocity);
      parser.UnitParsers.Add(new CachedUnitParser(NewLibraryParser()));
      // {v} is known only to the first parser's registry and m only to the library parser, so the
      // product needs both of them.
      Assert.Equal(velocity * parser.Parse("m"), parser.Parse("{v}*m"));
      Assert.Null(NewLibraryParser().TryParse("{v}*m"));
    }

    [Fact]
    public void BadTextGivesNullOrFormatException()
    {
      var parser = new CachedUnitParser(NewLibraryParser());
      // These are a trailing operator, an unclosed parenthesis, a power that is not an integer, an
      // unknown symbol, a stray closing parenthesis and empty text. Each gives null through
      // TryParse and a FormatException through Parse.
      foreach (var bad in new[] { "m*", "(m", "m^x", "m^1.5", "furlong", "m)", "" })
      {
        Assert.Null(parser.TryParse(bad));
        Assert.Throws<FormatException>(() => parser.Parse(bad));
      }
    }

    [Fact]
    public void DefaultLibraryDefinesDerivedAndScaledUnits()
    {
      var parser = NewLibraryParser();
      Assert.Equal(parser.Parse("kg*m^2/s^3"), parser.Parse("W"));
      Assert.Equal(parser.Parse("kg*m^2/(s^3*A)"), parser.Parse("V"));
      Assert.Equal(parser.Parse("3600*s"), parser.Parse("h"));
      Assert.Equal(parser.Parse("1/s"), parser.Parse("Hz"));
      // "1" is read as a plain number factor with no exponents, so it equals Dimensionless.
      Assert.Equal(Unit.Dimensionless, parser.Parse("1"));
      Assert.True(parser.Parse("g").IsUnit(parser.Parse("kg")));
    }
  }
}
