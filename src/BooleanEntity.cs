/*
 * Wraps a single bool as a DataEntity so it can be cloned, compared, overwritten from another
 * entity and written out as "1" or "0". The XML serializer reads and writes it through the Value
 * attribute.
 */
namespace BrmlToTopas
{
  /// <summary>
  /// Contains a boolean value and overrides the abstract methods of DataEntity
  /// </summary>
  public class BooleanEntity : DataEntity
  {
    private bool set;

    protected BooleanEntity() : base() { }

    public BooleanEntity(bool set)
    {
      this.set = set;
    }

    public BooleanEntity(BooleanEntity foreign)
    {
      this.set = foreign.set;
    }

    public override string GetBeringString()
    {
      return this.Value ? "1" : "0";
    }

    public override DataEntity Clone()
    {
      // Only the flags that CloneFinish copies travel with the clone; Redundant is left at its
      // default of false.
      return this.CloneFinish(new BooleanEntity(this.set));
    }

    public override string ToString()
    {
      return this.set.ToString();
    }

    public override void ModifyValue(DataEntity de, bool allowToChangeUnit)
    {
      BooleanEntity b = de as BooleanEntity;
      if (b == null)
      {
        throw new DataEntityException(DataEntityException.ExceptionFlags.ValueSetFailed, "Argument is not a \"BooleanEntity\".");
      }
      this.set = b.Value;
    }

    public override bool IsEqual(object obj)
    {
      // Any object that is not a BooleanEntity, including null, compares as unequal.
      bool equals = false;
      if (obj != null)
      {
        if (obj is BooleanEntity)
        {
          equals = ((obj as BooleanEntity).Value == this.set);
        }
      }
      return equals;
    }

    [System.Xml.Serialization.XmlAttribute]
    public bool Value
    {
      get { return this.set; }
      set { this.set = value; }
    }
  }
}
