using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// Reads the unit text that all parsers share: symbols joined by "*" and "/", integer powers
  /// "^n" (negative too), parentheses, plain numbers as factors, and "1" for dimensionless.
  /// A symbol is any run of characters other than white space, "*", "/", "^", "(" and ")"
  /// that does not start with a digit, so "{v}" and "{0}" are symbols. The parser that calls it
  /// looks the symbols up.
  /// </summary>
  internal class UnitExpression
  {
    private static readonly Regex numberRegex =
      new Regex(@"\G[0-9]+(\.[0-9]*)?([eE][+-]?[0-9]+)?", RegexOptions.Compiled);
    private static readonly Regex integerRegex = new Regex(@"\G[+-]?[0-9]+", RegexOptions.Compiled);
    private static readonly Regex symbolRegex = new Regex(@"\G[^\s*/^()0-9.][^\s*/^()]*", RegexOptions.Compiled);

    private readonly string text;
    private readonly Func<string, Unit> lookup;
    private int position;

    private UnitExpression(string text, Func<string, Unit> lookup)
    {
      this.text = text;
      this.lookup = lookup;
    }

    /// <summary>
    /// The common body of IUnitParser.Parse; lookup gives the unit of a symbol, or null.
    /// </summary>
    public static Unit Parse(string definition, string symbol, string description, bool throwOnError,
                             Func<string, Unit> lookup)
    {
      Unit unit;
      try
      {
        if (definition == null)
        {
          throw new FormatException("No unit string given");
        }
        var expression = new UnitExpression(definition, lookup);
        unit = expression.ParseProduct();
        expression.SkipWhiteSpace();
        if (expression.position != definition.Length)
        {
          throw expression.Error();
        }
      }
      catch (FormatException)
      {
        if (throwOnError)
        {
          throw;
        }
        return null;
      }
      return symbol == null ? unit : unit.Named(symbol, description);
    }

    private FormatException Error()
    {
      return new FormatException(string.Format("Unexpected text at {0} in unit string \"{1}\"", position, text));
    }

    private void SkipWhiteSpace()
    {
      while (position < text.Length && char.IsWhiteSpace(text[position]))
      {
        position++;
      }
    }

    private bool Accept(char c)
    {
      SkipWhiteSpace();
      if (position < text.Length && text[position] == c)
      {
        position++;
        return true;
      }
      return false;
    }

    private string Match(Regex regex)
    {
      SkipWhiteSpace();
      var match = regex.Match(text, position);
      if (!match.Success)
      {
        return null;
      }
      position += match.Length;
      return match.Value;
    }

    private Unit ParseProduct()
    {
      var unit = ParsePower();
      while (true)
      {
        if (Accept('*'))
        {
          unit = unit * ParsePower();
        }
        else if (Accept('/'))
        {
          unit = unit / ParsePower();
        }
        else
        {
          return unit;
        }
      }
    }

    /// <summary>
    /// Powers bind left to right: "m^2^3" is (m^2)^3.
    /// </summary>
    private Unit ParsePower()
    {
      var unit = ParseAtom();
      while (Accept('^'))
      {
        var power = Match(integerRegex);
        if (power == null)
        {
          throw Error();
        }
        unit = unit.Pow(int.Parse(power, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
      }
      return unit;
    }

    private Unit ParseAtom()
    {
      if (Accept('('))
      {
        var inner = ParseProduct();
        if (!Accept(')'))
        {
          throw Error();
        }
        return inner;
      }

      var number = Match(numberRegex);
      if (number != null)
      {
        return Unit.FromFactor(double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture));
      }

      var start = position;
      var symbol = Match(symbolRegex);
      var unit = symbol != null ? lookup(symbol) : null;
      if (unit == null)
      {
        position = start;
        throw Error();
      }
      return unit;
    }
  }
}
