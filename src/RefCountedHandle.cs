using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

/// <summary>
/// A four-byte native wrapper that forwards assignment to AssignHandle and disposal to DestroyHandle.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
internal struct RefCountedHandle
{
	[SpecialName]
	public unsafe static void AssignFrom(RefCountedHandle* target, RefCountedHandle* source)
	{
		Module1.AssignHandle(target, source);
	}

	[SpecialName]
	public unsafe static void Dispose(RefCountedHandle* handle)
	{
		Module1.DestroyHandle(handle);
	}
}
