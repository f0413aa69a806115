using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One object of the session (136 bytes): +32 window, +84 name, +88 kind, +92 context GC ref,
/// +96 item buffer (ints), +100 names GC ref, +108 item count, +112 index, +116 flag, +120 mode,
/// +124 range start, +128 range end, +132 updating.
/// </summary>
internal partial class Module1
{
	/// <summary>
	/// The block comes zero-filled from the heap. AllocContextRef and AllocNamesRef write 8 bytes, so
	/// they also zero +96 and +104; nothing is stored there before them.
	/// </summary>
	internal unsafe static NativeGcHandleHolder* CreateHolder(RefCountedHandle* name, int kind)
	{
		NativeGcHandleHolder* holder = (NativeGcHandleHolder*)AllocateMemory(136u);
		Dictionary<uint, MessageHandler> messageMap = new Dictionary<uint, MessageHandler>();
		messageMap.Add(33806u, (owner, wParam, lParam) => RaiseHolderEvent((NativeGcHandleHolder*)owner, wParam, lParam));
		messageMap.Add(33807u, (owner, wParam, lParam) => ReleaseHandles((NativeGcHandleHolder*)owner, wParam, lParam));
		*(int*)((byte*)holder + 32) = (int)CreateMessageWindow(holder, messageMap);
		InitHandle((RefCountedHandle*)((byte*)holder + 84));
		AssignHandle((RefCountedHandle*)((byte*)holder + 84), name);
		*(int*)((byte*)holder + 88) = kind;
		AllocContextRef((NativeContextRef*)((byte*)holder + 92));
		AllocNamesRef((NativeNamesRef*)((byte*)holder + 100));
		return holder;
	}

	/// <summary>
	/// Frees the buffer (ReleaseHandles), both GC refs, the name, the window and the block.
	/// </summary>
	internal unsafe static void ReleaseHolder(NativeGcHandleHolder* holder)
	{
		ReleaseHandles(holder, 0u, 0);
		FreeContextRef((NativeContextRef*)((byte*)holder + 92));
		FreeNamesRef((NativeNamesRef*)((byte*)holder + 100));
		DestroyHandle((RefCountedHandle*)((byte*)holder + 84));
		DestroyWindow((ActiveWindow*)*(int*)((byte*)holder + 32));
		DeleteObject(holder);
	}

	internal unsafe static int GetHolderKind(NativeGcHandleHolder* holder)
	{
		return *(int*)((byte*)holder + 88);
	}

	internal unsafe static int GetHolderCount(NativeGcHandleHolder* holder)
	{
		return *(int*)((byte*)holder + 108);
	}

	internal unsafe static int GetHolderIndex(NativeGcHandleHolder* holder)
	{
		return *(int*)((byte*)holder + 112);
	}

	internal unsafe static void SetHolderIndex(NativeGcHandleHolder* holder, int value)
	{
		*(int*)((byte*)holder + 112) = value;
	}

	internal unsafe static void SetHolderFlag(NativeGcHandleHolder* holder, int value)
	{
		*(int*)((byte*)holder + 116) = value;
	}

	internal unsafe static void SetHolderMode(NativeGcHandleHolder* holder, int mode)
	{
		*(int*)((byte*)holder + 120) = mode;
	}

	internal unsafe static void SetHolderRange(NativeGcHandleHolder* holder, int start, int end)
	{
		*(int*)((byte*)holder + 124) = start;
		*(int*)((byte*)holder + 128) = end;
	}

	internal unsafe static int GetHolderLength(NativeGcHandleHolder* holder)
	{
		return *(int*)((byte*)holder + 128) - *(int*)((byte*)holder + 124);
	}

	/// <summary>
	/// The bytes of the item buffer: four per item.
	/// </summary>
	internal unsafe static ulong GetHolderSize(NativeGcHandleHolder* holder)
	{
		return (ulong)*(int*)((byte*)holder + 108) * 4uL;
	}

	/// <summary>
	/// Both lists hold ints in ascending order. The buffer becomes their ascending merge and the
	/// old buffer is freed. Returns the new count.
	/// </summary>
	internal unsafe static int MergeHolderItems(NativeGcHandleHolder* holder, ArrayList first, ArrayList second)
	{
		int count = first.Count + second.Count;
		int* items = (int*)AllocateMemory((uint)count * 4u);
		int i = 0;
		int j = 0;
		for (int k = 0; k < count; k++)
		{
			if (j >= second.Count || (i < first.Count && (int)first[i] <= (int)second[j]))
			{
				items[k] = (int)first[i++];
			}
			else
			{
				items[k] = (int)second[j++];
			}
		}
		FreeMemory((void*)*(int*)((byte*)holder + 96));
		*(int*)((byte*)holder + 96) = (int)items;
		*(int*)((byte*)holder + 108) = count;
		return count;
	}

	/// <summary>
	/// 1 when 0 &lt;= start &lt;= index &lt; end &lt;= count, else 0.
	/// </summary>
	internal unsafe static int ValidateHolder(NativeGcHandleHolder* holder)
	{
		int start = *(int*)((byte*)holder + 124);
		int end = *(int*)((byte*)holder + 128);
		int index = *(int*)((byte*)holder + 112);
		if (0 <= start && start <= index && index < end && end <= *(int*)((byte*)holder + 108))
		{
			return 1;
		}
		return 0;
	}

	internal unsafe static void BeginHolderUpdate(NativeGcHandleHolder* holder)
	{
		*(int*)((byte*)holder + 132) = 1;
	}

	/// <summary>
	/// Ends an update begun by BeginHolderUpdate and notifies Flushed; does nothing otherwise.
	/// </summary>
	internal unsafe static void FlushHolderUpdate(NativeGcHandleHolder* holder)
	{
		if (*(int*)((byte*)holder + 132) != 0)
		{
			*(int*)((byte*)holder + 132) = 0;
			NotifyHolderChanged(holder, (int)ContextEventCode.Flushed);
		}
	}

	/// <summary>
	/// Clears index and count, then posts the update that leaves an empty context.
	/// </summary>
	internal unsafe static void ResetHolder(NativeGcHandleHolder* holder)
	{
		*(int*)((byte*)holder + 112) = 0;
		*(int*)((byte*)holder + 108) = 0;
		PostHolderUpdate(holder, 1);
	}

	internal unsafe static void FillHolderSnapshot(NativeGcHandleHolder* holder, ObjectSnapshot snapshot)
	{
		snapshot.Name = new string(GetStorageText((StringStorage*)((byte*)holder + 84)));
		snapshot.Kind = *(int*)((byte*)holder + 88);
		snapshot.Count = *(int*)((byte*)holder + 108);
		snapshot.Index = *(int*)((byte*)holder + 112);
		snapshot.Flag = *(int*)((byte*)holder + 116);
		snapshot.Mode = *(int*)((byte*)holder + 120);
		snapshot.RangeStart = *(int*)((byte*)holder + 124);
		snapshot.RangeEnd = *(int*)((byte*)holder + 128);
	}
}
