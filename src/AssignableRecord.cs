using System.Runtime.CompilerServices;
using Microsoft.VisualC;

/// <summary>
/// Assignment forwards to Module1.AssignAllocator with the target first.
/// </summary>
[MiscellaneousBits(64)]
[NativeCppClass]
[DebugInfoInPDB]
internal struct AssignableRecord
{
	[SpecialName]
	public unsafe static void AssignFrom(AssignableRecord* target, AssignableRecord* source)
	{
		Module1.AssignAllocator((HolderSlotAllocator*)target, (HolderSlotAllocator*)source);
	}
}
