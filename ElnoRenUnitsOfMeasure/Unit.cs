using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ElnoRen.UnitsOfMeasure
{
  /// <summary>
  /// A numeric factor times integer powers of named base units; km is 1000 * m^1, N is
  /// 1 * kg^1 * m^1 * s^-2. A unit parsed under a symbol keeps that symbol for its text.
  /// </summary>
  public class Unit
  {
    /// <summary>
    /// Relative tolerance for comparing factors, so that 60*60*s equals 3600*s.
    /// </summary>
    private const double FactorTolerance = 1e-12;

    private static readonly Unit dimensionless = FromFactor(1);

    private readonly double factor;
    private readonly SortedDictionary<string, int> exponents;

    internal Unit(double factor, SortedDictionary<string, int> exponents)
      : this(factor, exponents, null, null)
    {
    }

    private Unit(double factor, SortedDictionary<string, int> exponents, string symbol, string description)
    {
      this.factor = factor;
      this.exponents = exponents;
      Symbol = symbol;
      Description = description;
    }

    /// <summary>
    /// Used by BaseUnit: the unit is its own symbol to the first power.
    /// </summary>
    protected Unit(string symbol, string description)
      : this(1, new SortedDictionary<string, int>(StringComparer.Ordinal) { { symbol, 1 } }, symbol, description)
    {
      if (string.IsNullOrEmpty(symbol))
      {
        throw new ArgumentNullException("symbol");
      }
    }

    public static Unit Dimensionless
    {
      get { return dimensionless; }
    }

    /// <summary>
    /// Null for a unit that was only computed; its text is then built from its base units.
    /// </summary>
    public string Symbol { get; private set; }

    public string Description { get; private set; }

    internal static Unit FromFactor(double factor)
    {
      return new Unit(factor, new SortedDictionary<string, int>(StringComparer.Ordinal));
    }

    /// <summary>
    /// The same unit under a symbol and description, as a unit definition gives it.
    /// </summary>
    internal Unit Named(string symbol, string description)
    {
      return new Unit(factor, exponents, symbol, description);
    }

    internal Unit Pow(int power)
    {
      var result = new SortedDictionary<string, int>(StringComparer.Ordinal);
      if (power != 0)
      {
        foreach (var exponent in exponents)
        {
          result.Add(exponent.Key, exponent.Value * power);
        }
      }
      return new Unit(Math.Pow(factor, power), result);
    }

    private static Unit Combine(Unit left, Unit right, int rightSign)
    {
      var result = new SortedDictionary<string, int>(left.exponents, StringComparer.Ordinal);
      foreach (var exponent in right.exponents)
      {
        int current;
        result.TryGetValue(exponent.Key, out current);
        current += rightSign * exponent.Value;
        if (current == 0)
        {
          result.Remove(exponent.Key);
        }
        else
        {
          result[exponent.Key] = current;
        }
      }
      var resultFactor = rightSign > 0 ? left.factor * right.factor : left.factor / right.factor;
      return new Unit(resultFactor, result);
    }

    public static Unit operator *(Unit left, Unit right)
    {
      return Combine(left, right, 1);
    }

    public static Unit operator /(Unit left, Unit right)
    {
      return Combine(left, right, -1);
    }

    /// <summary>
    /// True when both measure the same kind of quantity: the same exponents, whatever the
    /// factor (km is m, N is kg*m/s^2).
    /// </summary>
    public bool IsUnit(Unit other)
    {
      return !ReferenceEquals(other, null) && exponents.Count == other.exponents.Count &&
             exponents.All(e => { int o; return other.exponents.TryGetValue(e.Key, out o) && o == e.Value; });
    }

    /// <summary>
    /// The same kind and the same factor; the symbol does not count (N equals kg*m/s^2, km does
    /// not equal m).
    /// </summary>
    public override bool Equals(object obj)
    {
      var other = obj as Unit;
      return IsUnit(other) &&
             Math.Abs(factor - other.factor) <= FactorTolerance * Math.Max(Math.Abs(factor), Math.Abs(other.factor));
    }

    public override int GetHashCode()
    {
      // The factor is left out, since equal factors may differ in their last bits.
      var hash = 17;
      foreach (var exponent in exponents)
      {
        hash = hash * 31 + exponent.Key.GetHashCode();
        hash = hash * 31 + exponent.Value;
      }
      return hash;
    }

    public static bool operator ==(Unit left, Unit right)
    {
      return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
    }

    public static bool operator !=(Unit left, Unit right)
    {
      return !(left == right);
    }

    /// <summary>
    /// The symbol of a named unit, "1" for Dimensionless, else an expression over the base units
    /// such as "(kg*m/s^2)" or "s^-1". An expression of more than one term stands in parentheses,
    /// so that it reads back the same when pasted into a longer unit string ("@^2", "s/{0}").
    /// </summary>
    public override string ToString()
    {
      if (Symbol != null)
      {
        return Symbol;
      }

      var numerator = new List<string>();
      var denominator = new List<string>();
      if (factor != 1)
      {
        numerator.Add(factor.ToString("R", CultureInfo.InvariantCulture));
      }
      foreach (var exponent in exponents)
      {
        if (exponent.Value > 0)
        {
          numerator.Add(exponent.Value == 1 ? exponent.Key : exponent.Key + "^" + exponent.Value);
        }
        else
        {
          denominator.Add(exponent.Value == -1 ? exponent.Key : exponent.Key + "^" + -exponent.Value);
        }
      }

      if (numerator.Count + denominator.Count == 0)
      {
        return "1";
      }
      if (numerator.Count == 0 && denominator.Count == 1)
      {
        var single = exponents.First();
        return single.Key + "^" + single.Value;
      }

      var text = numerator.Count == 0 ? "1" : string.Join("*", numerator);
      if (denominator.Count > 0)
      {
        text += "/" + string.Join("/", denominator);
      }
      return numerator.Count + denominator.Count > 1 ? "(" + text + ")" : text;
    }
  }
}
