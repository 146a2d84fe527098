/*
 * Declares an empty sealed attribute in the System.Runtime.CompilerServices namespace, with no
 * members of its own.
 */
namespace System.Runtime.CompilerServices
{
  public sealed class SuppressIldasmAttribute : Attribute
  {
  }
}
