/*
 * Class-level attribute naming a key column, PKField, with an IsIdentity flag that the
 * one-argument constructor sets to false.
 */
using System;

namespace EvnoLin.SqlClient
{
  /// <summary>
  /// PK主键
  /// </summary>
  //适用类类型
  [AttributeUsage(AttributeTargets.Class)]
  public class PKAttribute : Attribute
  {
    public PKAttribute(string _PKField)
    {
      PKField = _PKField;
      IsIdentity = false;
    }
    public PKAttribute(string _PKField, bool _IsIdentity) 
    {
      PKField = _PKField;
      IsIdentity = _IsIdentity;
    }

    public string PKField { get; set; }
    public bool IsIdentity { get; set; }
  }
}
