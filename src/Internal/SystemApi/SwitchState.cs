/*
 * Two-state switch setting as uint: Disabled is 0 and Enabled is 1.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum SwitchState : uint
  {
    Disabled = 0,
    Enabled = 1
  }
}
