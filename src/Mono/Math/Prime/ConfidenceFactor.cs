/*
 * Six ordered confidence levels for prime testing, from ExtraLow (0) up to Provable (5).
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Mono.Math;

namespace Mono.Math.Prime
{
  public enum ConfidenceFactor
  {
    ExtraLow,
    Low,
    Medium,
    High,
    ExtraHigh,
    Provable
  }
}
