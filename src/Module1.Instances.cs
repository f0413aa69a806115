using System.Diagnostics;
using System.Threading;

internal partial class Module1
{
	internal static int djp;
	internal static int djc;
	internal static int shortLimit;
	internal static int longLimit;

	private static readonly object moduleLock = new object();

	private static int defaultTypeTag;
	private static int fallbackTypeTag;
	private static int adTypeTag;
	private static int crmDescriptor;
	private static int b18Descriptor;
	private static int dxoDescriptor;
	private static int contextBlockDescriptor;
	private static int flagsADescriptor;
	private static int bpmDescriptor;

	internal static unsafe NativeTypeTag* GetDefaultTypeTagCore()
	{
		return (NativeTypeTag*)GetStaticBlock(ref defaultTypeTag, (uint)sizeof(NativeTypeTag));
	}

	internal static unsafe NativeTypeTag* GetFallbackTypeTagCore()
	{
		return (NativeTypeTag*)GetStaticBlock(ref fallbackTypeTag, (uint)sizeof(NativeTypeTag));
	}

	internal static unsafe NativeTypeTag* GetAdTypeTagCore()
	{
		return (NativeTypeTag*)GetStaticBlock(ref adTypeTag, (uint)sizeof(NativeTypeTag));
	}

	internal static unsafe NativeTypeDescriptor* GetCrmDescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref crmDescriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	internal static unsafe NativeTypeDescriptor* GetB18DescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref b18Descriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	internal static unsafe NativeTypeDescriptor* GetDxoDescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref dxoDescriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	internal static unsafe NativeTypeDescriptor* GetContextBlockDescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref contextBlockDescriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	internal static unsafe NativeTypeDescriptor* GetFlagsADescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref flagsADescriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	internal static unsafe NativeTypeDescriptor* GetBpmDescriptorCore()
	{
		return (NativeTypeDescriptor*)GetStaticBlock(ref bpmDescriptor, (uint)sizeof(NativeTypeDescriptor));
	}

	/// <summary>
	/// The module keeps no shared character buffer, so this is null and GetOrAllocateCharBuffer makes one.
	/// </summary>
	internal static unsafe char* GetSharedCharBuffer()
	{
		return null;
	}

	internal static unsafe int GetE6kValue(e6k* value)
	{
		return *(int*)value;
	}

	/// <summary>
	/// Stores value at index, growing the array (base at +4, count at +8, capacity at +12) to index + 1
	/// elements when index is past the end; elements added in between are zero.
	/// </summary>
	internal static unsafe void SetWordArrayElementAtGrow(NativeWordArray* array, int index, ushort value)
	{
		int count = *(int*)((byte*)array + 8);
		if (index >= count)
		{
			if (index >= *(int*)((byte*)array + 12))
			{
				uint bytes = (uint)(index + 1) * 2u;
				void* storage = AllocateMemory(bytes);
				if (count > 0)
				{
					CopyMemoryChecked(storage, bytes, (void*)*(int*)((byte*)array + 4), (uint)count * 2u);
				}
				FreeMemory((void*)*(int*)((byte*)array + 4));
				*(int*)((byte*)array + 4) = (int)storage;
				*(int*)((byte*)array + 12) = index + 1;
			}
			for (int i = count; i < index; i++)
			{
				*(ushort*)(i * 2 + *(int*)((byte*)array + 4)) = 0;
			}
			*(int*)((byte*)array + 8) = index + 1;
		}
		*(ushort*)(index * 2 + *(int*)((byte*)array + 4)) = value;
	}

	/// <summary>
	/// Takes the module lock, waiting at most timeout milliseconds; 1 when it is held, else 0.
	/// </summary>
	internal static int TryEnterModuleLock(int timeout)
	{
		return Monitor.TryEnter(moduleLock, timeout) ? 1 : 0;
	}

	internal static void LeaveModuleLock()
	{
		Monitor.Exit(moduleLock);
	}

	// The flags object keeps two item arrays, pointed at by the words at +108 and +112; like NativeWordArray, an array
	// has its base at +4 and its count at +8.

	internal static unsafe int GetItemCount(int items)
	{
		return *(int*)(items + 8);
	}

	internal static unsafe int ReadItemSize(int sizeField)
	{
		return *(int*)sizeField;
	}

	/// <summary>
	/// 0 for a non-empty array, -1 for an empty one.
	/// </summary>
	internal static unsafe int GetFirstItemIndex(int items)
	{
		return *(int*)(items + 8) != 0 ? 0 : -1;
	}

	/// <summary>
	/// The count less one, so -1 for an empty array.
	/// </summary>
	internal static unsafe int GetLastItemIndex(int items)
	{
		return *(int*)(items + 8) - 1;
	}

	/// <summary>
	/// Empties the held items, the array at +112.
	/// </summary>
	internal static unsafe void ClearHeldItems(NativeFlagsA* flags)
	{
		*(int*)(*(int*)((byte*)flags + 112) + 8) = 0;
	}

	/// <summary>
	/// The flags object seen as its NativeFlagsB side, which has its window at +32 as well.
	/// </summary>
	internal static unsafe NativeFlagsB* GetFlagsOwner(NativeFlagsA* flags)
	{
		return (NativeFlagsB*)flags;
	}

	internal static int HasLimitFlags(int flags)
	{
		return flags != 0 ? 1 : 0;
	}

	/// <summary>
	/// The short limit at +164 of the flags object, or fallback when it is 0.
	/// </summary>
	internal static unsafe uint GetShortLimit(int flags, uint fallback)
	{
		uint value = *(uint*)(flags + 164);
		return value != 0u ? value : fallback;
	}

	/// <summary>
	/// The long limit at +172 of the flags object, or fallback when it is 0.
	/// </summary>
	internal static unsafe uint GetLongLimit(int flags, uint fallback)
	{
		uint value = *(uint*)(flags + 172);
		return value != 0u ? value : fallback;
	}

	/// <summary>
	/// Takes the lock at +28, the one SetCckField24 writes under.
	/// </summary>
	internal static unsafe void LockCck(cck* target)
	{
		AcquireLock((NativeLock*)((byte*)target + 28));
	}

	internal static unsafe void UnlockCck(cck* target)
	{
		ReleaseLock((NativeLock*)((byte*)target + 28));
	}

	/// <summary>
	/// Empties the status: its type word at +0 becomes 0.
	/// </summary>
	internal static unsafe void ClearVariant(NativeVariant* status)
	{
		*(short*)status = 0;
	}

	/// <summary>
	/// Three handles at +4, +8 and +12.
	/// </summary>
	internal static unsafe void CopyTriple(fje* target, fje* source)
	{
		AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
	}

	internal static unsafe int TriplesEqual(fje* left, fje* right)
	{
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 12), GetStorageText((StringStorage*)((byte*)right + 12))) == 0)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// An entry for the buffer: a heap word holding its address; null when the heap is full.
	/// </summary>
	internal static unsafe cj** CreateDeviceEntry(fdf* device, byte* buffer)
	{
		cj** entry = (cj**)AllocateMemory(4u);
		if (entry != null)
		{
			*(int*)entry = (int)buffer;
		}
		return entry;
	}

	/// <summary>
	/// The field takes the entry; the entry it held before is freed.
	/// </summary>
	internal static unsafe void StoreDeviceEntry(cj** entry, cj** field)
	{
		FreeMemory((void*)*(int*)field);
		*(int*)field = (int)entry;
	}

	/// <summary>
	/// Frees the device's entry at +1408 and clears the field.
	/// </summary>
	internal static unsafe void ReleaseDeviceEntry(fdf* device)
	{
		FreeMemory((void*)*(int*)((byte*)device + 1408));
		*(int*)((byte*)device + 1408) = 0;
	}

	internal static void ReportMissingDevice()
	{
		Trace.WriteLine("ReleaseDevice: no device");
	}

	/// <summary>
	/// Writes the message as one trace line, with the level as its category.
	/// </summary>
	internal static unsafe void WriteLogMessage(LogLevel level, int category, sbyte* message)
	{
		Trace.WriteLine(new string(message), level.ToString());
	}
}
