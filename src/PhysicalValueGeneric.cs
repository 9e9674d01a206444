/*
 * Adds type-agnostic access to a value that carries a unit: its contained CLR type, boxed get and
 * set, and string parsing, so callers such as DataEntity's static helpers need not know T.
 */
using System;

namespace BrmlToTopas
{
  /// <summary>
  /// Common methods for all unit classes.
  /// </summary>
  public abstract class PhysicalValueGeneric : PhysicalValueAbc
  {
    protected PhysicalValueGeneric() : base() { }

        public PhysicalValueGeneric(UnitSpec unit, bool redundant)
            : base(unit, redundant)
        {
        }

        abstract public Type GetContainedType();

        abstract public object GetValue();
        abstract public void SetValue(object obj);

        abstract public bool TrySetValueFromString(string toParse, bool invariant);
    }
}
