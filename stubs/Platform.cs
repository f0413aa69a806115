// Stands in for two MFC members that no other stand-in covers: CArray::SetSize on the module's lists of 8-byte
// items, and the CArchive constructor that binds an archive to its CFile (a file's bytes are a MemoryStream kept
// per file address, bound to the archive with AttachArchiveStream).
using System;
using System.Collections.Generic;
using System.IO;

internal unsafe partial class Module1
{
	private static readonly Dictionary<IntPtr, Stream> fileStreams = new Dictionary<IntPtr, Stream>();

	/// <summary>CArchive(CFile*): the archive reads and writes the file's bytes.</summary>
	internal static void AttachStreamFile(NativeStreamState* stream, NativeFileHandle* file)
	{
		if (!fileStreams.TryGetValue((IntPtr)file, out Stream bytes))
		{
			bytes = new MemoryStream();
			fileStreams.Add((IntPtr)file, bytes);
		}
		AttachArchiveStream(stream, bytes);
	}

	/// <summary>
	/// CArray::SetSize for a list of 8-byte items (items +4, count +8, capacity +12): 0 frees the items, a count
	/// above the capacity moves them to a new block, and items added come zeroed. The lists keep no grow-by step.
	/// </summary>
	internal static void ResizeList(List* list, int count, int growBy)
	{
		int items = *(int*)((byte*)list + 4);
		int size = *(int*)((byte*)list + 8);
		if (count == 0)
		{
			FreeRaw((void*)items);
			*(int*)((byte*)list + 4) = 0;
			*(int*)((byte*)list + 12) = 0;
		}
		else if (count > *(int*)((byte*)list + 12))
		{
			byte* moved = (byte*)Allocate((uint)count * 8u);
			Buffer.MemoryCopy((void*)items, moved, count * 8L, size * 8L);
			FreeRaw((void*)items);
			*(int*)((byte*)list + 4) = (int)moved;
			*(int*)((byte*)list + 12) = count;
		}
		else
		{
			for (int index = size; index < count; index++)
			{
				*(long*)(items + index * 8) = 0L;
			}
		}
		*(int*)((byte*)list + 8) = count;
	}
}
