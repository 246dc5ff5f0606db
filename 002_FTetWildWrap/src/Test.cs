/*
 * Declares an empty internal class Test, with no members or behavior.
 */
namespace FTetWildWrap
{
  class Test
  {
  }
}
