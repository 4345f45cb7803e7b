/*
 * Pairs a mask with a string and packs both into one text joined by a fixed delimiter, which the
 * single-argument constructor splits apart again. Ordering and equality look only at the mask.
 */
using System;

namespace Braverel.SysUtils
{
  public class StringMask : IComparable {

    private const string _DELIMITER = "6e15bdcc-a1a8-4f77-a609-5f3faea9312e";
    private string _mask = string.Empty;
    private string _string = string.Empty;

    public StringMask( string mask_, string string_ ) {

      _mask = mask_;
      _string = string_;

    }

    /// <summary>
    /// Splits at the first delimiter: the text before it is the mask and the text after it is the
    /// string. For example, Formatted for mask "A" and string "B" parses back to "A" and "B".
    /// Without a delimiter the whole input becomes the string. When the input ends with the
    /// delimiter, the string part stays empty.
    /// </summary>
    public StringMask( string maskedString_ ) {

      int index = maskedString_.IndexOf( _DELIMITER );

      if ( index > -1 ) {

        _mask = maskedString_.Substring( 0, index );

        if ( !maskedString_.EndsWith( _DELIMITER ) ) {

          _string = maskedString_.Substring( index + _DELIMITER.Length );

        }

      }
      else {

        _string = maskedString_;

      }

    }

    #region IComparable Members

    /// <summary>
    /// Null ranks below this instance, other types throw, and masks are compared with
    /// culture-sensitive string.Compare.
    /// </summary>
    public int CompareTo( object object_ ) {

      if( object_ == null ) {

        return 1;

      }
      else if( object_ is StringMask ) {

        return ( string.Compare( Mask, ( (StringMask)object_ ).Mask ) );

      }

      throw new InvalidCastException( "Expected type StringMask, received type " + object_.GetType().ToString() + "." );

    }

    #endregion

    public override bool Equals( object obj ) {
      return ( obj is StringMask &&
               ( (StringMask)obj ).Mask.Equals( _mask ) );
    }

    public override int GetHashCode() {

      return base.GetHashCode();

    }

    /// <summary>
    /// Falls back from the mask to the string, then to the literal "EMPTY STRING".
    /// </summary>
    public override string ToString() {

      string textToReturn = ( _mask.Length > 0 ? _mask : _string );

      if ( textToReturn.Length == 0 ) {

        textToReturn = "EMPTY STRING";

      }

      return ( textToReturn );

    }

    public string Formatted {
      get { return ( _mask + _DELIMITER + _string ); }
    }

    public string Mask {
      get { return _mask; }
    }

    public string String {
      get { return _string; }
    }

  }
}
