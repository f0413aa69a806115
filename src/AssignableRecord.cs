using System.Runtime.CompilerServices;
using Microsoft.VisualC;

/// <summary>
/// Assignment forwards to Module1.AssignIterator with the target first.
/// </summary>
[MiscellaneousBits(64)]
[NativeCppClass]
[DebugInfoInPDB]
internal struct AssignableRecord
{
	[SpecialName]
	public unsafe static void AssignFrom(AssignableRecord* target, AssignableRecord* source)
	{
		Module1.AssignIterator((HolderSlotAllocator*)target, (HolderSlotAllocator*)source);
	}
}
