/*
 * Provides 32-bit, pointer-level helpers over native memory. The central structure is a table of
 * 4-byte slots: the owner word sits at +0, the allocator at +8, and the begin, end and
 * capacity-end pointers at +12, +16 and +20. AllocateBuffer fills the table and ClearAndFree
 * empties it. Iterators pair an owner word with a position, and every compare or distance first
 * checks that both iterators share the same nonzero owner. Further helpers fill and block-copy
 * slot ranges, read GCHandle targets, keep interlocked reference counts, guard COM-style pointers
 * with ThrowHResult, and update the shared shortLimit and longLimit fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The result takes the table's owner word and its end position; when begin lies past end, ThrowInvalidState
	/// is called before the result is filled.
	/// </summary>
	internal static unsafe NativeRegionRef* GetTableEnd(NativeRegionTable* table, NativeRegionRef* result)
	{
		// End is read from +16 and compared, unsigned, with begin at +12. An end below begin
		// reaches ThrowInvalidState. The result's first word is zeroed before the check.
		NativeGcHandleHolder** last = (NativeGcHandleHolder**)*(int*)((byte*)table + 16);
		*(int*)result = 0;
		if (!((uint)*(int*)((byte*)table + 12) <= (uint)last))
		{
			ThrowInvalidState();
		}
		*(int*)result = *(int*)table;
		*(int*)((byte*)result + 4) = (int)last;
		return result;
	}

	internal static unsafe uint GetElementCount(NativeRegionTable* table)
	{
		// The byte distance from begin to end, shifted right by 2, gives the slot count. Begin
		// 0x1000 and end 0x100C give 3. An unallocated table, with both pointers zero, gives 0.
		return (uint)(*(int*)((byte*)table + 16) - *(int*)((byte*)table + 12) >> 2);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSamePosition(RegionIterator* left, RegionIterator* right)
	{
		// An iterator's first word is its owner and its second word is its position. Positions are
		// compared only after both iterators are shown to carry the same nonzero owner.
		uint owner = (uint)*(int*)left;
		int hasOwner;
		if (owner == 0u)
		{
			hasOwner = 0;
		}
		else
		{
			hasOwner = 1;
		}
		if (hasOwner == 0 || (int)owner != *(int*)right)
		{
			ThrowInvalidState();
		}
		// Once the owners match, only the two position words are compared.
		return *(int*)((byte*)left + 4) == *(int*)((byte*)right + 4);
	}

	internal static unsafe void ReleaseHolderObjectRef(HolderObjectRef* reference)
	{
		// The reference's first word is the 4-byte block that AllocateHolderObjectRef set there,
		// and that block goes to FreeMemory.
		FreeMemory((void*)*(int*)reference);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSameText(RefCountedHandle* left, RefCountedHandle* right)
	{
		// The right handle's storage text is fetched and compared against the left handle. A
		// CompareText result of 0 means equal.
		return CompareText(left, GetStorageText((StringStorage*)right)) == 0;
	}

	internal static unsafe uint GetCapacity(NativeRegionTable* table)
	{
		// Capacity is the capacity end at +20 minus begin, in 4-byte slots, so a 64-byte buffer
		// gives 16. A zero begin means nothing is allocated, and 0 is returned without reading
		// +20.
		uint first = (uint)*(int*)((byte*)table + 12);
		int capacity;
		if (first == 0u)
		{
			capacity = 0;
		}
		else
		{
			capacity = *(int*)((byte*)table + 20) - (int)first >> 2;
		}
		return (uint)capacity;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AllocateBuffer(NativeRegionTable* table, uint count)
	{
		*(int*)((byte*)table + 12) = 0;
		*(int*)((byte*)table + 16) = 0;
		*(int*)((byte*)table + 20) = 0;
		// All three pointers are zeroed before this check, so a zero count leaves an empty table
		// and returns false.
		if (count == 0u)
		{
			return false;
		}
		// 1073741823 is 2^30 - 1, the largest count whose byte size, count * 4 = 0xFFFFFFFC, still
		// fits in 32 bits. GetMaxSize and GetMaxAllocation return the same limit.
		if (1073741823u < count)
		{
			ThrowLengthError();
		}
		// Slots come from the allocator at +8. Begin and end both start at the storage, so the
		// table holds no elements yet, while +20 marks the capacity. For a count of 10, the
		// capacity end is storage + 40.
		NativeGcHandleHolder** storage = (NativeGcHandleHolder**)AllocateSlots((AllocatorBase*)((byte*)table + 8), count);
		*(int*)((byte*)table + 12) = (int)storage;
		*(int*)((byte*)table + 16) = (int)storage;
		*(int*)((byte*)table + 20) = (int)((byte*)storage + count * 4u);
		return true;
	}

	internal static unsafe void NoOpAssignRange(NativeRegionTable* table, NativeGcHandleHolder** first, NativeGcHandleHolder** last)
	{
	}

	internal static unsafe void ClearAndFree(NativeRegionTable* table)
	{
		// Storage is handed to FreeMemory only when begin is set, and all three slots are then zeroed, so a
		// second call skips FreeMemory.
		uint first = (uint)*(int*)((byte*)table + 12);
		if (first != 0u)
		{
			FreeMemory((void*)first);
		}
		*(int*)((byte*)table + 12) = 0;
		*(int*)((byte*)table + 16) = 0;
		*(int*)((byte*)table + 20) = 0;
	}

	/// <summary>
	/// Copies the single word at value into count consecutive slots. The result is destination +
	/// count * 4 whether or not the loop runs, so a count of 3 at 0x2000 returns 0x200C.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** FillCopyRange(NativeRegionTable* table, NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value)
	{
		uint remaining = count;
		NativeGcHandleHolder** cursor = destination;
		// The do-while body runs at least once, so this check is what keeps a zero count from
		// writing a slot.
		if (0u < count)
		{
			do
			{
				*(int*)cursor = *(int*)value;
				remaining--;
				cursor = (NativeGcHandleHolder**)((byte*)cursor + 4);
			}
			while (remaining > 0u);
		}
		return (NativeGcHandleHolder**)((byte*)destination + count * 4u);
	}

	internal static unsafe HolderObjectRef* AllocateHolderObjectRef(HolderObjectRef* reference, HolderSlotAllocator* allocator)
	{
		// A 4-byte block is allocated and its word is set to the address of reference itself. The
		// reference's first word then points to that block, so the two point at each other. A null
		// allocation leaves the reference holding null.
		void* block = AllocateMemory(4u);
		SlotPointer* created;
		bool done = false;
		try
		{
			if (block != null)
			{
				*(int*)block = (int)reference;
				created = (SlotPointer*)block;
			}
			else
			{
				created = null;
			}
			done = true;
		}
		finally
		{
			// done becomes true only when the try body finishes, so PlacementDelete runs only if
			// that body exits by exception.
			if (!done)
			{
				PlacementDelete(block, block);
			}
		}
		*(int*)reference = (int)created;
		return reference;
	}

	internal static unsafe void ReleaseHolderObjectHandle(HolderObjectHandle* handle)
	{
		FreeMemory((void*)*(int*)handle);
	}

	internal static unsafe HolderSlotAllocator* PassThroughAllocator(HolderSlotAllocator* iterator)
	{
		return iterator;
	}

	[SpecialName]
	internal static unsafe HolderSlotAllocator* AssignAllocator(HolderSlotAllocator* target, HolderSlotAllocator* source)
	{
		// Returns target; nothing is copied from source.
		return target;
	}

	internal static unsafe NativeRegionRef* InitIteratorRange(NativeRegionRef* result, NativeGcHandleHolder** position, AllocatorState* state)
	{
		*(int*)result = 0;
		// The position must lie between the owner's begin and end, inclusive; a null owner or an
		// out-of-range position reaches ThrowInvalidState.
		if (state == null || (uint)*(int*)((byte*)state + 12) > (uint)position || !((uint)position <= (uint)*(int*)((byte*)state + 16)))
		{
			ThrowInvalidState();
		}
		*(int*)result = *(int*)state;
		*(int*)((byte*)result + 4) = (int)position;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSamePositionChecked(RegionIterator* left, RegionIterator* right)
	{
		// Performs the same owner check as IsSamePosition, then compares the position words
		// directly.
		uint owner = (uint)*(int*)left;
		int hasOwner;
		if (owner == 0u)
		{
			hasOwner = 0;
		}
		else
		{
			hasOwner = 1;
		}
		if (hasOwner == 0 || (int)owner != *(int*)right)
		{
			ThrowInvalidState();
		}
		return *(int*)((byte*)left + 4) == *(int*)((byte*)right + 4);
	}

	internal static unsafe uint GetMaxSize(NativeRegionTable* table)
	{
		return 1073741823u;
	}

	internal static unsafe HolderObjectHandle* AllocateHolderObjectHandle(HolderObjectHandle* handle, HolderSlotAllocator* allocator)
	{
		void* block = AllocateMemory(4u);
		SlotPointer* created;
		bool done = false;
		try
		{
			if (block != null)
			{
				*(int*)block = (int)handle;
				created = (SlotPointer*)block;
			}
			else
			{
				created = null;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				PlacementDelete(block, block);
			}
		}
		*(int*)handle = (int)created;
		return handle;
	}

	internal static unsafe void DeallocateBlock(HolderSlotAllocator* allocator, NativeGcHandleHolder** block, uint count)
	{
		FreeMemory(block);
	}

	internal static unsafe void DeallocateRaw(ChunkRef* chunk, SlotPointer* block, uint count)
	{
		FreeMemory(block);
	}

	internal static unsafe RegionIterator* InitRegionIterator(RegionIterator* result, NativeGcHandleHolder** position, AllocatorState* state)
	{
		*(int*)result = 0;
		// Uses the same bounds rule as InitIteratorRange: the position must lie from +12 to +16 of
		// the state, inclusive, so the one-past-end position is accepted.
		if (state == null || (uint)*(int*)((byte*)state + 12) > (uint)position || !((uint)position <= (uint)*(int*)((byte*)state + 16)))
		{
			ThrowInvalidState();
		}
		*(int*)result = *(int*)state;
		*(int*)((byte*)result + 4) = (int)position;
		return result;
	}

	/// <summary>
	/// Both sides must share the same nonzero owner or ThrowInvalidState is called. The result is in slots, so
	/// positions 8 bytes apart give 2.
	/// </summary>
	internal static unsafe int GetDistance(RegionIterator* left, RegionIterator* right)
	{
		uint owner = (uint)*(int*)left;
		int hasOwner;
		if (owner == 0u)
		{
			hasOwner = 0;
		}
		else
		{
			hasOwner = 1;
		}
		if (hasOwner == 0 || (int)owner != *(int*)right)
		{
			ThrowInvalidState();
		}
		// The byte addresses are subtracted first and then shifted arithmetically, so a left
		// position before the right one gives a negative count; -12 bytes gives -3.
		return *(int*)((byte*)left + 4) - *(int*)((byte*)right + 4) >> 2;
	}

	internal static unsafe csy* InitZeroCsy(csy* value)
	{
		*(int*)value = 0;
		return value;
	}

	internal static unsafe dpa* InitZeroDpa(dpa* value)
	{
		*(int*)value = 0;
		return value;
	}

	internal static unsafe uint GetMaxAllocation(HolderSlotAllocator* allocator)
	{
		return 1073741823u;
	}

	internal static unsafe NativeRegionRef* AdvanceRegionRef(NativeRegionRef* range, int offset)
	{
		// AdvanceRange moves the range in place, and the same pointer is returned.
		AdvanceRange((VectorRange*)range, offset);
		return range;
	}

	internal static unsafe NativeGcHandleHolder** UninitCopy(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination)
	{
		// The slot count comes from the byte distance, and the size to copy is count * 4, so any
		// remainder below 4 bytes is dropped. The destination end is returned even when nothing is
		// copied.
		int count = (int)(((byte*)last - (byte*)first) >> 2);
		int bytes = count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0)
		{
			// All slots go in a single block copy. CopyMemoryChecked receives the same byte size
			// as both the destination capacity and the source length.
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	internal static unsafe void NoOpDestroyRange(NativeGcHandleHolder** first, NativeGcHandleHolder** last, HolderSlotAllocator* allocator)
	{
	}

	/// <summary>
	/// Uses the same fill loop as FillCopyRange but returns nothing.
	/// </summary>
	internal static unsafe void FillNTimes(NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value, HolderSlotAllocator* allocator)
	{
		uint remaining = count;
		NativeGcHandleHolder** cursor = destination;
		if (0u < count)
		{
			do
			{
				*(int*)cursor = *(int*)value;
				remaining--;
				cursor = (NativeGcHandleHolder**)((byte*)cursor + 4);
			}
			while (remaining > 0u);
		}
	}

	internal static unsafe NativeGcHandleHolder** UninitCopyForward(NativeRegionTable* table, NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination)
	{
		// Performs the same block copy as UninitCopy, with the count held as unsigned.
		uint count = (uint)(((byte*)last - (byte*)first) >> 2);
		int bytes = (int)count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0u)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	/// <summary>
	/// Fills [first, last) by stepping a cursor 4 bytes at a time until it equals last. last must
	/// therefore be first plus a multiple of 4, or the cursor never meets it.
	/// </summary>
	internal static unsafe void FillRangeForward(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** value)
	{
		NativeGcHandleHolder** cursor = first;
		if (first != last)
		{
			do
			{
				*(int*)cursor = *(int*)value;
				cursor = (NativeGcHandleHolder**)((byte*)cursor + 4);
			}
			while (cursor != last);
		}
	}

	/// <summary>
	/// The copied block is placed so that it ends at destinationEnd. For 3 slots and a
	/// destinationEnd of 0x3010, the start is 0x3004, which is also the return value.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** CopyRangeBackward(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destinationEnd)
	{
		int count = (int)(((byte*)last - (byte*)first) >> 2);
		int bytes = count * 4;
		NativeGcHandleHolder** start = (NativeGcHandleHolder**)((byte*)destinationEnd - bytes);
		if (count > 0)
		{
			CopyMemoryChecked(start, (uint)bytes, first, (uint)bytes);
		}
		return start;
	}

	internal static unsafe ChunkRef* PassThroughChunkRef(ChunkRef* chunk, HolderSlotAllocator* allocator)
	{
		return chunk;
	}

	internal static unsafe NativeGcHandleHolder** GetFirstPointer(NativeGcHandleHolder*** pointer)
	{
		// Dereferences once and returns the slot pointer stored at pointer.
		return (NativeGcHandleHolder**)*(int*)pointer;
	}

	internal static unsafe SlotOwner* PassThroughSlotOwner(SlotOwner* owner, NativeGcHandleHolder*** first, NativeGcHandleHolder*** last)
	{
		return owner;
	}

	internal static unsafe SlotCursor MakeEmptySlotCursor(NativeGcHandleHolder*** first, NativeGcHandleHolder*** last)
	{
		// Returns a zeroed SlotCursor; the range arguments are not read.
		return default(SlotCursor);
	}

	/// <summary>
	/// Performs the same block copy as UninitCopy; owner, cursor and tag take no part in it.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** UninitCopyPolicy(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination, SlotOwner owner, SlotCursor cursor, AllocatorTag tag)
	{
		int count = (int)(((byte*)last - (byte*)first) >> 2);
		int bytes = count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	internal static unsafe void NoOpDestroyPolicy(NativeGcHandleHolder** first, NativeGcHandleHolder** last, HolderSlotAllocator* allocator, SlotCursor cursor)
	{
	}

	/// <summary>
	/// Uses the same count-driven fill as FillNTimes; the extra arguments are not read.
	/// </summary>
	internal static unsafe void FillNTimesPolicy(NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value, HolderSlotAllocator* allocator, SlotCursor cursor, AllocatorTag tag)
	{
		uint remaining = count;
		NativeGcHandleHolder** position = destination;
		if (0u < count)
		{
			do
			{
				*(int*)position = *(int*)value;
				remaining--;
				position = (NativeGcHandleHolder**)((byte*)position + 4);
			}
			while (remaining > 0u);
		}
	}

	internal static unsafe NativeGcHandleHolder** UninitCopyAlloc(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination, HolderSlotAllocator* allocator)
	{
		uint count = (uint)(((byte*)last - (byte*)first) >> 2);
		int bytes = (int)count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0u)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	/// <summary>
	/// Performs the same fill as FillRangeForward, but advances the first parameter itself instead
	/// of a separate cursor.
	/// </summary>
	internal static unsafe void FillRange(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** value)
	{
		if (first != last)
		{
			do
			{
				*(int*)first = *(int*)value;
				first = (NativeGcHandleHolder**)((byte*)first + 4);
			}
			while (first != last);
		}
	}

	internal static unsafe SlotCopy MakeEmptySlotCopy(NativeGcHandleHolder*** pointer)
	{
		return default(SlotCopy);
	}

	/// <summary>
	/// Copies to end at destinationEnd, the same as CopyRangeBackward; owner, copy and tag take no
	/// part.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** CopyRangeBackwardWithSlotCopy(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destinationEnd, SlotOwner owner, SlotCopy copy, AllocatorTag tag)
	{
		int count = (int)(((byte*)last - (byte*)first) >> 2);
		int bytes = count * 4;
		NativeGcHandleHolder** start = (NativeGcHandleHolder**)((byte*)destinationEnd - bytes);
		if (count > 0)
		{
			CopyMemoryChecked(start, (uint)bytes, first, (uint)bytes);
		}
		return start;
	}

	internal static unsafe NativeGcHandleHolder** GetPointerWithSlotKey(NativeGcHandleHolder*** pointer, SlotKey key)
	{
		return (NativeGcHandleHolder**)*(int*)pointer;
	}

	internal static unsafe void FillNCopy(NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value)
	{
		NativeGcHandleHolder** cursor;
		uint remaining = count;
		cursor = destination;
		if (0u < count)
		{
			do
			{
				*(int*)cursor = *(int*)value;
				remaining--;
				cursor = (NativeGcHandleHolder**)((byte*)cursor + 4);
			}
			while (remaining > 0u);
		}
	}

	/// <summary>
	/// Performs the same forward block copy as UninitCopyForward; the allocator and policy
	/// arguments are not read.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** UninitCopyForwardWithSlotCopy(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination, HolderSlotAllocator* allocator, SlotCopy copy, AllocatorTag tag)
	{
		uint count = (uint)(((byte*)last - (byte*)first) >> 2);
		int bytes = (int)count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0u)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	/// <summary>
	/// Performs the same end-aligned copy as CopyRangeBackward.
	/// </summary>
	internal static unsafe NativeGcHandleHolder** CopyRangeBackwardWithSlotCursor(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destinationEnd, SlotOwner owner, SlotCursor cursor, AllocatorTag tag)
	{
		int count = (int)(((byte*)last - (byte*)first) >> 2);
		int bytes = count * 4;
		NativeGcHandleHolder** start = (NativeGcHandleHolder**)((byte*)destinationEnd - bytes);
		if (count > 0)
		{
			CopyMemoryChecked(start, (uint)bytes, first, (uint)bytes);
		}
		return start;
	}

	internal static unsafe SlotOwner* PassThroughSlotOwnerPointer(SlotOwner* owner, NativeGcHandleHolder*** pointer)
	{
		return owner;
	}

	internal static unsafe void FillNPolicy(NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value, SlotOwner owner, AllocatorTag tag)
	{
		NativeGcHandleHolder** cursor;
		uint remaining = count;
		cursor = destination;
		if (0u < count)
		{
			do
			{
				*(int*)cursor = *(int*)value;
				remaining--;
				cursor = (NativeGcHandleHolder**)((byte*)cursor + 4);
			}
			while (remaining > 0u);
		}
	}

	internal static unsafe NativeGcHandleHolder** UninitCopyForwardAlloc(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination, HolderSlotAllocator* allocator)
	{
		uint count = (uint)(((byte*)last - (byte*)first) >> 2);
		int bytes = (int)count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0u)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	/// <summary>
	/// Here the count and destination parameters themselves serve as the loop counter and cursor.
	/// </summary>
	internal static unsafe void FillNBounded(NativeGcHandleHolder** destination, uint count, NativeGcHandleHolder** value, AllocatorTag tag)
	{
		if (0u < count)
		{
			do
			{
				*(int*)destination = *(int*)value;
				count--;
				destination = (NativeGcHandleHolder**)((byte*)destination + 4);
			}
			while (count > 0u);
		}
	}

	internal static unsafe NativeGcHandleHolder** UninitCopyForwardWithSlotCursor(NativeGcHandleHolder** first, NativeGcHandleHolder** last, NativeGcHandleHolder** destination, HolderSlotAllocator* allocator, SlotCursor cursor, AllocatorTag tag)
	{
		uint count = (uint)(((byte*)last - (byte*)first) >> 2);
		int bytes = (int)count * 4;
		NativeGcHandleHolder** end = (NativeGcHandleHolder**)((byte*)destination + bytes);
		if (count > 0u)
		{
			CopyMemoryChecked(destination, (uint)bytes, first, (uint)bytes);
		}
		return end;
	}

	internal static unsafe NativeTypeTag* GetDefaultTypeTag()
	{
		return GetDefaultTypeTagCore();
	}

	/// <summary>
	/// Each descriptor and tag getter below forwards to its Core method and does not read its
	/// argument.
	/// </summary>
	internal static unsafe NativeTypeDescriptor* GetCrmDescriptor(crm* value)
	{
		return GetCrmDescriptorCore();
	}

	internal static unsafe void NoOpCrm(crm* value)
	{
	}

	internal static unsafe void NoOpCrmAlt(crm* value)
	{
	}

	internal static unsafe NativeTypeTag* GetFallbackTypeTag()
	{
		return GetFallbackTypeTagCore();
	}

	internal static unsafe NativeTypeDescriptor* GetB18Descriptor(b18* value)
	{
		return GetB18DescriptorCore();
	}

	internal static unsafe int ReturnOne(b18* value)
	{
		return 1;
	}

	/// <summary>
	/// Returns the same tag as GetFallbackTypeTag.
	/// </summary>
	internal static unsafe NativeTypeTag* GetSecondaryTypeTag()
	{
		return GetFallbackTypeTagCore();
	}

	internal static unsafe NativeTypeDescriptor* GetDxoDescriptor(dxo* value)
	{
		return GetDxoDescriptorCore();
	}

	internal static unsafe int GetContextField204(NativeContextBlock* block)
	{
		// Reads the int at +204, which UpdateContextLimits writes.
		return *(int*)((byte*)block + 204);
	}

	internal static unsafe ManagedContext GetManagedContext(NativeGcHandleHolder* holder)
	{
		// The int at +92 is converted back into a GCHandle. Its Target is cast to ManagedContext,
		// and the cast throws InvalidCastException if the target is of another type.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)((byte*)holder + 92));
		return (ManagedContext)gcHandle.Target;
	}

	internal static unsafe string[] GetTargetStringArray(NativeGcHandleHolder* holder)
	{
		// Same pattern as GetManagedContext, with the slot at +100 and a string array as the target.
		GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)((byte*)holder + 100));
		return (string[])gcHandle.Target;
	}

	internal static unsafe int GetFlagsAField164(NativeFlagsA* flags)
	{
		return *(int*)((byte*)flags + 164);
	}

	internal static unsafe int GetFlagsAField168(NativeFlagsA* flags)
	{
		return *(int*)((byte*)flags + 168);
	}

	internal static unsafe int GetFlagsAField172(NativeFlagsA* flags)
	{
		return *(int*)((byte*)flags + 172);
	}

	internal static unsafe int GetFlagsAField192(NativeFlagsA* flags)
	{
		return *(int*)((byte*)flags + 192);
	}

	internal static unsafe int GetCreatedObjectCount(NativeSessionContext* context)
	{
		// Plain reads of the ints at +272 and +276 of the session context.
		return *(int*)((byte*)context + 272);
	}

	internal static unsafe int GetHandedOutMatchCount(NativeSessionContext* context)
	{
		return *(int*)((byte*)context + 276);
	}

	internal static unsafe char* CreateCharBufferCopy(ByteCountedString* source)
	{
		// The first word is a length in bytes and the second a char pointer, and both must be
		// nonzero or null is returned. A byte length of 10 gives 5 chars, a capacity of 6 and a
		// 12-byte allocation, with the terminator written at index 5.
		uint byteLength = (uint)*(int*)source;
		if (byteLength != 0u && *(int*)((byte*)source + 4) != 0)
		{
			int length = (int)(byteLength >> 1);
			int capacity = length + 1;
			int size;
			// A capacity above int.MaxValue maps to a size of -1, which becomes 0xFFFFFFFF when
			// cast to uint rather than a small wrapped size.
			if ((uint)capacity <= int.MaxValue)
			{
				size = capacity << 1;
			}
			else
			{
				size = -1;
			}
			char* copy = (char*)AllocateMemory((uint)size);
			// When AllocateMemory returns null, null is returned without copying.
			if (copy != null)
			{
				CopyCharsChecked(copy, (uint)capacity, (char*)*(int*)((byte*)source + 4), (uint)length);
				copy[length] = '\0';
			}
			return copy;
		}
		return null;
	}

	internal static unsafe char* AllocateCharBuffer()
	{
		char* buffer;
		// The first call passes a null buffer and a zero length, and its result is taken as the
		// needed length in chars. A result that is not positive returns null.
		int length = FormatCurrentDate(1024u, 0u, 0, 0, null, 0);
		if (length <= 0)
		{
			return null;
		}
		int size;
		if ((uint)length <= int.MaxValue)
		{
			size = length << 1;
		}
		else
		{
			size = -1;
		}
		buffer = (char*)AllocateMemory((uint)size);
		// A second call fills the buffer. If it reports more than 64 chars, the text is cut at 64
		// by a terminator; for a length of 80, buffer[64] becomes zero.
		if (buffer != null && FormatCurrentDate(1024u, 0u, 0, 0, buffer, length) > 64)
		{
			buffer[64] = '\0';
		}
		return buffer;
	}

	internal static unsafe char* GetOrAllocateCharBuffer()
	{
		// AllocateCharBuffer runs only when GetSharedCharBuffer returns null.
		char* buffer = GetSharedCharBuffer();
		if (buffer != null)
		{
			return buffer;
		}
		return AllocateCharBuffer();
	}

	internal static unsafe int CallEnumHelper(e6k* value)
	{
		return GetE6kValue(value);
	}

	internal static unsafe ThreadInfo* GetThreadInfo()
	{
		// The thread data block holds the ThreadInfo pointer at +64.
		return (ThreadInfo*)*(int*)((byte*)GetThreadData() + 64);
	}

	internal static unsafe void SetThreadInfoField40(ThreadInfo* target, int value)
	{
		*(int*)((byte*)target + 40) = value;
	}

	internal static unsafe void SetThreadInfoField44(ThreadInfo* target, int value)
	{
		*(int*)((byte*)target + 44) = value;
	}

	internal static void SetDjp(int value)
	{
		djp = value;
	}

	internal static void SetDjc(int value)
	{
		djc = value;
	}

	/// <summary>
	/// shortLimit and longLimit are also written by UpdateContextLimits.
	/// </summary>
	internal static void SetShortLimit(int value)
	{
		shortLimit = value;
	}

	internal static void SetLongLimit(int value)
	{
		longLimit = value;
	}

	internal static unsafe NativeTypeDescriptor* GetContextBlockDescriptor(NativeContextBlock* block)
	{
		return GetContextBlockDescriptorCore();
	}

	internal static unsafe NativeTypeTag* GetAdTypeTag()
	{
		return GetAdTypeTagCore();
	}

	internal static unsafe void UpdateContextLimits(NativeContextBlock* block)
	{
		// The int at +192 serves both as the argument to HasLimitFlags and as a NativeFlagsA pointer. Its
		// field at +168 is stored at +204, which GetContextField204 reads.
		int flags = *(int*)((byte*)block + 192);
		if (HasLimitFlags(flags) != 0)
		{
			shortLimit = (int)GetShortLimit(flags, 250u);
			longLimit = (int)GetLongLimit(flags, 1000u);
			*(int*)((byte*)block + 204) = GetFlagsAField168((NativeFlagsA*)flags);
		}
	}

	internal static unsafe sbyte* CopyCString(sbyte* destination, sbyte* source)
	{
		sbyte* cursor = source;
		sbyte current;
		// A single offset, destination minus source, lets one cursor address both strings. Each
		// byte is stored before it is tested, so the zero terminator is copied too, and "hi"
		// writes 3 bytes.
		int offset = (int)(destination - source);
		do
		{
			current = *cursor;
			*(cursor + offset) = current;
			cursor++;
		}
		while (current != 0);
		return destination;
	}

	internal static uint GetConstantThree()
	{
		return 3u;
	}

	internal static unsafe int GetByteArraySize(NativeByteArray* byteArray)
	{
		// Byte arrays keep their data pointer at +4 and their size at +8.
		return *(int*)((byte*)byteArray + 8);
	}

	internal static unsafe byte* GetByteArrayPointer(NativeByteArray* byteArray)
	{
		return (byte*)*(int*)((byte*)byteArray + 4);
	}

	internal static unsafe int GetWordArrayCount(NativeWordArray* array)
	{
		return *(int*)((byte*)array + 8);
	}

	internal static unsafe ushort* GetWordArrayElementAt(NativeWordArray* array, int index)
	{
		// Elements are 2 bytes from the base at +4, and the count is at +8, so index 3 reads base
		// + 6. An out-of-range index calls ThrowInvalidState and returns null.
		if (index >= 0 && index < *(int*)((byte*)array + 8))
		{
			return (ushort*)(index * 2 + *(int*)((byte*)array + 4));
		}
		ThrowInvalidState();
		return null;
	}

	internal static unsafe int AppendWordArrayElement(NativeWordArray* array, ushort value)
	{
		// The current count is the index the new element takes. SetWordArrayElementAtGrow writes
		// it there, so appending to a 4-element array returns 4.
		int index = *(int*)((byte*)array + 8);
		SetWordArrayElementAtGrow(array, index, value);
		return index;
	}

	internal static unsafe ushort* GetWordArrayElementPointer(NativeWordArray* array, int index)
	{
		// Uses the same bounds rule and address arithmetic as GetWordArrayElementAt.
		if (index >= 0 && index < *(int*)((byte*)array + 8))
		{
			return (ushort*)(index * 2 + *(int*)((byte*)array + 4));
		}
		ThrowInvalidState();
		return null;
	}

	internal static unsafe int IsEmbEmpty(emb* value)
	{
		// Gives 1 when the word at +4 is zero, else 0.
		return *(int*)((byte*)value + 4) == 0 ? 1 : 0;
	}

	internal static unsafe char* GetEmbChars(emb* value)
	{
		// The text storage begins at +8 of the object.
		return GetStorageText((StringStorage*)((byte*)value + 8));
	}

	internal static unsafe void SetContextValue(NativeContext* context, ulong value)
	{
		*(long*)((byte*)context + 80) = (long)value;
	}

	internal static unsafe ulong GetContextValue(NativeContext* context)
	{
		return (ulong)*(long*)((byte*)context + 80);
	}

	internal static unsafe int GetTextBufferLength(NativeTextBuffer* buffer)
	{
		// The length is the first int, and the chars start at +8.
		return *(int*)buffer;
	}

	internal static unsafe char* GetTextBufferChars(NativeTextBuffer* buffer)
	{
		return (char*)((byte*)buffer + 8);
	}

	internal static unsafe NativeTypeTag* GetDefaultTypeTagAlt()
	{
		return GetDefaultTypeTagCore();
	}

	internal static unsafe NativeTypeDescriptor* GetFlagsADescriptor(NativeFlagsA* flags)
	{
		return GetFlagsADescriptorCore();
	}

	internal static unsafe NativeFlagsA.NamedRecord* InitFlagsARecord(NativeFlagsA.NamedRecord* value)
	{
		// InitHandle and DestroyHandle treat the record's start as a RefCountedHandle.
		InitHandle((RefCountedHandle*)value);
		return value;
	}

	internal static unsafe void ReleaseFlagsARecord(NativeFlagsA.NamedRecord* value)
	{
		DestroyHandle((RefCountedHandle*)value);
	}

	internal static unsafe void* ReleaseDikWithFlag(dik* value, uint flags)
	{
		DestroyHandle((RefCountedHandle*)value);
		// Bit 0 of flags decides whether FreeMemory also receives the object itself; the pointer is
		// returned either way.
		if ((flags & 1u) != 0u)
		{
			FreeMemory(value);
		}
		return value;
	}

	internal static unsafe int GetHeldItemCountIfLocked(NativeFlagsA* flags)
	{
		int count = 0;
		// LeaveModuleLock is called only on the path where TryEnterModuleLock(0) returned nonzero; otherwise the count stays 0.
		if (TryEnterModuleLock(0) != 0)
		{
			// The count comes from the object whose address is stored at +112.
			count = GetItemCount(*(int*)((byte*)flags + 112));
			LeaveModuleLock();
		}
		return count;
	}

	internal static unsafe void HandleFlagsAError(NativeFlagsA* flags, gze* error)
	{
		// Subtracting 28 and comparing the result, unsigned, against 1 accepts exactly the codes
		// 28 and 29 from +6. A code below 28 goes negative, becomes a large uint, and is ignored.
		if ((uint)(*(ushort*)((byte*)error + 6) - 28) <= 1u)
		{
			NativeFlagsB* target = GetFlagsOwner(flags);
			// The message goes only to a non-null owner, through the window handle stored at the
			// owner's +32.
			if (target != null)
			{
				SendMessage((ActiveWindow*)*(int*)((byte*)target + 32), 33830u, 0u, *(ushort*)((byte*)error + 6));
			}
		}
	}

	internal static unsafe NativeFlagsA.NamedRecord* CopyFlagsARecord(NativeFlagsA.NamedRecord* target, NativeFlagsA.NamedRecord* source)
	{
		// The leading handle goes through AssignHandle, then the words at +4 and +8 are copied as
		// plain ints.
		AssignHandle((RefCountedHandle*)target, (RefCountedHandle*)source);
		*(int*)((byte*)target + 4) = *(int*)((byte*)source + 4);
		*(int*)((byte*)target + 8) = *(int*)((byte*)source + 8);
		return target;
	}

	internal static unsafe void ClearHeldItemsIfLocked(NativeFlagsA* flags)
	{
		// ClearHeldItems and LeaveModuleLock run only when TryEnterModuleLock(0) returns nonzero.
		if (TryEnterModuleLock(0) != 0)
		{
			ClearHeldItems(flags);
			LeaveModuleLock();
		}
	}

	internal static unsafe int GetFlagsASize(NativeFlagsA* flags)
	{
		// The size is read 8 bytes past the address stored at +108. The same address feeds
		// GetLastItemIndex, GetFirstItemIndex and IsFlagsAEmpty.
		return ReadItemSize(*(int*)((byte*)flags + 108) + 8);
	}

	internal static unsafe int GetFlagsALastIndex(NativeFlagsA* flags)
	{
		return GetLastItemIndex(*(int*)((byte*)flags + 108));
	}

	internal static unsafe void* ReleaseGchWithFlag(gch* value, uint flags)
	{
		DestroyHandle((RefCountedHandle*)value);
		// Same flag rule as ReleaseDikWithFlag: bit 0 adds the call to FreeMemory after DestroyHandle.
		if ((flags & 1u) != 0u)
		{
			FreeMemory(value);
		}
		return value;
	}

	internal static unsafe void ReleaseGch(gch* value)
	{
		DestroyHandle((RefCountedHandle*)value);
	}

	internal static unsafe gch* InitGch(gch* value)
	{
		InitHandle((RefCountedHandle*)value);
		return value;
	}

	internal static unsafe int IsFlagsAEmpty(NativeFlagsA* flags)
	{
		return GetItemCount(*(int*)((byte*)flags + 108)) == 0u ? 1 : 0;
	}

	internal static unsafe uint GetFlagsALookup(NativeFlagsA* flags, int index, int value)
	{
		// The value SendMessage returns is handed back as a uint.
		return (uint)SendMessage((ActiveWindow*)*(int*)((byte*)flags + 32), 33804u, (uint)index, value);
	}

	internal static unsafe int SendFlagsAValue(NativeFlagsA* flags, int value)
	{
		SendMessage((ActiveWindow*)*(int*)((byte*)flags + 32), 33833u, 0u, value);
		// The result is always 1, whatever SendMessage returns.
		return 1;
	}

	internal static unsafe int GetFlagsAFirstIndex(NativeFlagsA* flags)
	{
		return GetFirstItemIndex(*(int*)((byte*)flags + 108));
	}

	internal static unsafe NativeTypeDescriptor* GetBpmDescriptor(bpm* value)
	{
		return GetBpmDescriptorCore();
	}

	internal static unsafe int HandleBpmCreate(bpm* value, NativeCreateStruct* createStruct)
	{
		// The value is -1 when DefaultProcessing returns -1; otherwise ~(-1) gives 0.
		int result = -1;
		if (DefaultProcessing((NativeWindowObject*)value) != -1)
		{
			result = ~result;
		}
		return result;
	}

	internal static unsafe dnk* AssignDnk(dnk* target, dnk* source)
	{
		// Self-assignment returns at once, without passing the fields through AssignHandle.
		if (target == source)
		{
			return target;
		}
		CopyDnkFields(target, source);
		return target;
	}

	internal static unsafe void CopyDnkFields(dnk* target, dnk* source)
	{
		// Four handles, at +4, +8, +12 and +16, are assigned in order; the word at +0 is not
		// copied.
		AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
		AssignHandle((RefCountedHandle*)((byte*)target + 16), (RefCountedHandle*)((byte*)source + 16));
	}

	internal static unsafe int AreDnkFieldsEqual(dnk* left, dnk* right)
	{
		// The result is 1 only when CompareText returns 0 for all four handle pairs, and the checks stop
		// at the first mismatch.
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) == 0
			&& CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0
			&& CompareText((RefCountedHandle*)((byte*)left + 12), GetStorageText((StringStorage*)((byte*)right + 12))) == 0
			&& CompareText((RefCountedHandle*)((byte*)left + 16), GetStorageText((StringStorage*)((byte*)right + 16))) == 0)
		{
			return 1;
		}
		return 0;
	}

	internal static unsafe int AreDnkFieldsNotEqual(dnk* left, dnk* right)
	{
		// Inverts AreDnkFieldsEqual, giving 1 when any of the four pairs differ.
		return AreDnkFieldsEqual(left, right) == 0 ? 1 : 0;
	}

	internal static unsafe void SetCckField24(cck* target, hes value)
	{
		// The field at +24 is written only between AcquireLock and ReleaseLock on the object at +28.
		NativeLock* guard = (NativeLock*)((byte*)target + 28);
		AcquireLock(guard);
		*(int*)((byte*)target + 24) = (int)value;
		ReleaseLock(guard);
	}

	internal static unsafe void AssignCckValue(cck* target, dnk* value)
	{
		*(int*)((byte*)target + 72) = 1;
		LockCck(target);
		AssignDnk((dnk*)((byte*)target + 4), value);
		*(int*)((byte*)target + 72) = 0;
		UnlockCck(target);
	}

	internal static void CheckNegativeThrow(int result)
	{
		// Only negative results reach ThrowHResult; zero and positive values are ignored.
		if (result < 0)
		{
			ThrowHResult(result);
		}
	}

	[SpecialName]
	internal static unsafe CountedReference* AssignCountedReference(CountedReference* target, CountedReference* source)
	{
		int handle = *(int*)source;
		*(int*)target = handle;
		// InterlockedIncrement is called on handle + 8 only for a nonzero handle, so copying an empty handle leaves
		// the target as zero.
		if (handle != 0)
		{
			InterlockedIncrement((int*)(handle + 8));
		}
		return target;
	}

	internal static unsafe void ReleaseCountedReference(CountedReference* value)
	{
		// A nonzero handle's count at +8 is decremented. The word itself is left unchanged, and
		// nothing is freed here.
		uint handle = (uint)*(int*)value;
		if (handle != 0u)
		{
			InterlockedDecrement((int*)(handle + 8u));
		}
	}

	internal static unsafe uint AddRefCountedData(CountedReference.CountedData* value)
	{
		CountedReference.CountedData* field = (CountedReference.CountedData*)((byte*)value + 8);
		// The count is read again after InterlockedIncrement rather than taken from that call's
		// result.
		InterlockedIncrement((int*)field);
		return (uint)*(int*)field;
	}

	[SpecialName]
	internal static unsafe NativeVariantWrapper* AssignVariantWrapper(NativeVariantWrapper* target, NativeVariantWrapper* source)
	{
		// The target is cleared before the copy, so its old contents are released first.
		ClearVariant((NativeVariant*)target);
		// A negative result from the copy is passed to ThrowHResult; the target is returned on every other
		// result.
		int result = CopyVariant((NativeVariant*)target, (NativeVariant*)source);
		if (result < 0)
		{
			ThrowHResult(result);
		}
		return target;
	}

	/// <summary>
	/// The handle is zeroed before the check, so it stays zero even when a nonzero value reaches
	/// ThrowHResult.
	/// </summary>
	internal static unsafe NativeComPtrA* InitComPtrAWithCheck(NativeComPtrA* handle, int value)
	{
		*(int*)handle = 0;
		if (value != 0)
		{
			ThrowHResult(-2147467261);
		}
		return handle;
	}

	internal static unsafe g9z* GetComPtrAChecked(NativeComPtrA* handle)
	{
		uint pointer = (uint)*(int*)handle;
		// A zero handle is passed to ThrowHResult with the same code that the Init methods use.
		if (pointer == 0u)
		{
			ThrowHResult(-2147467261);
		}
		return (g9z*)pointer;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsComPtrANonZero(NativeComPtrA* handle)
	{
		// Reports only whether the handle word is nonzero; it does not throw.
		return *(int*)handle != 0;
	}

	/// <summary>
	/// The B, C, D and E variants below follow the same init, checked-get and nonzero-test pattern
	/// as the NativeComPtrA methods.
	/// </summary>
	internal static unsafe NativeComPtrB* InitComPtrBWithCheck(NativeComPtrB* handle, int value)
	{
		*(int*)handle = 0;
		if (value != 0)
		{
			ThrowHResult(-2147467261);
		}
		return handle;
	}

	internal static unsafe dp0* GetComPtrBChecked(NativeComPtrB* handle)
	{
		uint pointer = (uint)*(int*)handle;
		if (pointer == 0u)
		{
			ThrowHResult(-2147467261);
		}
		return (dp0*)pointer;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsComPtrBNonZero(NativeComPtrB* handle)
	{
		return *(int*)handle != 0;
	}

	internal static unsafe NativeComPtrC* InitComPtrCWithCheck(NativeComPtrC* handle, int value)
	{
		*(int*)handle = 0;
		if (value != 0)
		{
			ThrowHResult(-2147467261);
		}
		return handle;
	}

	internal static unsafe f83* GetComPtrCChecked(NativeComPtrC* handle)
	{
		uint pointer = (uint)*(int*)handle;
		if (pointer == 0u)
		{
			ThrowHResult(-2147467261);
		}
		return (f83*)pointer;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsComPtrCNonZero(NativeComPtrC* handle)
	{
		return *(int*)handle != 0;
	}

	internal static unsafe NativeComPtrD* InitComPtrDWithCheck(NativeComPtrD* handle, int value)
	{
		*(int*)handle = 0;
		if (value != 0)
		{
			ThrowHResult(-2147467261);
		}
		return handle;
	}

	internal static unsafe hrw* GetComPtrDChecked(NativeComPtrD* handle)
	{
		uint pointer = (uint)*(int*)handle;
		if (pointer == 0u)
		{
			ThrowHResult(-2147467261);
		}
		return (hrw*)pointer;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsComPtrDNonZero(NativeComPtrD* handle)
	{
		return *(int*)handle != 0;
	}

	internal static unsafe NativeComPtrE* InitComPtrEWithCheck(NativeComPtrE* handle, int value)
	{
		*(int*)handle = 0;
		if (value != 0)
		{
			ThrowHResult(-2147467261);
		}
		return handle;
	}

	internal static unsafe b8w* GetComPtrEPointer(NativeComPtrE* handle)
	{
		// Unlike GetComPtrEChecked, returns the word with no zero check.
		return (b8w*)*(int*)handle;
	}

	internal static unsafe b8w* GetComPtrEChecked(NativeComPtrE* handle)
	{
		uint pointer = (uint)*(int*)handle;
		if (pointer == 0u)
		{
			ThrowHResult(-2147467261);
		}
		return (b8w*)pointer;
	}
}
