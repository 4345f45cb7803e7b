/*
 * Carries an error message and a method name as public fields, both empty by default.
 */
namespace Braverel.SysUtils
{
  public class OnTextFileErrorEventArgs {

    public string ErrorMessage = string.Empty;
    public string Method = string.Empty;

    public OnTextFileErrorEventArgs() {

    }

  }
}
