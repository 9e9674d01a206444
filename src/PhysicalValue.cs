/*
 * Holds a numeric value of struct type T together with a UnitSpec and gives it arithmetic,
 * comparison and parsing that take units into account. Most operators first move both operands to
 * main units through UnitConverter.ConvertToMain and work on doubles, so their results are
 * PhysicalValue<double>. Comparisons between two PhysicalValue<T> pass through the private
 * Compare, which converts the right operand into the left operand's unit. TryParse reads the
 * "number [unit]" text that PhysicalValueAbc.ToString writes, and ModifyValue lets one entity take
 * over another's value, converting units where needed.
 */
using System;
using System.Text;

namespace BrmlToTopas
{
  /// <summary>
  /// Generic class for a physical value.
  /// </summary>
  public class PhysicalValue<T> : PhysicalValueGeneric where T : struct, IComparable
  {
    // Precision for comparison of floats and doubles
    public const double Tolerance = 0.00001;

    private T value;

    /// <summary>
    /// Leaves the unit null and the value at default(T) until the properties are assigned.
    /// </summary>
    protected PhysicalValue() : base() { }

        /// <summary>
        /// The UnitSpec is stored by reference, not copied, so values built from the same instance
        /// share it, and ModifyValue can change that shared instance.
        /// </summary>
        public PhysicalValue(UnitSpec unit, T value, bool redundant)
            : base(unit, redundant)
        {
            this.value = value;
        }

        public PhysicalValue(UnitSpec unit, T value)
            : base(unit, false)
        {
            this.value = value;
        }

    public override string GetBeringString()
    {
      // A cloned invariant NumberFormatInfo keeps the output culture-independent, so 0.25 prints
      // as "0.25" even where the current culture uses a comma.
      System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();

      return String.Format(nfi, "{0}", this.GetValue());
    }

        public void ChangeUnit(UnitSpec newUnit)
        {
            // Converts first and assigns the new unit afterwards, so the conversion still reads
            // this value's old unit.
            PhysicalValue<T> pv = UnitConverter.Convert<T>(this, newUnit);
            this.value = pv.Value;
            this.Unit = newUnit;
        }

        public override void ModifyValue(DataEntity de, bool allowToChangeUnit)
        {
            // Only the same closed type is accepted: a PhysicalValue<int> passed to a
            // PhysicalValue<double> throws ValueSetFailed.
            PhysicalValue<T> pv = de as PhysicalValue<T>;
            if (pv == null)
                throw new DataEntityException(DataEntityException.ExceptionFlags.ValueSetFailed, "Argument is not a \"PhysicalValue<T>\".");

            T v = pv.Value;

            // When UnitConverter.IsInterchangeable reports the two units as interchangeable, the
            // incoming number is taken unconverted.
            if (pv.Unit != this.Unit)
            {
                if (!UnitConverter.IsInterchangeable(pv.Unit, this.Unit))
                {
                    if (allowToChangeUnit)
                    {
                        // The incoming number is kept as is and this value's UnitSpec instance is
                        // rewritten in place. Any other value sharing that instance, such as a
                        // clone, changes unit too.
                        this.Unit.BaseUnit = pv.Unit.BaseUnit;
                        this.Unit.UnitPrefix = pv.Unit.UnitPrefix;
                    }
                    else
                    {
                        PhysicalValue<T> ret;
                        // Otherwise the incoming value is converted into this value's unit. If
                        // that fails, the value is left untouched and ValueSetFailed is thrown.
                        if (!UnitConverter.TryConvert<T>(pv, this.Unit, out ret))
                            throw new DataEntityException(DataEntityException.ExceptionFlags.ValueSetFailed, String.Format("Unit does not match in ModifyValue(): failed to set new value={0}, required unit is: {1}", de.ToString(), this.Unit.ToString()));

                        v = ret.Value;
                    }
                }
            }

            // Reached only when nothing was thrown. The virtual flag follows the source, and
            // IsModified is set even if the number did not change.
            this.value = v;
            this.IsVirtual = de.IsVirtual;
            this.IsModified = true;
        }

  
        #region implementation of DataEntity
        public override DataEntity Clone()
        {
            // The clone shares this.Unit by reference and keeps Redundant; CloneFinish then copies
            // the virtual and desequenced flags.
            PhysicalValue<T> clone = new PhysicalValue<T>(this.Unit, this.Value, this.Redundant);
            return this.CloneFinish(clone);
        }
        #endregion //DataEntity

    public PhysicalValue<T> CloneSpecific()
    {
      // A typed form of Clone; the as-cast finds a PhysicalValue<T> because Clone here builds one.
      return this.Clone() as PhysicalValue<T>;
    }

    public override Type GetContainedType()
    {
      return typeof(T);
    }

        public override decimal ToDecimal()
        {
          // Convert.ToDecimal throws OverflowException for NaN, infinities or doubles beyond
          // decimal range. Those come back as decimal.MaxValue, which ToString then prints.
          try
          {
            return Convert.ToDecimal(this.value);
          }
          catch
          {
            return decimal.MaxValue;
          }
        }

        public override void SetFromDecimal(decimal value)
        {
            this.value = StaticHelpers.FromDecimal<T>(value);
        }

        public override double ToDouble()
        {
            return Convert.ToDouble(this.value);
        }

        public override float ToFloat()
        {
            return Convert.ToSingle(this.value);
        }

        /// <summary>
        /// Convert.ToInt32 rounds to nearest with halves to even, so 2.5 gives 2 and 3.5 gives 4;
        /// values outside int range throw OverflowException.
        /// </summary>
        public override int ToInt()
        {
            return Convert.ToInt32(this.value);
        }

    /// <summary>
    /// Changes only the number; the unit stays as it is, and a failed parse leaves the old value in
    /// place.
    /// </summary>
    public override bool TrySetValueFromString(string toParse, bool invariant)
    {
      T tryParsed;
      bool success = StaticHelpers.TryParse<T>(toParse, invariant, out tryParsed);
      if (success)
        this.value = tryParsed;

      return success;
    }

    /// <summary>
    /// Accepts "number" or "number[unit]", the form ToString writes. For "12.5 [mV]", '[' is at 5
    /// and ']' at 8, so the unit text is "mV" and the number text is "12.5 ", everything before the
    /// bracket.
    /// </summary>
    public static bool TryParse(string toParse, bool invariant, out PhysicalValue<T> parsed)
    {
      // Set first so every false return leaves parsed null.
      parsed = null;

      String unitPart;
      UnitSpec unit;

      // unit part
      int indexOfUnitStart = toParse.IndexOf('[');
      int indexOfUnitEnd = toParse.IndexOf(']');
      // A lone '[' or ']' is rejected outright.
      if ((indexOfUnitStart >= 0) && (indexOfUnitEnd < 0))
        return false;
      else if ((indexOfUnitStart < 0) && (indexOfUnitEnd >= 0))
        return false;
      else if ((indexOfUnitStart < 0) && (indexOfUnitEnd < 0))
      {
        unitPart = "";
        // Without brackets, the whole string is the number and the unit is a default UnitSpec.
        unit = new UnitSpec();
      }
      else
      {
        // A ']' before the '[', or a '[' at index 0 that would leave no number, also fails.
        if (indexOfUnitStart > indexOfUnitEnd)
          return false;
        if (indexOfUnitStart < 1)
          return false;

        unitPart = toParse.Substring(indexOfUnitStart + 1, indexOfUnitEnd - indexOfUnitStart - 1);
        unit = UnitConverter.StringToUnit(invariant, unitPart);
      }

      // value part
      String valuePart;
      T valueT;
      int indexOfValueStart = 0;
      int indexOfValueEnd = toParse.Length;
      // The number is everything before '['; any text after ']' is not read.
      if (indexOfUnitStart > 0)
        indexOfValueEnd = indexOfUnitStart;

      valuePart = toParse.Substring(indexOfValueStart, indexOfValueEnd - indexOfValueStart);
      if (!StaticHelpers.TryParse<T>(valuePart, invariant, out valueT))
      {
        return false;
      }

      parsed = new PhysicalValue<T>(unit, valueT);
      return true;
    }

        /// <summary>
        /// These overloads build a fresh UnitSpec, so unlike the UnitSpec-taking constructors they
        /// share no unit instance. The last one uses a default UnitSpec and Redundant false.
        /// </summary>
        public PhysicalValue(UnitSpec.Prefix prefix, UnitSpec.Base baseUnit, T value)
            : this(new UnitSpec(prefix, baseUnit), value)
        {

        }
        public PhysicalValue(UnitSpec.Base baseUnit, T value)
            : this(new UnitSpec(baseUnit), value)
        {

        }
        public PhysicalValue(UnitSpec.Base baseUnit, T value, bool redundant)
            : this(new UnitSpec(baseUnit), value, redundant)
        {

        }
        public PhysicalValue(T value)
            : this(new UnitSpec(), value)
        {

        }

        //=========================================================================
        public static bool operator >=(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // Each ordering operator delegates to Compare. If rhs cannot be converted into lhs's
            // unit, Compare returns 1, so lhs > rhs and lhs >= rhs are true and IsEqual is false.
            int comp = PhysicalValue<T>.Compare(lhs, rhs);
            return (comp >= 0);
        }
        //=========================================================================
        public static bool operator <=(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            int comp = PhysicalValue<T>.Compare(lhs, rhs);
            return (comp <= 0);
        }
        //=========================================================================
        public static bool operator >(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            int comp = PhysicalValue<T>.Compare(lhs, rhs);
            return (comp > 0);
        }
        //=========================================================================
        public static bool operator <(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            int comp = PhysicalValue<T>.Compare(lhs, rhs);
            return (comp < 0);
        }
        //=========================================================================
        public static bool operator <(PhysicalValue<T> lhs, int rhs)
        {
            // lhs is converted to main units before comparing, so the int is read as a number in
            // main units.
            PhysicalValue<double> lhsd = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
            return (lhsd.ToDouble() < rhs);
        }
        //=========================================================================
        public static bool operator >(PhysicalValue<T> lhs, int rhs)
        {
            PhysicalValue<double> lhsd = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
            return (lhsd.ToDouble() > rhs);
        }
        //=========================================================================
        public static PhysicalValue<double> operator *(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // Both operands move to main units first, so the product's number is in main units
            // whatever prefixes lhs and rhs carry.
            PhysicalValue<double> lhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
            PhysicalValue<double> rhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(rhs);

            // When lhsMain.Unit == rhsMain.Unit holds, the product gets a default UnitSpec.
            if (lhsMain.Unit == rhsMain.Unit)
            {
                return new PhysicalValue<double>(new UnitSpec(), lhsMain.Value * rhsMain.Value);
            }
            else if (lhsMain.Unit.BaseUnit == UnitSpec.Base.Scalar)
            {
                // A scalar factor keeps the other operand's unit, in main units like the value.
                return new PhysicalValue<double>(new UnitSpec(rhsMain.Unit), lhsMain.Value * rhsMain.Value);
            }
            else if (rhsMain.Unit.BaseUnit == UnitSpec.Base.Scalar)
            {
                return new PhysicalValue<double>(new UnitSpec(lhsMain.Unit), lhsMain.Value * rhsMain.Value);
            }
            else
            {
                // Neither side is scalar; the combined-unit checks below use the original units,
                // not the main-unit ones.
                if (lhs.Unit is UnitSpecCombined || rhs.Unit is UnitSpecCombined)
                {
                    if ((lhs.Unit is UnitSpecCombined) && (rhs.Unit is UnitSpecCombined))
                    {
                      // Error
                      throw new UnitException(UnitException.ReasonFlags.Undefined, String.Format("Operator * cannot handle multiplication of {0} and {1}",lhs.Unit.ToString(), rhs.Unit.ToString()));
                    }
                    else
                    {
                      PhysicalValue<T> units;
                      PhysicalValue<T> scalars;
                      if (lhs.Unit is UnitSpecCombined)
                      {
                        units = lhs;
                        scalars = rhs;
                      }
                      else
                      {
                        units = rhs;
                        scalars = lhs;
                      }

                      UnitSpecCombined cms = units.Unit as UnitSpecCombined;
                      // Only a division cancels: (x/y) times y, with cms.Rhs equal to the other
                      // unit, gives unit x. For example, 3 [x/y] * 2 [y] is 6 [x] in main units. A
                      // product unit or a mismatched denominator throws.
                      if (cms.Operation == UnitSpecCombined.OpCode.Div)
                      {
                        if (cms.Rhs != scalars.Unit)
                          throw new UnitException(UnitException.ReasonFlags.Undefined, String.Format("Operator * cannot handle multiplication of {0} and {1}", lhs.Unit.ToString(), rhs.Unit.ToString()));

                        return new PhysicalValue<double>(new UnitSpec(cms.Lhs), lhsMain.Value * rhsMain.Value);
                      }
                      else throw new UnitException(UnitException.ReasonFlags.Undefined, String.Format("Operator * cannot handle multiplication of {0} and {1}", lhs.Unit.ToString(), rhs.Unit.ToString()));
                    }
                }
                else
                {
                    // Two plain, non-scalar, different units form a combined product unit built
                    // from the original lhs and rhs units, while the number comes from the
                    // main-unit values.
                    return new PhysicalValue<double>(new UnitSpecCombined(lhs.Unit, UnitSpecCombined.OpCode.Mult, rhs.Unit), lhsMain.Value * rhsMain.Value);
                }
            }

        }
        //=========================================================================
        public static PhysicalValue<double> operator *(PhysicalValue<T> lhs, double rhs)
        {
            PhysicalValue<double> ret = (lhs.CloneSpecific() as PhysicalValue<double>);
            ret.Value *= rhs;
            return ret;
        }
        //=========================================================================
        public static PhysicalValue<double> operator /(PhysicalValue<T> lhs, double rhs)
        {
            // Divides by multiplying with the reciprocal; an rhs of 0 gives an infinite factor
            // rather than an exception.
            return lhs * (1 / rhs);
        }
        //=========================================================================
        public static PhysicalValue<double> operator /(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // A combined divisor a/b is split into a numerator carrying rhs's number and a
            // denominator of 1 [b]. For example, 10 [a] / 2 [a/b] divides 10 by 2 to get 5 with a
            // default unit, and operator * then combines it with 1 [b].
            if (rhs.Unit is UnitSpecCombined)
            {
                PhysicalValue<double> lhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
                PhysicalValue<T> n;
                PhysicalValue<T> d;

                // The return value can be ignored because rhs.Unit was just checked to be a
                // UnitSpecCombined, so TrySplit succeeds.
                PhysicalValue<T>.TrySplit(rhs, out n, out d);
                PhysicalValue<double> numeratorMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(n);
                PhysicalValue<double> denominatorMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(d);

                PhysicalValue<double> quotient;
                if (lhsMain.Unit == numeratorMain.Unit)
                    quotient = new PhysicalValue<double>(new UnitSpec(), lhsMain.Value / numeratorMain.Value);
                else
                    quotient = new PhysicalValue<double>(new UnitSpecCombined(lhsMain.Unit, UnitSpecCombined.OpCode.Div, numeratorMain.Unit), lhsMain.Value / numeratorMain.Value);
                return quotient * denominatorMain;
            }
            else
            {
                PhysicalValue<double> lhsMainD = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
                PhysicalValue<double> rhsMainD = (PhysicalValue<double>)UnitConverter.ConvertToMain(rhs);
                // The result carries the combined unit lhsMain/rhsMain.
                return new PhysicalValue<double>(new UnitSpecCombined(lhsMainD.Unit, UnitSpecCombined.OpCode.Div, rhsMainD.Unit), lhsMainD.Value / rhsMainD.Value);
            }
        }

        //=========================================================================
        public static bool TrySplit(PhysicalValue<T> input, out PhysicalValue<T> o1, out PhysicalValue<T> o2)
        {
            // For a combined unit x op y, puts the input's number with unit x in o1 and the number
            // 1 with unit y in o2. Any other unit returns false with both outputs null.
            bool success = false;
            o1 = null;
            o2 = null;

            if (input.Unit is UnitSpecCombined)
            {
                UnitSpec o1Unit = (input.Unit as UnitSpecCombined).Lhs;
                UnitSpec o2Unit = (input.Unit as UnitSpecCombined).Rhs;

                o1 = new PhysicalValue<T>(o1Unit, input.Value);
                o2 = new PhysicalValue<T>(o2Unit, StaticHelpers.FromDecimal<T>(new decimal(1)));

                success = true;
            }//if
            return success;
        }

        //=========================================================================
        public static PhysicalValue<double> operator +(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // Only base units must match; prefixes may differ, since both sides go to main units
            // before adding.
            if (lhs.Unit.BaseUnit != rhs.Unit.BaseUnit)
            {
                throw new UnitException(UnitException.ReasonFlags.UnitsDoNotMatchArithmetic, lhs.Unit.BaseUnit.ToString() + " to " + rhs.Unit.BaseUnit);
            }

            PhysicalValue<double> lhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
            PhysicalValue<double> rhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(rhs);

            // The main-unit sum is labelled with lhs's base unit and no explicit prefix, then
            // converted to lhs.Unit, so the result carries lhs's unit.
            PhysicalValue<double> sum = new PhysicalValue<double>(lhs.Unit.BaseUnit, lhsMain.ToDouble() + rhsMain.ToDouble());
            return UnitConverter.Convert<double>(sum, lhs.Unit);
        }
        //=========================================================================
        public static PhysicalValue<double> operator +(PhysicalValue<T> lhs, double rhs)
        {
            // No unit conversion happens here: rhs is added to the raw number in lhs's own unit
            // and prefix.
            return new PhysicalValue<double>(lhs.Unit.UnitPrefix, lhs.Unit.BaseUnit, lhs.ToDouble() + rhs);
        }
        //=========================================================================
        public static PhysicalValue<int> operator +(PhysicalValue<T> lhs, int rhs)
        {
            // lhs goes through ToInt first, so a fraction is rounded before adding: 2.5 + 1 gives
            // 3.
            return new PhysicalValue<int>(lhs.Unit.UnitPrefix, lhs.Unit.BaseUnit, lhs.ToInt() + rhs);
        }

        //=========================================================================
        public static PhysicalValue<T> Max(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // Ties, and units that cannot be converted, return lhs, because lhs < rhs is then
            // false.
            if (lhs < rhs)
                return rhs;

            return lhs;
        }

        //=========================================================================
        public static PhysicalValue<T> Min(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // Ties, and units that cannot be converted, return rhs here.
            if (lhs < rhs)
                return lhs;

            return rhs;
        }

        //=========================================================================
        public static PhysicalValue<double> Abs(PhysicalValue<double> lhs)
        {
            // Builds a new value sharing lhs's UnitSpec; a negative value goes through operator *
            // with -1.0.
            PhysicalValue<double> ret = new PhysicalValue<double>(lhs.Unit, lhs.ToDouble());
            if (lhs.ToDouble() < 0)
                return ret * (-1.0);
            return ret;
        }

        //=========================================================================
        public static bool IsZero(PhysicalValue<double> lhs)
        {
            // Double.Epsilon is the smallest positive double, so only an exact zero or negative
            // zero passes; the overload with a resolution gives a tolerance.
            return Math.Abs(lhs.Value) < Double.Epsilon;
        }

        //=========================================================================
        public static bool IsZero(PhysicalValue<double> lhs, double resolution)
        {
            return Math.Abs(lhs.Value) < resolution;
        }
        //=========================================================================
        public static double operator %(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // The remainder is taken in main units and returned as a bare double without a unit.
            PhysicalValue<double> lhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(lhs);
            PhysicalValue<double> rhsMain = (PhysicalValue<double>)UnitConverter.ConvertToMain(rhs);

            return lhsMain.ToDouble() % rhsMain.ToDouble();
        }//operator %

        //=========================================================================
        public static PhysicalValue<double> operator -(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
        {
            // As with +, only base units must match; here rhs is converted into lhs's unit and
            // prefix and subtracted directly.
            if (lhs.Unit.BaseUnit != rhs.Unit.BaseUnit)
            {
                throw new UnitException(UnitException.ReasonFlags.UnitsDoNotMatchArithmetic, lhs.Unit.BaseUnit.ToString() + " to " + rhs.Unit.BaseUnit);
            }

            PhysicalValue<T> cpRhs = UnitConverter.Convert<T>(rhs, lhs.Unit);
            PhysicalValue<double> sub = new PhysicalValue<double>(lhs.Unit, lhs.ToDouble() - cpRhs.ToDouble());
            return UnitConverter.Convert<double>(sub, lhs.Unit);
        }

    public override object GetValue()
    {
      return Value;
    }
    public override void SetValue(object obj)
    {
      try
      {
        // Unboxing needs the exact boxed type: a boxed int passed to a PhysicalValue<double> fails
        // and is reported as InvalidOperationException.
        Value = (T)obj;
      }
      catch
      {
        throw new InvalidOperationException("Cannot SetValue() with argument: " + obj.ToString());
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public T Value
    {
      get { return value; }
      set { this.value = value; }
    }

    public override bool IsEqual(object obj)
    {
      bool equals = false;
      // Only a value of the same closed generic type can be equal; a PhysicalValue<int> and a
      // PhysicalValue<double> never are, whatever their numbers.
      if (obj is PhysicalValue<T>)
      {
        equals = PhysicalValue<T>.Compare(this, obj as PhysicalValue<T>) == 0;
      }
      return equals;
    }

    public override int GetHashCode()
    {
      // Combines the identity-based base hash with the value, so two distinct equal-valued
      // instances hash differently.
      return base.GetHashCode() ^ this.value.GetHashCode();
    }

    private static int Compare(PhysicalValue<T> lhs, PhysicalValue<T> rhs)
    {
      int diff;
      PhysicalValue<T> rhsConverted;
      // rhs is converted into lhs's unit first; if that fails, the result is 1, meaning lhs counts
      // as greater.
      if (UnitConverter.TryConvert<T>(rhs, lhs.Unit, out rhsConverted))
      {
        // Float and double use Tolerance relative to lhs. An lhs of 100.0 gives a band of 0.001,
        // so 100.0005 compares equal and 100.002 greater. An lhs of 0.0 gives a zero band, so only
        // an exact zero matches.
        if ((lhs as PhysicalValue<double>) != null || (lhs as PhysicalValue<float>) != null)
        {
          double delta = lhs.ToDouble() * Tolerance;
          double diffd = lhs.ToDouble() - rhsConverted.ToDouble();

          if (Math.Abs(diffd) <= Math.Abs(delta))
            diff = 0;
          else if (diffd < 0.0) diff = -1;
          else diff = 1;
        }
        else
        {
          // Other types, the integer types among them, compare exactly through decimal, which
          // holds every long and ulong value without loss.
          decimal lhsDec = StaticHelpers.ToDecimal<T>(lhs.Value);
          decimal rhsDec = StaticHelpers.ToDecimal<T>(rhsConverted.Value);
          diff = Decimal.Compare(lhsDec, rhsDec);
        }
      }
      else
      {
        diff = 1;
      }

      return diff;
    }
  }//PhysicalValue
}
