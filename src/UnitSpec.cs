namespace BrmlToTopas
{
  /// <summary>
  /// A unit as a prefix and a base unit. The default is Base.None with Prefix.None, the unit of
  /// a dimensionless value. == and != compare by value, so two instances of the same unit are
  /// equal.
  /// </summary>
  public class UnitSpec
  {
    public enum Base
    {
      None,
      Angstrom,
      Ampere,
      Celsius,
      Meter,
      Degree,
      Kelvin,
      Volt,
      Watt,
      Candela,
      Inch,
      Unknown,
      Counts,
      Second,
      Minute,
      Hour,
      Day,
      Siemens,
      Ohm,
      eV,
      Pascal,
      Bar,
      Percentage,
      Liter,
      Pixel,
      RecSpace_Miller,
      RecSpace_Q,
      RecSpace_q,
      Radian,
      Scalar
    }

    public enum Prefix
    {
      None,
      Centi,
      Kilo,
      Mega,
      Milli,
      Micro,
      Nano,
      Pico,
      Giga,
      Tera
    }

    private Base baseUnit;
    private Prefix unitPrefix;

    public UnitSpec() : this(Prefix.None, Base.None) { }

    public UnitSpec(Base baseUnit) : this(Prefix.None, baseUnit) { }

    public UnitSpec(Prefix unitPrefix, Base baseUnit)
    {
      this.unitPrefix = unitPrefix;
      this.baseUnit = baseUnit;
    }

    public UnitSpec(UnitSpec foreign) : this(foreign.unitPrefix, foreign.baseUnit) { }

    public Base BaseUnit
    {
      get { return this.baseUnit; }
      set { this.baseUnit = value; }
    }

    public Prefix UnitPrefix
    {
      get { return this.unitPrefix; }
      set { this.unitPrefix = value; }
    }

    public static bool operator ==(UnitSpec lhs, UnitSpec rhs)
    {
      if (object.ReferenceEquals(lhs, null))
        return object.ReferenceEquals(rhs, null);

      return lhs.Equals(rhs);
    }

    public static bool operator !=(UnitSpec lhs, UnitSpec rhs)
    {
      return !(lhs == rhs);
    }

    /// <summary>
    /// Both must be of the same class; UnitSpecCombined adds the operation and both sides.
    /// </summary>
    public override bool Equals(object obj)
    {
      return obj is UnitSpec other && other.GetType() == this.GetType() && other.baseUnit == this.baseUnit && other.unitPrefix == this.unitPrefix;
    }

    public override int GetHashCode()
    {
      return System.HashCode.Combine(this.unitPrefix, this.baseUnit);
    }
  }
}
