/*
 * Declares a void callback taking a message string, and the five-member DataKind enumeration.
 */
namespace Privinix
{
  public delegate void ShowMsgDelegate(string Msg);

  public enum DataKind
  {
    Bool,
    WORD,
    DOUBLEWORD,
    SIGNWORD,
    STRING,
  }
}
