using System;
using System.ComponentModel;
using System.Reflection;

namespace Braverel.SysUtils
{
  public static class EnumFuncs
  {

    /// <summary>
    /// Returns an enum's value description text
    /// </summary>
    /// <param name="value_">Enum value</param>
    /// <returns>[String] Description text</returns>
    /// <example>string description = enumValue.GetEnumDescription();</example>
    public static string GetEnumDescription( this Enum value_ )
    {
      FieldInfo fi = value_.GetType().GetField( value_.ToString() );

      DescriptionAttribute[] attributes = fi == null ? null : (DescriptionAttribute[])fi.GetCustomAttributes( typeof( DescriptionAttribute ), false );

      if ( attributes != null && attributes.Length > 0 )
        return attributes[0].Description;
      else
        return value_.ToString();
    }

  };
}
