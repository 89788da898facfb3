/*
 * Pairs a hash code with a Next integer in an internal struct.
 */
using System;

namespace LostPolygon.SwiftShadows.Internal
{
	internal struct Link
	{
		public int HashCode;
		public int Next;
	}
}
