using System;
using ElnoRen.UnitsOfMeasure;

namespace Example
{
  /// <summary>
  /// A body moving along a line, declaring its units in each way the validator reads.
  /// </summary>
  public class Motion
  {
    /// <summary>The distance covered so far [m]</summary>
    public double Distance;

    [Unit("s")]
    public double Time;

    [Unit("rpm")]
    public double WheelSpeed;

    [Unit("m")]
    public Vector Position;

    /// <returns>[m/s]</returns>
    public double Speed()
    {
      return Distance / Time;
    }

    /// <param name="duration">[s]</param>
    public void MoveOn(double duration)
    {
      double step; // [m] the distance of this step
      step = Speed() * duration;
      Distance += step;
      Time += duration;
    }

    [return: Unit("m")]
    public double DistanceTo([Unit("m")] double point)
    {
      return Math.Abs(point - Distance);
    }

    /// <summary>
    /// The square of any value: {value} is the unit of the argument.
    /// </summary>
    [return: DynamicUnit("{value}*{value}")]
    public static double Square([AnyUnit] double value)
    {
      return value * value;
    }

    /// <summary>
    /// A length in metres given in another unit of length: [unit] is the text of the argument.
    /// </summary>
    [return: DynamicUnit("[unit]")]
    public static double ToLength(double metres, [UnitString(UnderlayingUnitConstraint = "m")] string unit)
    {
      return unit == "km" ? metres / 1000 : metres;
    }

    [return: Unit("m^2")]
    public double Area()
    {
      double area; // [m^2]
      area = Square(Distance);
      area += Position.LengthSquared();
      return area;
    }

    [return: Unit("km")]
    public double Kilometres()
    {
      double kilometres; // [km]
      kilometres = ToLength(Distance, "km");
      return kilometres;
    }

    /// <returns>[1/min]</returns>
    public double Frequency()
    {
      return WheelSpeed;
    }

    public void Restart(double steps)
    {
      // steps have no unit: the check is silenced for this one assignment
      Time = /*ignore unit*/ steps;
    }

    public void Mistake()
    {
      MoveOn(Distance); // the one deliberate unit mistake: a length passed for a duration
    }
  }

  public class Vector
  {
    public double X;

    public double Y;

    /// <summary>
    /// @ is the unit of the vector this is called on.
    /// </summary>
    [return: DynamicUnit("@^2")]
    public double LengthSquared()
    {
      return X * X + Y * Y;
    }
  }
}
