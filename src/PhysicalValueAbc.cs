/*
 * Stores the UnitSpec for numeric entities and formats them as "number [unit]", with the unit text
 * from UnitConverter, in either the current culture or the invariant one. Subclasses supply the
 * numeric conversions used for the number part.
 */
using System;
using BrmlToTopas;
using System.Globalization;

namespace BrmlToTopas
{
  public abstract class PhysicalValueAbc : DataEntity
  {
        private UnitSpec unit;

        protected PhysicalValueAbc() :base(){}

        public PhysicalValueAbc(UnitSpec unit, bool redundant)
        {
            this.unit = unit;
            this.Redundant = redundant;
        }

        /// <summary>
        /// XML sees the unit only as this string, converted through UnitConverter in both
        /// directions.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Unit")]
        public string UnitXml
        {
          get { return UnitConverter.GetUnit(true, this.Unit); }
          set { this.Unit = UnitConverter.StringToUnit(true, value);}
        }

        [System.Xml.Serialization.XmlIgnoreAttribute]
        public UnitSpec Unit
        {
            get { return this.unit;  }
            set { this.unit = value; }
        }

        public override string ToString()
        {
            // Uses the current culture, so the same value may read "1,5 [...]" on one machine and
            // "1.5 [...]" on another; ToStringInvariant gives the stable form.
            return String.Format("{0:G} [{1}]", this.ToDecimal(), UnitConverter.GetUnit(true, this.unit));
        }

        public string ToStringInvariant()
        {
          NumberFormatInfo nfi = StaticHelpers.GetInvariantNfi();

          return String.Format(nfi, "{0:G} [{1}]", this.ToDecimal(), UnitConverter.GetUnit(true, this.unit));
        }

        public string ToStringNoUnit()
        {
            return String.Format("{0:G}", this.ToDecimal());
        }

        public string GetAsStringInv()
        {
            NumberFormatInfo nfi = StaticHelpers.GetInvariantNfi();

            return String.Format(nfi, "{0:G}", this.ToDecimal());
        }

        abstract public decimal ToDecimal();
        abstract public void SetFromDecimal(decimal value);

    abstract public double ToDouble();
    abstract public float ToFloat();
    abstract public int ToInt();

    }//PhysicalValueAbc
}
