/*
 * Converts numeric values between measurement units and turns units to and from display text. The
 * static constructor fills the lookup tables once: display text for each base unit and prefix, and
 * a table that maps short Bering unit strings to UnitSpec values, including every prefix and base
 * pairing. TranslateBeringUnit and StringToUnit parse text into UnitSpec or UnitSpecCombined, and
 * GetUnit renders them back as text. The Convert and TryConvert overloads all end in the decimal
 * TryConvert. That method strips the source prefix, converts the base unit through a fixed table
 * and then applies the target prefix. Combined units are converted part by part, or through the
 * ampere-volt to watt special case.
 */
namespace BrmlToTopas
{
	using System;
	using System.Collections.Generic;

	public static class UnitConverter
	{
		/// <summary>
		/// Absolute zero in Celsius. The decimal copy on the next line is the one the Kelvin and
		/// Celsius conversions use, which keeps the offset exact.
		/// </summary>
		public const double AbsoluteZeroCelsius = -273.15;
		public const decimal AbsoluteZeroCelsiusM = -273.15M;
		/// <summary>
		/// Separator that TranslateBeringUnit splits on; only its first occurrence counts.
		/// </summary>
		public const string BeringDivision = "/";
		/// <summary>
		/// Display text for each base unit, in invariant and translated form. GetUnit reads it, and
		/// StringToUnit searches it in reverse.
		/// </summary>
		public static Dictionary<UnitSpec.Base, UnitDictEntry> UnitDictionary;
		/// <summary>
		/// Holds translated prefix text only, so a prefix renders the same whether or not invariant
		/// output is asked for. A prefix with no entry here makes GetUnit throw.
		/// </summary>
		public static Dictionary<UnitSpec.Prefix, string> MultiplierDictionary;
		/// <summary>
		/// Maps full Bering unit strings to parsed units. Besides the fixed entries, it holds every
		/// prefix plus base key built in the static constructor.
		/// </summary>
		public static Dictionary<string, UnitSpec> BeringUnitDictionary;
		/// <summary>
		/// Prefix and base tables whose every pairing is added to BeringUnitDictionary during
		/// construction.
		/// </summary>
		public static Dictionary<string, UnitSpec.Prefix> BeringPrefixDictionary;
		public static Dictionary<string, UnitSpec.Base> BeringBaseUnitDictionary;

		/// <summary>
		/// Pair of display strings for one base unit. Get(true) returns the culture-independent
		/// text and Get(false) the translated text.
		/// </summary>
		public struct UnitDictEntry
		{
			private string Invariant;
			private string Translated;

			public UnitDictEntry(string invariant, string translated)
			{
				this.Invariant = invariant;
				this.Translated = translated;
			}
			public string Get(bool invariant)
			{
				if (invariant)
				{
					return this.Invariant;
				}
				else
				{
					return this.Translated;
				}
			}
		}

		/// <summary>
		/// Fills all lookup tables once, before the class is first used. Dictionary.Add throws on a
		/// duplicate key. Any new entry that repeats an existing key, including one made by the
		/// prefix and base loop, therefore makes the type fail to initialize.
		/// </summary>
		static UnitConverter()
		{
			UnitConverter.UnitDictionary = new Dictionary<UnitSpec.Base, UnitDictEntry>();
			UnitConverter.MultiplierDictionary = new Dictionary<UnitSpec.Prefix, string>();
			UnitConverter.BeringUnitDictionary = new Dictionary<string, UnitSpec>();
			UnitConverter.BeringPrefixDictionary = new Dictionary<string, UnitSpec.Prefix>();
			UnitConverter.BeringBaseUnitDictionary = new Dictionary<string, UnitSpec.Base>();

			UnitConverter.UnitDictionary.Add(UnitSpec.Base.None, new UnitDictEntry(UnitResourcesNoTranslate.None, UnitResources.None));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Angstrom, new UnitDictEntry(UnitResourcesNoTranslate.Angstrom, UnitResources.Angstrom));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Ampere, new UnitDictEntry(UnitResourcesNoTranslate.Ampere, UnitResources.Ampere));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Celsius, new UnitDictEntry(UnitResourcesNoTranslate.Celsius, UnitResources.Celsius));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Meter, new UnitDictEntry(UnitResourcesNoTranslate.Meter, UnitResources.Meter));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Degree, new UnitDictEntry(UnitResourcesNoTranslate.Degree, UnitResources.Degree));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Kelvin, new UnitDictEntry(UnitResourcesNoTranslate.Kelvin, UnitResources.Kelvin));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Volt, new UnitDictEntry(UnitResourcesNoTranslate.Volt, UnitResources.Volt));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Watt, new UnitDictEntry(UnitResourcesNoTranslate.Watt, UnitResources.Watt));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Candela, new UnitDictEntry(UnitResourcesNoTranslate.Candela, UnitResources.Candela));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Inch, new UnitDictEntry(UnitResourcesNoTranslate.Inch, UnitResources.Inch));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Unknown, new UnitDictEntry(UnitResourcesNoTranslate.Unknown, UnitResources.Unknown));

			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Counts, new UnitDictEntry(UnitResourcesNoTranslate.Counts, UnitResources.Counts));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Second, new UnitDictEntry(UnitResourcesNoTranslate.Second, UnitResources.Second));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Minute, new UnitDictEntry(UnitResourcesNoTranslate.Minute, UnitResources.Minute));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Hour, new UnitDictEntry(UnitResourcesNoTranslate.Hour, UnitResources.Hour));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Day, new UnitDictEntry(UnitResourcesNoTranslate.Day, UnitResources.Day));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Siemens, new UnitDictEntry(UnitResourcesNoTranslate.Siemens, UnitResources.Siemens));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Ohm, new UnitDictEntry(UnitResourcesNoTranslate.Ohm, UnitResources.Ohm));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.eV, new UnitDictEntry(UnitResourcesNoTranslate.eVolt, UnitResources.eVolt));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Pascal, new UnitDictEntry(UnitResourcesNoTranslate.Pascal, UnitResources.Pascal));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Bar, new UnitDictEntry(UnitResourcesNoTranslate.Bar, UnitResources.Bar));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Percentage, new UnitDictEntry(UnitResourcesNoTranslate.Percentage, UnitResources.Percentage));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Liter, new UnitDictEntry(UnitResourcesNoTranslate.Liter, UnitResources.Liter));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Pixel, new UnitDictEntry(UnitResourcesNoTranslate.Pixel, UnitResources.Pixel));

			UnitConverter.UnitDictionary.Add(UnitSpec.Base.RecSpace_Miller, new UnitDictEntry(UnitResourcesNoTranslate.RecSpaceMiller, UnitResources.RecSpaceMiller));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.RecSpace_Q, new UnitDictEntry(UnitResourcesNoTranslate.RecSpace_Q, UnitResources.RecSpace_Q));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.RecSpace_q, new UnitDictEntry(UnitResourcesNoTranslate.RecSpace_q2pi, UnitResources.RecSpace_q2pi));
			UnitConverter.UnitDictionary.Add(UnitSpec.Base.Radian, new UnitDictEntry(UnitResourcesNoTranslate.Radian, UnitResources.Radian));

			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.None, UnitResources.None);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Centi, UnitResources.MultCenti);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Kilo, UnitResources.MultKilo);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Mega, UnitResources.MultMega);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Milli, UnitResources.MultMilli);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Micro, UnitResources.MultMicro);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Nano, UnitResources.MultNano);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Pico, UnitResources.MultPico);
			UnitConverter.MultiplierDictionary.Add(UnitSpec.Prefix.Giga, UnitResources.MultGiga);


			// An empty string maps to a default UnitSpec. TranslateBeringUnit also ends up here
			// for null or empty input.
			BeringUnitDictionary.Add("", new UnitSpec());
			BeringUnitDictionary.Add("r", new UnitSpec());

			BeringBaseUnitDictionary.Add("l", UnitSpec.Base.Liter);
			BeringBaseUnitDictionary.Add("rad", UnitSpec.Base.Radian);

			BeringUnitDictionary.Add("%", new UnitSpec(UnitSpec.Base.Percentage));
			BeringUnitDictionary.Add("d", new UnitSpec(UnitSpec.Base.Day));
			BeringUnitDictionary.Add("h", new UnitSpec(UnitSpec.Base.Hour));
			BeringUnitDictionary.Add("min", new UnitSpec(UnitSpec.Base.Minute));
			BeringUnitDictionary.Add("eV", new UnitSpec(UnitSpec.Base.eV));
			// Both "cps" and "Hz" become None divided by Second, which GetUnit renders as 1 over
			// the second text.
			BeringUnitDictionary.Add("cps", new UnitSpecCombined(UnitSpec.Base.None, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second));
			BeringUnitDictionary.Add("counts", new UnitSpec(UnitSpec.Base.Counts));
			BeringUnitDictionary.Add("Hz", new UnitSpecCombined(UnitSpec.Base.None, UnitSpecCombined.OpCode.Div, UnitSpec.Base.Second));
			BeringUnitDictionary.Add("Å", new UnitSpec(UnitSpec.Base.Angstrom));
			BeringUnitDictionary.Add("Ã", new UnitSpec(UnitSpec.Base.Angstrom));
			BeringUnitDictionary.Add("&#8486;", new UnitSpec(UnitSpec.Base.Ohm));
			BeringUnitDictionary.Add("°", new UnitSpec(UnitSpec.Base.Degree));
			BeringUnitDictionary.Add("deg", new UnitSpec(UnitSpec.Base.Degree));
			BeringUnitDictionary.Add("degrC", new UnitSpec(UnitSpec.Base.Celsius));
			BeringUnitDictionary.Add("°C", new UnitSpec(UnitSpec.Base.Celsius));

			BeringBaseUnitDictionary.Add("s", UnitSpec.Base.Second);
			BeringBaseUnitDictionary.Add("m", UnitSpec.Base.Meter);
			BeringBaseUnitDictionary.Add("V", UnitSpec.Base.Volt);
			BeringBaseUnitDictionary.Add("A", UnitSpec.Base.Ampere);
			BeringBaseUnitDictionary.Add("W", UnitSpec.Base.Watt);
			BeringBaseUnitDictionary.Add("K", UnitSpec.Base.Kelvin);
			BeringBaseUnitDictionary.Add("S", UnitSpec.Base.Siemens);
			BeringBaseUnitDictionary.Add("Pa", UnitSpec.Base.Pascal);
			BeringBaseUnitDictionary.Add("bar", UnitSpec.Base.Bar);
			BeringBaseUnitDictionary.Add("pixel", UnitSpec.Base.Pixel);

			BeringPrefixDictionary.Add("G", UnitSpec.Prefix.Giga);
			BeringPrefixDictionary.Add("M", UnitSpec.Prefix.Mega);
			BeringPrefixDictionary.Add("k", UnitSpec.Prefix.Kilo);
			// The empty prefix lets the loop below add each base key on its own, e.g. "s" for
			// Second.
			BeringPrefixDictionary.Add("", UnitSpec.Prefix.None);
			BeringPrefixDictionary.Add("c", UnitSpec.Prefix.Centi);
			BeringPrefixDictionary.Add("m", UnitSpec.Prefix.Milli);
			BeringPrefixDictionary.Add("µ", UnitSpec.Prefix.Micro);
			BeringPrefixDictionary.Add("n", UnitSpec.Prefix.Nano);
			BeringPrefixDictionary.Add("p", UnitSpec.Prefix.Pico);

			// Adds every prefix and base pairing. "m" is both a prefix (milli) and a base (meter),
			// so the loop yields "m" (meter), "mm" (millimeter) and "ms" (millisecond). Nine
			// prefixes and twelve bases give 108 keys.
			foreach (var pre in BeringPrefixDictionary)
			{
				foreach (var @base in BeringBaseUnitDictionary)
				{
					UnitConverter.BeringUnitDictionary.Add(pre.Key + @base.Key, new UnitSpec(pre.Value, @base.Value));
				}
			}

		}

		/// <summary>
		/// Uses the translated text.
		/// </summary>
		public static string GetUnit(UnitSpec unit)
		{
			return GetUnit(false, unit);
		}

		/// <summary>
		/// Returns the prefix text followed by the base text. The runtime type check sends combined
		/// units to their own overload, because a caller holding a UnitSpec reference binds to this
		/// overload at compile time.
		/// </summary>
		public static string GetUnit(bool invariant, UnitSpec unit)
		{
			if (unit is UnitSpecCombined)
			{
				return GetUnit(invariant, unit as UnitSpecCombined);
			}

			string multText;
			// Only the nine prefixes added in the static constructor have text; any other prefix,
			// such as Tera, raises PrefixStringMissing.
			if (!MultiplierDictionary.TryGetValue(unit.UnitPrefix, out multText))
			{
				throw new UnitException(UnitException.ReasonFlags.PrefixStringMissing);
			}

			UnitDictEntry unitTextTry;
			if (!UnitDictionary.TryGetValue(unit.BaseUnit, out unitTextTry))
			{
				throw new UnitException(UnitException.ReasonFlags.BaseUnitStringMissing);
			}

			return MultiplierDictionary[unit.UnitPrefix] + UnitDictionary[unit.BaseUnit].Get(invariant);
		}

		public static string GetUnit(UnitSpecCombined unit)
		{
			return GetUnit(false, unit);
		}

		/// <summary>
		/// Renders a combined unit by calling GetUnit for each part; a part may itself be combined.
		/// </summary>
		public static string GetUnit(bool invariant, UnitSpecCombined unit)
		{
			string opString;
			switch (unit.Operation)
			{
				case UnitSpecCombined.OpCode.Div:
					opString = UnitResources.OperatorDiv;
					break;
				case UnitSpecCombined.OpCode.Mult:
					opString = UnitResources.OperatorMult;
					break;
				default:
					throw new UnitException(UnitException.ReasonFlags.OperatorMissing);
			}

			// A None numerator over a real denominator prints as "1", then the operator, then the
			// denominator. The Lhs text passed as argument 0 does not appear in the format string.
			if (unit.Operation == UnitSpecCombined.OpCode.Div && unit.Lhs.BaseUnit == UnitSpec.Base.None && unit.Rhs.BaseUnit != UnitSpec.Base.None)
			{
				return string.Format("1{1}{2}", GetUnit(invariant, unit.Lhs), opString, GetUnit(invariant, unit.Rhs));
			}
			else if (unit.Operation == UnitSpecCombined.OpCode.Mult && unit.Lhs.BaseUnit == UnitSpec.Base.None && unit.Rhs.BaseUnit != UnitSpec.Base.None)
			{
				// A None factor in a product is dropped, and only the right part is shown.
				return string.Format("{0}", GetUnit(invariant, unit.Rhs));
			}
			else if (unit.Lhs.BaseUnit == UnitSpec.Base.None && unit.Rhs.BaseUnit == UnitSpec.Base.None)
			{
				// Two None parts render as an empty string, which makes GetUnitOptional skip its
				// formatting.
				return string.Empty;
			}
			else
			{
				return string.Format("{0}{1}{2}", GetUnit(invariant, unit.Lhs), opString, GetUnit(invariant, unit.Rhs));
			}
		}

		/// <summary>
		/// Returns true only when one side is a combined unit of ampere and volt, in either order,
		/// whose prefixes cancel under the prefix overload, and the other side's base unit is Watt.
		/// The operation is not checked. E.g. kA with mV against W is true, and mA with kV is
		/// false. The rhs-combined case is tested first, so when both sides are combined only that
		/// branch runs.
		/// </summary>
		public static bool IsInterchangeable(UnitSpec lhs, UnitSpec rhs)
		{
			if (rhs is UnitSpecCombined)
			{
				var combined = rhs as UnitSpecCombined;
				if (IsInterchangeable(combined.Lhs.UnitPrefix, combined.Rhs.UnitPrefix) &&
					((combined.Lhs.BaseUnit == UnitSpec.Base.Ampere && combined.Rhs.BaseUnit == UnitSpec.Base.Volt) ||
					(combined.Rhs.BaseUnit == UnitSpec.Base.Ampere && combined.Lhs.BaseUnit == UnitSpec.Base.Volt)))
				{
					if (lhs.BaseUnit == UnitSpec.Base.Watt)
					{
						return true;
					}
				}
			}
			else if (lhs is UnitSpecCombined)
			{
				var combined = lhs as UnitSpecCombined;
				if (IsInterchangeable(combined.Lhs.UnitPrefix, combined.Rhs.UnitPrefix))
				{
					if (combined.Lhs.BaseUnit == UnitSpec.Base.Ampere && combined.Rhs.BaseUnit == UnitSpec.Base.Volt ||
						combined.Rhs.BaseUnit == UnitSpec.Base.Ampere && combined.Lhs.BaseUnit == UnitSpec.Base.Volt)
					{
						if (rhs.BaseUnit == UnitSpec.Base.Watt)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts only pairs whose factors multiply to one, and only in this order: None-None,
		/// Kilo-Milli, Mega-Micro, Giga-Nano, Tera-Pico. Milli-Kilo and every other pair give
		/// false.
		/// </summary>
		public static bool IsInterchangeable(UnitSpec.Prefix lhs, UnitSpec.Prefix rhs)
		{
			bool result = false;

			switch (lhs)
			{
				case UnitSpec.Prefix.None:
					result = rhs == UnitSpec.Prefix.None;
					break;
				case UnitSpec.Prefix.Kilo:
					result = rhs == UnitSpec.Prefix.Milli;
					break;
				case UnitSpec.Prefix.Mega:
					result = rhs == UnitSpec.Prefix.Micro;
					break;
				case UnitSpec.Prefix.Giga:
					result = rhs == UnitSpec.Prefix.Nano;
					break;
				case UnitSpec.Prefix.Tera:
					result = rhs == UnitSpec.Prefix.Pico;
					break;
				default:
					break;
			}

			return result;
		}

		/// <summary>
		/// Splits the text at the first division operator, or, if there is none, at the first
		/// multiplication operator, and parses each side with StringToUnit. opCode is set even when
		/// false is returned, so read it only after a true result. Parsing a side throws if that
		/// side is not a known unit.
		/// </summary>
		public static bool IsCombinedUnit(
			bool invariant,
			string test,
			out UnitSpec lhs,
			out UnitSpecCombined.OpCode opCode,
			out UnitSpec rhs)
		{
			lhs = null;
			rhs = null;
			opCode = UnitSpecCombined.OpCode.Mult;
			// Text shorter than two characters is never treated as combined. This ends
			// StringToUnit's fall-through for one-character text that matched nothing.
			if (test.Length < 2)
			{
				return false;
			}

			int operatorLength = 0;
			int finder = test.IndexOf(UnitResources.OperatorDiv);

			if (finder >= 0)
			{
				opCode = UnitSpecCombined.OpCode.Div;
				operatorLength = UnitResources.OperatorDiv.Length;
			}
			else
			{
				finder = test.IndexOf(UnitResources.OperatorMult);
				opCode = UnitSpecCombined.OpCode.Mult;
				operatorLength = UnitResources.OperatorMult.Length;
			}

			if (finder >= 0)
			{
				lhs = StringToUnit(invariant, test.Substring(0, finder));
				// The remainder may itself contain an operator, in which case StringToUnit can
				// return a nested UnitSpecCombined for the right side.
				rhs = StringToUnit(invariant, test.Substring(finder + operatorLength));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Parses display text back into a unit, comparing against the invariant or translated
		/// strings as chosen. Empty text gives a default UnitSpec, and one character is matched
		/// against whole base-unit texts or "1". Longer text is tried first as a one-character
		/// prefix plus a base, then as a whole base, and finally as a combined unit. Anything left
		/// over raises ArgumentException.
		/// </summary>
		public static UnitSpec StringToUnit(bool invariant, string unitText)
		{
			if (unitText.Length == 0)
			{
				return new UnitSpec();
			}

			if (unitText.Length==1)
			{
				foreach (var singleMaybe in UnitDictionary)
				{
					var textTry = singleMaybe.Value;
					if (textTry.Get(invariant) == unitText)
					{
						return new UnitSpec(singleMaybe.Key);
					}
				}

				// Reached only when no base-unit text equals "1"; it yields a dimensionless unit.
				if (unitText == "1")
				{
					return new UnitSpec(UnitSpec.Base.None);
				}
			}
			else
			{
				// Only the first character is taken as the prefix. The prefix plus base attempt
				// runs before the whole-text match, so text whose first character is a prefix text
				// and whose rest is a base text always parses as prefixed.
				string mult = unitText.Substring(0, 1);
				string single = unitText.Substring(1);
				foreach (var multMaybe in MultiplierDictionary)
				{
					if (multMaybe.Value == mult)
					{
						foreach (var singleMaybe in UnitDictionary)
						{
							var textTry = singleMaybe.Value;
							if (textTry.Get(invariant) == single)
							{
								return new UnitSpec(multMaybe.Key, singleMaybe.Key);
							}
						}
					}
				}

				foreach (var singleMaybe in UnitDictionary)
				{
					if (singleMaybe.Value.Get(invariant) == unitText)
					{
						return new UnitSpec(singleMaybe.Key);
					}
				}
			}

			{
				UnitSpec lhs;
				UnitSpecCombined.OpCode opCode;
				UnitSpec rhs;
				// Reached only when no single-unit match was found. One-character text falls
				// through to here and fails the length check.
				if (IsCombinedUnit(invariant, unitText, out lhs, out opCode, out rhs))
				{
					return new UnitSpecCombined(lhs, opCode, rhs);
				}
			}

			throw new ArgumentException("Can not create a unit from : " + unitText);
		}

		/// <summary>
		/// Passes the translated unit text through TextResources.UnitFormatted, even when that text
		/// is empty.
		/// </summary>
		public static string GetUnitBracketed(UnitSpec unit)
		{
			return string.Format(TextResources.UnitFormatted, UnitConverter.GetUnit(false, unit));
		}

		public static string GetUnitBracketed(bool invariant, UnitSpec unit)
		{
			return string.Format(TextResources.UnitFormatted, UnitConverter.GetUnit(invariant, unit));
		}

		/// <summary>
		/// Works like GetUnitBracketed, but an empty unit text is returned unchanged, e.g. for a
		/// combined unit of two None parts, so the format is not applied to nothing.
		/// </summary>
		public static string GetUnitOptional(UnitSpec unit)
		{
			var unitText = UnitConverter.GetUnit(false, unit);
			if (unitText != string.Empty)
			{
				return string.Format(TextResources.UnitFormatted, unitText);
			}
			return unitText;
		}

		/// <summary>
		/// Parses a Bering unit string, treating null as empty, which maps to a default UnitSpec. A
		/// slash after the first character splits the text into numerator and denominator, e.g.
		/// "mV/s" gives milli-volt divided by second. A leading slash, at index 0, causes no split,
		/// and the whole text is looked up as one unit.
		/// </summary>
		public static UnitSpec TranslateBeringUnit(string beringUnit)
		{
			if (beringUnit == null)
			{
				beringUnit = string.Empty;
			}

			UnitSpec unit;
			int index = beringUnit.IndexOf(UnitConverter.BeringDivision);
			if (index > 0)
			{
				UnitSpec lhs = TranslateSingleBeringUnit(beringUnit.Substring(0, index));
				// Everything after the first slash is looked up as one key, so a second slash
				// leaves the denominator Unknown unless that exact text is a key.
				UnitSpec rhs = TranslateSingleBeringUnit(beringUnit.Substring(index + 1));
				unit = new UnitSpecCombined(lhs, UnitSpecCombined.OpCode.Div, rhs);
			}
			else
			{
				unit = TranslateSingleBeringUnit(beringUnit);
			}
			return unit;
		}

		/// <summary>
		/// Unrecognized keys produce an Unknown base instead of an exception.
		/// </summary>
		private static UnitSpec TranslateSingleBeringUnit(string beringUnit)
		{
			UnitSpec unit;
			if (!UnitConverter.BeringUnitDictionary.TryGetValue(beringUnit, out unit))
			{
				unit = new UnitSpec(UnitSpec.Base.Unknown);
			}

			return unit;
		}

		/// <summary>
		/// Combined units come back as an unchanged clone. Single units go through Convert to a
		/// UnitSpec built from their base unit alone.
		/// </summary>
		public static PhysicalValueGeneric ConvertToMain(PhysicalValueGeneric value)
		{
			if (value.Unit is UnitSpecCombined)
			{
				return value.Clone() as PhysicalValueGeneric;
			}
			else
			{
				return Convert(value, new UnitSpec(value.Unit.BaseUnit));
			}
		}

		/// <summary>
		/// Scales a value for one prefix. With reverse false, the value goes from the prefixed unit
		/// to the plain unit: 5 with Milli becomes 5 × 1/1000 = 0.005, and 2 with Kilo becomes 2 ×
		/// 1000 = 2000. With reverse true, the factor is used as is and takes a plain value into
		/// the prefixed unit: 0.005 with Milli becomes 5. Any prefix not listed, such as Tera,
		/// throws NotImplementedException.
		/// </summary>
		private static decimal ConvertToMain(UnitSpec.Prefix mult, decimal value, bool reverse)
		{
			decimal multFactor = new decimal(1);
			switch (mult)
			{
				case UnitSpec.Prefix.None:
					break;
				case UnitSpec.Prefix.Milli:
					multFactor = new decimal(1000);
					break;
				case UnitSpec.Prefix.Micro:
					multFactor = new decimal(1000000);
					break;
				case UnitSpec.Prefix.Nano:
					multFactor = new decimal(1000000000);
					break;
				case UnitSpec.Prefix.Pico:
					multFactor = new decimal(1000000000000);
					break;
				case UnitSpec.Prefix.Centi:
					multFactor = new decimal(100);
					break;
				case UnitSpec.Prefix.Kilo:
					multFactor = new decimal(0.001);
					break;
				case UnitSpec.Prefix.Mega:
					multFactor = new decimal(0.000001);
					break;
				case UnitSpec.Prefix.Giga:
					multFactor = new decimal(0.000000001);
					break;
				default:
					throw new NotImplementedException("UnitSpec multiplier missing for: " + mult.ToString());
			}

			if (!reverse)
			{
				multFactor = new decimal(1) / multFactor;
			}

			return multFactor * value;
		}

		/// <summary>
		/// converted is always assigned a clone labeled unitTo, but its value is replaced only on
		/// success. On failure it still holds the input number, so callers must check the return
		/// value. Redundant is copied only when the conversion succeeds.
		/// </summary>
		public static bool TryConvert(PhysicalValueGeneric input, UnitSpec unitTo, out PhysicalValueGeneric converted)
		{
			bool success = false;

			converted = (PhysicalValueGeneric)input.Clone();
			converted.Unit = unitTo;

			var valueDec = input.ToDecimal();
			decimal convertedDec;
			if (TryConvert(input.Unit, unitTo, valueDec, out convertedDec))
			{
				converted.SetFromDecimal(convertedDec);
				converted.Redundant = input.Redundant;
				success = true;
			}

			return success;
		}

		public static PhysicalValueGeneric Convert(PhysicalValueGeneric input, UnitSpec.Base unitToBase)
		{
			return Convert(input, new UnitSpec(UnitSpec.Prefix.None, unitToBase));
		}

		public static PhysicalValueGeneric Convert(PhysicalValueGeneric input, UnitSpec.Prefix unitToPrefix, UnitSpec.Base unitToBase)
		{
			return Convert(input, new UnitSpec(unitToPrefix, unitToBase));
		}

		/// <summary>
		/// Returns a clone in the target unit. When the units differ, the value goes through the
		/// decimal Convert, which throws UnitException if no conversion exists. When they are
		/// equal, the clone keeps its value untouched.
		/// </summary>
		public static PhysicalValueGeneric Convert(PhysicalValueGeneric input, UnitSpec unitTo)
		{
			PhysicalValueGeneric converted = (PhysicalValueGeneric)input.Clone();
			converted.Unit = unitTo;
			if (input.Unit != unitTo)
			{
				var valueDec = input.ToDecimal();
				var convertedDec = Convert(input.Unit, unitTo, valueDec);
				converted.SetFromDecimal(convertedDec);
			}

			converted.Redundant = input.Redundant;
			return converted;
		}

		/// <summary>
		/// Converts in place through the ref parameter. The conversion runs before input is
		/// changed, so if it throws, input keeps its old unit and value.
		/// </summary>
		public static void Convert(UnitSpec unitTo, ref PhysicalValueGeneric input)
		{
			PhysicalValueGeneric converted = (PhysicalValueGeneric)input.Clone();
			converted.Unit = unitTo;

			var valueDec = input.ToDecimal();
			var convertedDec = Convert(input.Unit, unitTo, valueDec);
			input.Unit = unitTo;
			input.SetFromDecimal(convertedDec);
		}

		/// <summary>
		/// Builds a new PhysicalValue in the target unit and throws UnitException when the units
		/// cannot be converted.
		/// </summary>
		public static PhysicalValue<T> Convert<T>(PhysicalValue<T> value, UnitSpec unitTo) where T : struct, IComparable
		{
			T newValue = Convert<T>(value.Unit, unitTo, value.Value);
			return new PhysicalValue<T>(unitTo, newValue);
		}

		/// <summary>
		/// converted stays null on failure.
		/// </summary>
		public static bool TryConvert<T>(PhysicalValue<T> value, UnitSpec unitTo, out PhysicalValue<T> converted) where T : struct, IComparable
		{
			bool success = false;
			converted = null;

			T newValue;
			if (TryConvert<T>(value.Unit, unitTo, value.Value, out newValue))
			{
				converted = new PhysicalValue<T>(unitTo, newValue);
				success = true;
			}
			return success;
		}

		public static T Convert<T>(UnitSpec from, UnitSpec to, T value) where T : struct, IComparable
		{
			T convertedValue;
			if (!TryConvert<T>(from, to, value, out convertedValue))
			{
				// The message names only the base units, whereas the decimal overload uses the
				// full UnitSpec text.
				throw new UnitException(UnitException.ReasonFlags.UnitNotConvertable, from.BaseUnit.ToString() + " to " + to.BaseUnit.ToString());
			}

			return convertedValue;
		}

		public static decimal Convert(UnitSpec from, UnitSpec to, decimal value)
		{
			decimal convertedValue;
			if (!TryConvert(from, to, value, out convertedValue))
			{
				throw new UnitException(UnitException.ReasonFlags.UnitNotConvertable, from.ToString() + " to " + to.ToString());
			}

			return convertedValue;
		}

		/// <summary>
		/// Equal units return the input directly, with no decimal round trip. Otherwise the value
		/// passes through StaticHelpers into decimal and back, and converted is default(T) on
		/// failure.
		/// </summary>
		public static bool TryConvert<T>(UnitSpec from, UnitSpec to, T value, out T converted) where T : struct, IComparable
		{
			if (from == to)
			{
				converted = value;
				return true;
			}

			decimal dec = StaticHelpers.ToDecimal<T>(value);

			converted = default(T);
			decimal convertedDec;
			if (TryConvert(from, to, dec, out convertedDec))
			{
				converted = StaticHelpers.FromDecimal<T>(convertedDec);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Handles a product of ampere and volt, in either order, converted to watt. Each factor's
		/// prefix is removed, and then the watt prefix is applied. E.g. 500 in mA·kV: 500 × 0.001 =
		/// 0.5, then × 1000 = 500, which is 500 W with no prefix. Division or any other base
		/// returns false with converted set to 0.
		/// </summary>
		private static bool TryConvertUsc(UnitSpecCombined from, UnitSpec to, decimal value, out decimal converted)
		{
			converted = new decimal(0);

			if (from.Operation == UnitSpecCombined.OpCode.Mult &&
				(from.Lhs.BaseUnit == UnitSpec.Base.Ampere && from.Rhs.BaseUnit == UnitSpec.Base.Volt ||
				from.Lhs.BaseUnit == UnitSpec.Base.Volt && from.Rhs.BaseUnit == UnitSpec.Base.Ampere))
			{
				if (to.BaseUnit == UnitSpec.Base.Watt)
				{
					var valueTemp = ConvertToMain(from.Lhs.UnitPrefix, value, false);
					var valueTemp2 = ConvertToMain(from.Rhs.UnitPrefix, valueTemp, false);
					converted = ConvertToMain(to.UnitPrefix, valueTemp2, true);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Inverse of TryConvertUsc: a watt value is brought to plain watts and then into the
		/// product's two prefixes. E.g. 2 kW to mA·V: 2 × 1000 = 2000, into milli gives 2,000,000,
		/// and V has no prefix, so the result is 2,000,000.
		/// </summary>
		private static bool TryConvertToUsc(UnitSpec from, UnitSpecCombined to, decimal value, out decimal converted)
		{
			converted = new decimal(0);

			if (from.BaseUnit == UnitSpec.Base.Watt)
			{
				if (to.Operation == UnitSpecCombined.OpCode.Mult &&
					(to.Lhs.BaseUnit == UnitSpec.Base.Ampere && to.Rhs.BaseUnit == UnitSpec.Base.Volt ||
					to.Lhs.BaseUnit == UnitSpec.Base.Volt && to.Rhs.BaseUnit == UnitSpec.Base.Ampere))
				{
					var valueTemp = ConvertToMain(from.UnitPrefix, value, false);
					var valueTemp2 = ConvertToMain(to.Lhs.UnitPrefix, valueTemp, true);
					converted = ConvertToMain(to.Rhs.UnitPrefix, valueTemp2, true);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Central decimal conversion that every other overload reaches. Equal units return true
		/// with the value unchanged, and a pair of combined units is converted part by part. When
		/// only one side is combined, only the ampere-volt-watt cases are supported. Two single
		/// units strip the source prefix, convert the base and apply the target prefix. On false,
		/// converted is 0.
		/// </summary>
		public static bool TryConvert(UnitSpec from, UnitSpec to, decimal value, out decimal converted)
		{
			bool success = false;
			converted = new decimal(0);
			if (from == to)
			{
				converted = value;
				return true;
			}

			var fromCombined = from is UnitSpecCombined;
			var toCombined = to is UnitSpecCombined;

			// With both sides combined, the left parts are converted first. If both divide, the
			// denominator is scaled separately on a value of 1 and then divided out, e.g. 3 km/h
			// to m/s: 3 km → 3000 m, 1 h → 3600 s, and 3000 / 3600 ≈ 0.833. If that denominator
			// step fails, false is returned without trying the other branch. For any other
			// operation pair, the right part is converted on the already converted value.
			if (fromCombined == true && toCombined == true)
			{
				var fromComb = from as UnitSpecCombined;
				var toComb = to as UnitSpecCombined;

				decimal convertedPart;
				if (TryConvert(fromComb.Lhs, toComb.Lhs, value, out convertedPart))
				{
					decimal convertedAll;
					if (fromComb.Operation == UnitSpecCombined.OpCode.Div && toComb.Operation == UnitSpecCombined.OpCode.Div)
					{
						var valueAdd = new decimal(1);
						decimal convertedPartAdd;

						if (TryConvert(fromComb.Rhs, toComb.Rhs, valueAdd, out convertedPartAdd))
						{
							converted = convertedPart / convertedPartAdd;
							return true;
						}
					}
					else if (TryConvert(fromComb.Rhs, toComb.Rhs, convertedPart, out convertedAll))
					{
						converted = convertedAll;
						return true;
					}
				}
				return false;
			}
			else if (fromCombined == true && toCombined == false || fromCombined == false && toCombined == true)
			{
				if (fromCombined)
				{
					return TryConvertUsc(from as UnitSpecCombined, to, value, out converted);
				}
				else
				{
					return TryConvertToUsc(from, to as UnitSpecCombined, value, out converted);
				}
			}

			// Single units, e.g. 0.25 cm to m: Centi gives 0.25 / 100 = 0.0025, Meter to Meter
			// changes nothing, and the target has no prefix, so the result is 0.0025. A prefix
			// missing from ConvertToMain's table throws instead of returning false.
			value = ConvertToMain(from.UnitPrefix, value, false);
			if (TryConvert(from.BaseUnit, to.BaseUnit, ref value))
			{

				converted = ConvertToMain(to.UnitPrefix, value, true);
				success = true;
			}
			return success;
		}

		/// <summary>
		/// Converts between plain base units through a fixed table, updating the value in place.
		/// Equal bases succeed with no change. Any pair not listed, such as Volt to Watt, returns
		/// false and leaves the number as it was.
		/// </summary>
		private static bool TryConvert(UnitSpec.Base from, UnitSpec.Base to, ref decimal valueDec)
		{
			bool success = true;
			if (from != to)
			{
				switch (from)
				{

					case UnitSpec.Base.Counts:
						switch (to)
						{
							case UnitSpec.Base.None:
								break;
							default:
								success = false;
								break;
						}
						break;

					// Dimensionless to Degree multiplies by 360 and to Day by 24, e.g. 0.5 becomes
					// 180 degrees. Degree to None and Day to None divide by the same factors.
					case UnitSpec.Base.None:
						switch (to)
						{
							case UnitSpec.Base.Counts:
								break;
							case UnitSpec.Base.None:
								break;

							case UnitSpec.Base.Degree:
								valueDec = valueDec * new decimal(360);
								break;
							case UnitSpec.Base.Day:
								valueDec = valueDec * new decimal(24);
								break;
							default:
								success = false;
								break;
						}
						break;
					// 10 in × 0.0254 gives 0.254 m, and Meter to Inch divides by the same decimal.
					case UnitSpec.Base.Inch:
						switch (to)
						{
							case UnitSpec.Base.Meter:
								valueDec = valueDec * 0.0254M;
								break;
							default:
								success = false;
								break;
						}
						break;

					case UnitSpec.Base.Degree:
						switch (to)
						{
							case UnitSpec.Base.None:
								valueDec = valueDec / new decimal(360);
								break;
							case UnitSpec.Base.Radian:
								// The factor π/180 is computed in double and then turned into
								// decimal, so 180 degrees gives π only to double precision. Radian
								// to Degree uses 180/π in the same way.
								valueDec = valueDec * new decimal(Math.PI / 180.0);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Radian:
						switch (to)
						{
							case UnitSpec.Base.Degree:
								valueDec = valueDec * new decimal(180 / Math.PI);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Second:
						switch (to)
						{
							case UnitSpec.Base.Second:
							case UnitSpec.Base.Minute:
								valueDec = valueDec / new decimal(60);
								break;
							// Time uses fixed ratios of 60 s per minute, 3600 per hour and 86400
							// per day, e.g. 7200 s / 3600 = 2 h.
							case UnitSpec.Base.Hour:
								valueDec = valueDec / new decimal(3600);
								break;
							case UnitSpec.Base.Day:
								valueDec = valueDec / new decimal(86400);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Minute:
						switch (to)
						{
							case UnitSpec.Base.Minute:
								break;
							case UnitSpec.Base.Second:
								valueDec = valueDec * new decimal(60);
								break;
							case UnitSpec.Base.Hour:
								valueDec = valueDec / new decimal(60);
								break;
							case UnitSpec.Base.Day:
								valueDec = valueDec / new decimal(1440);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Hour:
						switch (to)
						{
							case UnitSpec.Base.Hour:
								break;
							case UnitSpec.Base.Second:
								valueDec = valueDec * new decimal(3600);
								break;
							case UnitSpec.Base.Minute:
								valueDec = valueDec * new decimal(60);
								break;
							case UnitSpec.Base.Day:
								valueDec = valueDec / new decimal(24);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Day:
						switch (to)
						{
							case UnitSpec.Base.Day:
								break;
							case UnitSpec.Base.Second:
								valueDec = valueDec * new decimal(86400);
								break;
							case UnitSpec.Base.Minute:
								valueDec = valueDec * new decimal(1440);
								break;
							case UnitSpec.Base.Hour:
								valueDec = valueDec * new decimal(24);
								break;
							case UnitSpec.Base.None:
								valueDec = valueDec / new decimal(24);
								break;
							default:
								success = false;
								break;
						}
						break;
					// Kelvin to Celsius adds -273.15, e.g. 300 K becomes 26.85 °C. Celsius to
					// Kelvin subtracts it, e.g. 25 °C becomes 298.15 K.
					case UnitSpec.Base.Kelvin:
						switch (to)
						{
							case UnitSpec.Base.Kelvin:
								break;
							case UnitSpec.Base.Celsius:
								valueDec = valueDec + UnitConverter.AbsoluteZeroCelsiusM;
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Celsius:
						switch (to)
						{
							case UnitSpec.Base.Celsius:
								break;
							case UnitSpec.Base.Kelvin:
								valueDec = valueDec - UnitConverter.AbsoluteZeroCelsiusM;
								break;
							default:
								success = false;
								break;
						}
						break;

					// Ångström and meter differ by a factor of 10^10 in both directions, e.g. 5 Å
					// becomes 5e-10 m.
					case UnitSpec.Base.Angstrom:
						switch (to)
						{
							case UnitSpec.Base.Meter:
								valueDec = valueDec * new decimal(0.0000000001);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Meter:
						switch (to)
						{
							case UnitSpec.Base.Inch:
								valueDec = valueDec / 0.0254M;
								break;
							case UnitSpec.Base.Angstrom:
								valueDec = valueDec * new decimal(10000000000);
								break;
							default:
								success = false;
								break;
						}
						break;

					// 1 bar is 100000 Pa in both directions.
					case UnitSpec.Base.Bar:
						switch (to)
						{
							case UnitSpec.Base.Pascal:
								valueDec = valueDec * new decimal(100000);
								break;
							default:
								success = false;
								break;
						}
						break;
					case UnitSpec.Base.Pascal:
						switch (to)
						{
							case UnitSpec.Base.Bar:
								valueDec = valueDec / new decimal(100000);
								break;
							default:
								success = false;
								break;
						}
						break;
					default:
						success = false;
						break;
				}
			}

			return success;
		}
	}
}
