/*
 * Filter modes numbered 1 to 4. Zero, the default value, has no name.
 */
namespace NationalInstruments.SystemApi
{
  public enum FilterMode : int
  {
    All = 1,
    Any = 2,
    None = 3,
    HasPropertyAll = 4
  }
}
