/*
 * Defines the common base of every value entity. Subclasses supply cloning, value comparison and
 * overwriting. The base adds null-aware == and != on top of IsEqual, TryModifyValue wrappers that
 * return false instead of throwing, and static helpers that turn a numeric, string or boolean
 * entity into a plain object or an output string. Subclass Clone methods call CloneFinish last so
 * the virtual and desequenced flags carry over. Equals and GetHashCode stay identity-based, while
 * == compares values.
 */
using System;
using System.Diagnostics;

namespace BrmlToTopas
{
  /// <summary>
  /// Registers the derived types with XmlSerializer so members typed as DataEntity can be written
  /// and read back as these concrete classes.
  /// </summary>
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(BooleanEntity))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<int>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<uint>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<long>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<ulong>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<float>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<double>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValueGeneric))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValueAbc))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<short>))]
  [System.Xml.Serialization.XmlIncludeAttribute(typeof(PhysicalValue<ushort>))]
  public abstract class DataEntity
  {
    /// <summary>
    /// Kept out of XML; PhysicalValue passes it through its constructors and Clone.
    /// </summary>
    [System.Xml.Serialization.XmlIgnoreAttribute]
    public bool Redundant = false;
    private bool isVirtual;
    private bool modified;
    private bool desequenced;
    private bool fix;

    abstract public DataEntity Clone();
    abstract public bool IsEqual(object obj);
    abstract public void ModifyValue(DataEntity de, bool allowToChangeUnit);

    public DataEntity()
    {
    }
    
    /// <summary>
    /// The operands are viewed as object so the null tests cannot recurse into this operator. A
    /// null right-hand side still reaches IsEqual, which the subclasses here answer with false.
    /// </summary>
    public static bool operator ==(DataEntity de1, DataEntity de2)
    {
      object object1 = de1;
      object object2 = de2;

      // If both are null, or both are same instance, return true.
      if (System.Object.ReferenceEquals(object1, null) && System.Object.ReferenceEquals(object2, null))
        return true;

      // If one is null, but not both, return false.
      if (System.Object.ReferenceEquals(object1, null))
        return false;

      return de1.IsEqual(de2);
    }

    public static bool operator !=(DataEntity de1, DataEntity de2)
    {
      object object1 = de1;
      object object2 = de2;

      // If both are null, or both are same instance, return false.
      if (System.Object.ReferenceEquals(object2, null) && System.Object.ReferenceEquals(object1, null))
        return false;

      // If one is null, but not both, return true.
      if (System.Object.ReferenceEquals(object1, null))
        return true;

      return !de1.IsEqual(de2);
    }

    /// <summary>
    /// Copies only the desequenced and virtual flags; modified, fix and Redundant are left to the
    /// subclass constructor.
    /// </summary>
    protected DataEntity CloneFinish(DataEntity clone)
    {
      clone.IsDesequenced = this.IsDesequenced;
      clone.isVirtual = this.isVirtual;
      return clone;
    }

    public void ModifyValue(DataEntity de)
    {
      this.ModifyValue(de, false);
    }

    /// <summary>
    /// Only DataEntityException is turned into false; any other exception from ModifyValue
    /// propagates.
    /// </summary>
    public bool TryModifyValue(DataEntity de, bool allowToChangeUnit)
    {
      bool success = false;
      try
      {
        this.ModifyValue(de, allowToChangeUnit);
        success = true;
      }
      catch (DataEntityException)
      {
      }
      return success;
    }

    public bool TryModifyValue(DataEntity de)
    {
      return this.TryModifyValue(de, false);
    }

    /// <summary>
    /// Falls back to reference identity, unlike ==, which compares values, so two distinct
    /// equal-valued entities are not Equals.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (object.ReferenceEquals(obj, null))
      {
        return false;
      }
      return base.Equals(obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Returns false, with o null, for any entity that is neither numeric nor a StringValue, which
    /// includes BooleanEntity.
    /// </summary>
    public static bool TryGetValue(DataEntity de, out object o)
    {
      o = null;

      if (de as PhysicalValueGeneric != null)
      {
        o = (de as PhysicalValueGeneric).GetValue();
        return true;
      }
      else if (de as StringValue != null)
      {
        o = (de as StringValue).Value;
        return true;
      }

      return false;
    }

    public static string GetBeringString(DataEntity de)
    {
      object o;

      if (de as PhysicalValueGeneric != null)
      {
        o = (de as PhysicalValueGeneric).GetValue();

        // The invariant culture fixes the decimal separator, so 1.5 is written as "1.5" on every
        // machine.
        System.Globalization.NumberFormatInfo nfi = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();

        return String.Format(nfi, "{0}", o);
      }
      else if (de as StringValue != null)
      {
        o = (de as StringValue).Value;

        return o.ToString();
      }
      else if (de as BooleanEntity != null)
      {
        o = (de as BooleanEntity).Value;

        int intVal = (o is bool) ? (((bool)(o)) ? 1 : 0) : 0;

        return intVal.ToString();
      }
      else
      {
        // Unknown entity types yield an empty string rather than an error.
        return string.Empty;
      }
    }

    public string _DESC
    {
      get
      {
        return "";
      }
    }

    public virtual void Dump(string trailer)
    {
      // _DESC always returns an empty string, so the trace line is the trailer, " | " and
      // ToString().
      Trace.WriteLine(trailer + " | " + _DESC + ToString());
    }

    public virtual string GetBeringString()
    {
      // BooleanEntity and PhysicalValue override this; calling it on a subclass without an
      // override throws.
      throw new System.NotImplementedException("DataEntity.GetBeringString() is not implementetd in the inherited class");
    }

    /// <summary>
    /// IsVirtual is the only one of these four flags written to XML.
    /// </summary>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool IsVirtual
    {
      get { return this.isVirtual; }
      set { this.isVirtual = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IsModified
    {
      get { return this.modified; }
      set { this.modified = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IsDesequenced
    {
      get { return this.desequenced; }
      set { this.desequenced = value; }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool IsFix
    {
      get { return this.fix; }
      set { this.fix = value; }
    }

  }
}
