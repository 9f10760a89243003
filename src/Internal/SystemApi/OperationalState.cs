/*
 * Operational state as flags, with one severity per byte. NormalMask covers the low byte,
 * WarningMask the next and ErrorMask the third. For example, Degraded (256) & WarningMask is
 * nonzero.
 */
using System;


namespace NationalInstruments.Internal.SystemApi
{
  [Flags]
  public enum OperationalState : uint
  {
    Unknown = 0,
    Normal = 1,
    Degraded = 256,
    ConfigWarning = 512,
    PredictiveFailure = 1024,
    RecoverableErrorProgrammatic = 65536,
    RecoverableErrorUserAction = 131072,
    NonRecoverableError = 262144,

    NormalMask =          0x000000FF,
    WarningMask =         0x0000FF00,
    ErrorMask =           0x00FF0000
  }
}
