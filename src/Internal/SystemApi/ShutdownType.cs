/*
 * How the last shutdown happened: normal, abnormal or abnormal due to temperature.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum ShutdownType : uint
  {
    Normal = 0,
    Abnormal = 1,
    AbnormalTemp = 2
  }
}
