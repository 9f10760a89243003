/*
 * LED state as uint: off, solid green or solid yellow, valued 0 to 2.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum LedState : uint
  {
    Off = 0,
    SolidGreen = 1,
    SolidYellow = 2
  }
}
