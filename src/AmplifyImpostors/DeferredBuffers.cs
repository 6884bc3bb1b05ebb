/*
 * Buffer bit flags; powers of two combine with bitwise OR.
 */
using System;

namespace AmplifyImpostors
{
	[Flags]
	public enum DeferredBuffers
	{
		AlbedoAlpha = 1,
		SpecularSmoothness = 2,
		NormalDepth = 4,
		EmissionOcclusion = 8,
	}
}
