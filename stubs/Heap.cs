// Stands in for the C runtime heap (malloc/free behind operator new/delete) and memcpy_s. One region is
// mapped below 2 GiB so that every block address fits in the module's 32-bit pointer fields.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	private const uint HeapRegionSize = 64u << 20;

	private static readonly object heapLock = new object();

	private static byte* heapStart;

	private static uint heapUsed;

	/// <summary>Offsets of freed blocks by their rounded size; a block of the same size is handed out again.</summary>
	private static readonly Dictionary<uint, Stack<uint>> freeBlocks = new Dictionary<uint, Stack<uint>>();

	[DllImport("libc", EntryPoint = "mmap")]
	private static extern nint MapMemory(nint address, nuint length, int protection, int flags, int fd, nint offset);

	[DllImport("libc", EntryPoint = "munmap")]
	private static extern int UnmapMemory(nint address, nuint length);

	/// <summary>
	/// Maps the region read/write, private and anonymous, at the first free hint from 0x10000000 up, never
	/// over an existing mapping, and so that it ends below 2 GiB.
	/// </summary>
	private static byte* MapHeapRegion()
	{
		for (long hint = 0x10000000; hint + HeapRegionSize <= 0x80000000L; hint += HeapRegionSize)
		{
			nint mapped = MapMemory((nint)hint, HeapRegionSize, 0x1 | 0x2, 0x2 | 0x20 | 0x100000, -1, 0);
			if (mapped == (nint)hint)
			{
				return (byte*)mapped;
			}
			if (mapped != -1)
			{
				UnmapMemory(mapped, HeapRegionSize);
			}
		}
		throw new OutOfMemoryException("No free address range below 2 GiB for the native heap.");
	}

	/// <summary>
	/// malloc: a zero-filled, 8-byte aligned block of at least size bytes (8 for 0); null when the region is
	/// full. The 8 bytes before a block hold its rounded size.
	/// </summary>
	internal static void* Allocate(uint size)
	{
		ulong rounded = size == 0u ? 8ul : ((ulong)size + 7ul) & ~7ul;
		lock (heapLock)
		{
			if (heapStart == null)
			{
				heapStart = MapHeapRegion();
			}
			byte* block;
			if (freeBlocks.TryGetValue((uint)rounded, out Stack<uint> stack) && stack.Count != 0)
			{
				block = heapStart + stack.Pop();
				for (uint i = 0u; i < rounded; i += 8u)
				{
					*(long*)(block + i) = 0L;
				}
				return block;
			}
			if (heapUsed + 8ul + rounded > HeapRegionSize)
			{
				return null;
			}
			block = heapStart + heapUsed + 8;
			*(uint*)(block - 8) = (uint)rounded;
			heapUsed += 8u + (uint)rounded;
			return block;
		}
	}

	/// <summary>free: returns the block to the heap; null does nothing.</summary>
	internal static void FreeRaw(void* block)
	{
		if (block == null)
		{
			return;
		}
		lock (heapLock)
		{
			uint rounded = *(uint*)((byte*)block - 8);
			if (!freeBlocks.TryGetValue(rounded, out Stack<uint> stack))
			{
				stack = new Stack<uint>();
				freeBlocks.Add(rounded, stack);
			}
			stack.Push((uint)((byte*)block - heapStart));
		}
	}

	/// <summary>
	/// memcpy_s: copies count bytes. A null destination, a null source or count greater than dstSize is an
	/// invalid parameter; in the last two cases the destination is zero-filled first.
	/// </summary>
	internal static void CopyMemoryChecked(void* dst, uint dstSize, void* src, uint count)
	{
		if (count == 0u)
		{
			return;
		}
		if (dst == null)
		{
			ThrowInvalidState();
		}
		if (src == null || count > dstSize)
		{
			for (uint i = 0u; i < dstSize; i++)
			{
				((byte*)dst)[i] = 0;
			}
			ThrowInvalidState();
		}
		Buffer.MemoryCopy(src, dst, dstSize, count);
	}
}
