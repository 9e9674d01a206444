/*
 * Checks the unit library: conversions between simple and combined units, reading and printing
 * unit texts, value equality of units, arithmetic and comparison on PhysicalValue, text parsing,
 * modifying and cloning entities, and XML round trips. Values are compared to 12 decimal places,
 * or 9 where a larger magnitude is involved.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using BrmlToTopas;
using Xunit;

namespace BrmlToTopas.Tests
{
  public class UnitLibraryTests
  {
    /// <summary>
    /// These shared units are only read. Value hands each PhysicalValue a fresh copy made with the
    /// UnitSpec copy constructor.
    /// </summary>
    private static readonly UnitSpec Metre = new UnitSpec(UnitSpec.Base.Meter);
    private static readonly UnitSpec Millimetre = new UnitSpec(UnitSpec.Prefix.Milli, UnitSpec.Base.Meter);
    private static readonly UnitSpec Second = new UnitSpec(UnitSpec.Base.Second);

    private static PhysicalValue<double> Value(UnitSpec unit, double value)
    {
      return new PhysicalValue<double>(new UnitSpec(unit), value);
    }

    [Fact]
    public void ConvertsBetweenSimpleAndCombinedUnits()
    {
      // A prefix scales the value: 5 mm is 0.005 m.
      Assert.Equal(0.005, UnitConverter.Convert(Millimetre, Metre, 5.0), 12);
      // Kelvin to Celsius is an offset, not a factor: 300 − 273.15 = 26.85.
      Assert.Equal(26.85, UnitConverter.Convert(new UnitSpec(UnitSpec.Base.Kelvin), new UnitSpec(UnitSpec.Base.Celsius), 300.0), 12);
      Assert.Equal(120.0, UnitConverter.Convert(new UnitSpec(UnitSpec.Base.Hour), new UnitSpec(UnitSpec.Base.Minute), 2.0), 12);

      var perMinute = new UnitSpecCombined(UnitSpec.Base.Counts, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Minute);
      var perSecond = new UnitSpecCombined(UnitSpec.Base.Counts, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second);
      // The numerators match, so only the denominator converts: 60 counts per minute divided by 60
      // seconds per minute is 1 count per second.
      Assert.Equal(1.0, UnitConverter.Convert(perMinute, perSecond, 60.0), 12);

      var watt = new UnitSpec(UnitSpec.Base.Watt);
      var milliAmpereVolt = new UnitSpecCombined(new UnitSpec(UnitSpec.Prefix.Milli, UnitSpec.Base.Ampere), UnitSpecCombined.OpCode.Mult, new UnitSpec(UnitSpec.Base.Volt));
      // A watt equals an ampere times a volt, so 2 W is 2000 mA·V, and the reverse conversion
      // gives 2 W back.
      Assert.Equal(2000.0, UnitConverter.Convert(watt, milliAmpereVolt, 2.0), 12);
      Assert.Equal(2.0, UnitConverter.Convert(milliAmpereVolt, watt, 2000.0), 12);

      // A length cannot become a time. TryConvert reports false, while Convert throws
      // UnitException.
      Assert.False(UnitConverter.TryConvert(Metre, Second, 1.0, out double _));
      Assert.Throws<UnitException>(() => UnitConverter.Convert(Metre, Second, 1.0));

      var length = Value(Millimetre, 1500);
      // ChangeUnit converts the number and switches the unit: 1500 mm becomes 1.5 m.
      length.ChangeUnit(Metre);
      Assert.Equal(1.5, length.Value, 12);
      Assert.True(length.Unit == Metre);
    }

    [Fact]
    public void PrefixAndPressureFactorsAreRight()
    {
      // Centi is 0.01, so 5 cm is 0.05 m. One bar is 100000 Pa in both directions.
      Assert.Equal(0.05, UnitConverter.Convert(new UnitSpec(UnitSpec.Prefix.Centi, UnitSpec.Base.Meter), Metre, 5.0), 12);
      Assert.Equal(100000.0, UnitConverter.Convert(new UnitSpec(UnitSpec.Base.Bar), new UnitSpec(UnitSpec.Base.Pascal), 1.0), 12);
      Assert.Equal(1.0, UnitConverter.Convert(new UnitSpec(UnitSpec.Base.Pascal), new UnitSpec(UnitSpec.Base.Bar), 100000.0), 12);
    }

    [Fact]
    public void ReadsAndWritesUnitTexts()
    {
      Assert.True(UnitConverter.StringToUnit(true, "mm") == Millimetre);
      Assert.True(UnitConverter.StringToUnit(true, "°") == new UnitSpec(UnitSpec.Base.Degree));
      // An empty text reads as the default dimensionless unit.
      Assert.True(UnitConverter.StringToUnit(true, "") == new UnitSpec());
      Assert.True(UnitConverter.StringToUnit(true, "counts/s") == new UnitSpecCombined(UnitSpec.Base.Counts, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second));
      // The first character is tried as a prefix first, so "min" is milli inch.
      Assert.True(UnitConverter.StringToUnit(true, "min") == new UnitSpec(UnitSpec.Prefix.Milli, UnitSpec.Base.Inch));
      // Text that matches no unit throws instead of giving Base.Unknown.
      Assert.Throws<ArgumentException>(() => UnitConverter.StringToUnit(true, "xyz"));

      Assert.Equal("kW", UnitConverter.GetUnit(true, new UnitSpec(UnitSpec.Prefix.Kilo, UnitSpec.Base.Watt)));
      Assert.Equal("GW", UnitConverter.GetUnit(true, UnitConverter.TranslateBeringUnit("GW")));
      // A combined unit whose numerator is None prints as "1/s".
      Assert.Equal("1/s", UnitConverter.GetUnit(new UnitSpecCombined(UnitSpec.Base.None, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second)));
      // A dimensionless unit prints as nothing; GetUnitBracketed wraps the text in square
      // brackets.
      Assert.Equal("", UnitConverter.GetUnitOptional(new UnitSpec()));
      Assert.Equal("[mm]", UnitConverter.GetUnitBracketed(Millimetre));

      // "cps" maps to None per second, not counts per second. Unlike StringToUnit, an unknown text
      // gives Base.Unknown without throwing.
      Assert.True(UnitConverter.TranslateBeringUnit("cps") == new UnitSpecCombined(UnitSpec.Base.None, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second));
      Assert.Equal(UnitSpec.Base.Unknown, UnitConverter.TranslateBeringUnit("furlong").BaseUnit);
    }

    [Fact]
    public void UnitEqualityIsByValue()
    {
      var perSecond = new UnitSpecCombined(UnitSpec.Base.Counts, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second);
      // Equality is by value, so a copy equals its original.
      Assert.True(new UnitSpec(Millimetre) == Millimetre);
      Assert.True(Millimetre != Metre);
      // The same operands with a different operation are unequal.
      Assert.True(perSecond != new UnitSpecCombined(UnitSpec.Base.Counts, UnitSpecCombined.OpCode.Mult, UnitSpec.Base.Second));
      // The combined unit's own prefix and base match this plain unit, but Equals requires the
      // same class, so the two differ.
      Assert.True(perSecond != new UnitSpec(UnitSpec.Base.None));
      // The == operator handles null on either side without throwing.
      Assert.True(Metre != null && null != Metre);
    }

    [Fact]
    public void CalculatesAndComparesPhysicalValues()
    {
      // A sum keeps the left operand's unit: 1 m + 500 mm = 1.5 m, and with the operands swapped,
      // 500 mm + 1 m = 1500 mm.
      var sum = Value(Metre, 1) + Value(Millimetre, 500);
      Assert.Equal(1.5, sum.Value, 12);
      Assert.True(sum.Unit == Metre);
      Assert.Equal(1500, (Value(Millimetre, 500) + Value(Metre, 1)).Value, 9);
      Assert.Equal(0.5, (Value(Metre, 1) - Value(Millimetre, 500)).Value, 12);

      // Products and quotients combine the operands' units into a UnitSpecCombined with Mult or
      // Div.
      var product = Value(Metre, 2) * Value(Second, 3);
      Assert.Equal(6, product.Value, 12);
      Assert.True(product.Unit == new UnitSpecCombined(Metre, UnitSpecCombined.OpCode.Mult, Second));
      var quotient = Value(Metre, 6) / Value(Second, 2);
      Assert.Equal(3, quotient.Value, 12);
      Assert.True(quotient.Unit == new UnitSpecCombined(Metre, UnitSpecCombined.OpCode.Div, Second));
      // A Scalar factor times 5 mm converts back to 10 mm.
      var scaled = new PhysicalValue<double>(UnitSpec.Base.Scalar, 2) * Value(Millimetre, 5);
      Assert.Equal(10, UnitConverter.Convert(scaled.Unit, Millimetre, scaled.Value), 9);
      // A plain number is added in the value's own unit: 5 mm + 1 = 6 mm.
      var shifted = Value(Millimetre, 5) + 1.0;
      Assert.Equal(6, shifted.Value, 12);
      Assert.True(shifted.Unit == Millimetre);

      // Comparison converts units first: 1 m lies between 999 mm and 1001 mm.
      Assert.True(Value(Metre, 1) < Value(Millimetre, 1001));
      Assert.True(Value(Metre, 1) > Value(Millimetre, 999));
      // Within the relative tolerance neither is smaller.
      Assert.False(Value(Metre, 1) < Value(Millimetre, 1000.005));
      Assert.False(Value(Metre, 1) > Value(Millimetre, 999.995));

      // Adding a length to a time throws UnitException.
      Assert.Throws<UnitException>(() => Value(Metre, 1) + Value(Second, 1));
    }

    [Fact]
    public void ParsesAndFormatsText()
    {
      // The accepted text form is a number followed by the unit in square brackets. A bare number
      // also parses.
      Assert.True(PhysicalValue<double>.TryParse("1.5 [mm]", true, out var parsed));
      Assert.Equal(1.5, parsed.Value);
      Assert.True(parsed.Unit == Millimetre);
      Assert.True(PhysicalValue<int>.TryParse("42", true, out var plain));
      Assert.Equal(42, plain.Value);

      // Parsing fails on an unclosed bracket, on the unit before the number, on a non-number, and
      // on "1.5" for int, whose default style takes no decimal point.
      Assert.False(PhysicalValue<double>.TryParse("1.5 [mm", true, out _));
      Assert.False(PhysicalValue<double>.TryParse("[mm] 1.5", true, out _));
      Assert.False(PhysicalValue<double>.TryParse("abc [mm]", true, out _));
      Assert.False(PhysicalValue<int>.TryParse("1.5", true, out _));

      Assert.Equal("1.5 [mm]", Value(Millimetre, 1.5).ToStringInvariant());

      // GetBeringString writes the number without its unit and writes booleans as 1 or 0.
      Assert.Equal("2.5", DataEntity.GetBeringString(Value(Metre, 2.5)));
      Assert.Equal("text", DataEntity.GetBeringString(new StringValue("text")));
      Assert.Equal("1", DataEntity.GetBeringString(new BooleanEntity(true)));
      Assert.Equal("0", DataEntity.GetBeringString(new BooleanEntity(false)));
    }

    [Fact]
    public void ModifiesClonesAndComparesEntities()
    {
      var target = Value(Metre, 1);
      // ModifyValue converts the incoming 500 mm into the target's metres, keeps the target's unit
      // and marks the target as modified.
      target.ModifyValue(Value(Millimetre, 500));
      Assert.Equal(0.5, target.Value, 12);
      Assert.True(target.Unit == Metre);
      Assert.True(target.IsModified);

      // TryModifyValue reports false both for a unit that cannot be converted and for another
      // entity type. StringValue's ModifyValue throws for any argument that is not a StringValue.
      Assert.False(target.TryModifyValue(Value(Second, 1)));
      Assert.False(target.TryModifyValue(new BooleanEntity(true)));
      Assert.False(new StringValue("a").TryModifyValue(new BooleanEntity(true)));
      var text = new StringValue("a");
      Assert.True(text.TryModifyValue(new StringValue("b")));
      Assert.Equal("b", text.Value);

      // The clone is a separate object: changing its value leaves the target at 0.5.
      var clone = (PhysicalValue<double>)target.Clone();
      Assert.NotSame(target, clone);
      Assert.True(clone == target);
      clone.Value = 2;
      Assert.Equal(0.5, target.Value, 12);

      // Equality across units compares the converted values, so 1 m == 1000 mm.
      Assert.True(Value(Metre, 1) == Value(Millimetre, 1000));
      Assert.True(Value(Metre, 1) != Value(Metre, 2));
      Assert.True(new StringValue("a") == new StringValue("a").Clone());
      Assert.True(new BooleanEntity(true) != new StringValue("True"));
      // Clone carries IsVirtual over to the copy.
      Assert.True(new BooleanEntity(true) { IsVirtual = true }.Clone().IsVirtual);
    }

    [Fact]
    public void SerializesThroughADataEntityReference()
    {
      // The serializer is built for the base type DataEntity, yet the round trip restores a
      // PhysicalValue<double> with its value and unit.
      var serializer = new XmlSerializer(typeof(DataEntity));
      var writer = new StringWriter();
      serializer.Serialize(writer, Value(Millimetre, 1.5));

      var read = (PhysicalValue<double>)serializer.Deserialize(new StringReader(writer.ToString()));
      Assert.Equal(1.5, read.Value);
      Assert.True(read.Unit == Millimetre);
    }
  }
}
