namespace BrmlToTopas
{
  /// <summary>
  /// Two units joined by a product or a quotient, e.g. counts per second. Its own prefix and base
  /// stay at the default.
  /// </summary>
  public class UnitSpecCombined : UnitSpec
  {
    public enum OpCode
    {
      Mult,
      Div
    }

    private readonly UnitSpec lhs;
    private readonly OpCode operation;
    private readonly UnitSpec rhs;

    public UnitSpecCombined(UnitSpec lhs, OpCode operation, UnitSpec rhs)
    {
      this.lhs = lhs;
      this.operation = operation;
      this.rhs = rhs;
    }

    public UnitSpecCombined(UnitSpec.Base lhs, OpCode operation, UnitSpec.Base rhs)
      : this(new UnitSpec(lhs), operation, new UnitSpec(rhs))
    {
    }

    public UnitSpec Lhs
    {
      get { return this.lhs; }
    }

    public UnitSpec Rhs
    {
      get { return this.rhs; }
    }

    public OpCode Operation
    {
      get { return this.operation; }
    }

    public override bool Equals(object obj)
    {
      return base.Equals(obj) && obj is UnitSpecCombined other && other.operation == this.operation && other.lhs == this.lhs && other.rhs == this.rhs;
    }

    public override int GetHashCode()
    {
      return System.HashCode.Combine(base.GetHashCode(), this.operation, this.lhs, this.rhs);
    }
  }
}
