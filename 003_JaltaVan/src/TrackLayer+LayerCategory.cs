/*
 * Makes LayerCategory a global alias for TrackLayer's flag enum of layer kinds; each value is a
 * distinct single bit, so categories combine with bitwise OR.
 */
global using LayerCategory = TrackLayer.LayerCategory;
using System;

public partial class TrackLayer
{
	[Flags]
	public enum LayerCategory
	{
		StaticObstacles = 1,
		Grind = 2,
		DynamicObstacles = 4,
		SetPiece = 8,
		Chicanes = 0x10,
		TrackSpacer = 0x10000,
		ManuallyAdded = 0x40000,
		Tutorial = 0x80000,
		StartingTrack = 0x100000,
		RequiresBendLeft = 0x200000,
		RequiresBendRight = 0x400000,
		Beginner = 0x800000
	}
}
