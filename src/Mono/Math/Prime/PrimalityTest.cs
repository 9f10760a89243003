/*
 * Signature of a test that decides whether a BigInteger is prime at a given confidence level.
 */
using System;
using System.Runtime.CompilerServices;
using Mono.Math;

namespace Mono.Math.Prime
{
	public delegate bool PrimalityTest(BigInteger bi, ConfidenceFactor confidence);
}
