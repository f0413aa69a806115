using System.Runtime.CompilerServices;
using Microsoft.VisualC;

/// <summary>
/// Assignment forwards to Module1.AssignAllocator with the target first.
/// </summary>
[NativeCppClass]
[MiscellaneousBits(64)]
[DebugInfoInPDB]
internal struct AssignableBlock
{
	[SpecialName]
	public unsafe static void AssignFrom(AssignableBlock* target, AssignableBlock* source)
	{
		Module1.AssignAllocator((HolderSlotAllocator*)target, (HolderSlotAllocator*)source);
	}
}
