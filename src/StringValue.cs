namespace BrmlToTopas
{
  /// <summary>
  /// Contains a text value and overrides the abstract methods of DataEntity
  /// </summary>
  public class StringValue : DataEntity
  {
    private string text;

    public StringValue(string text)
    {
      this.text = text;
    }

    public override DataEntity Clone()
    {
      return this.CloneFinish(new StringValue(this.text));
    }

    /// <summary>
    /// allowToChangeUnit is ignored since a text has no unit; an argument of another type throws
    /// so TryModifyValue can report false.
    /// </summary>
    public override void ModifyValue(DataEntity de, bool allowToChangeUnit)
    {
      StringValue s = de as StringValue;
      if (s == null)
      {
        throw new DataEntityException(DataEntityException.ExceptionFlags.ValueSetFailed, "Argument is not a \"StringValue\".");
      }
      this.text = s.Value;
    }

    public override bool IsEqual(object obj)
    {
      return obj is StringValue && (obj as StringValue).Value == this.text;
    }

    public string Value
    {
      get { return this.text; }
      set { this.text = value; }
    }
  }
}
