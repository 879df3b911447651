/*
 * Property-level attribute carrying one flag, IsDBField, set through the constructor and
 * changeable afterward.
 */
using System;

namespace EvnoLin.SqlClient
{
  //适用属性类型
  [AttributeUsage(AttributeTargets.Property)]
  public class FieldAttribute : Attribute
  {
    public FieldAttribute(bool _IsDBField)
    {
      IsDBField = _IsDBField;
    }
    public bool IsDBField { get; set; }
  }
}
