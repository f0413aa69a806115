/*
 * Gives native-layout containers (lists, hash tables, buffers, bit sets) and record-like values
 * their basic operations by reading and writing fields at fixed byte offsets, with pointers kept
 * in 4-byte int fields. Linked structures share one pattern: a node's first word links to the next
 * node and its payload sits at offset 8, and cursor helpers advance a caller-held position along
 * that chain. Table, Record and Map values are copied field by field, using AssignHandle for
 * handle fields, and compared with HandlesEqual or CompareText. Entry values are built from a
 * Record or a Map by copying chosen fields. Serialization goes through NativeStreamState, whose
 * flag bit 0 at offset 24 selects reading over writing. Byte and wide buffers use an inline area
 * at offset 4 for requests up to 128 bytes and allocate beyond that.
 */
#pragma warning disable 1591
#pragma warning disable 1573

internal partial class Module1
{
    /// <summary>
    /// Passes the int stored at offset 100 of the frame to CloseFrameHandle.
    /// </summary>
    internal static unsafe void
	CloseFrame(Frame* frame)
	{
		CloseFrameHandle(*(int*)((nint)frame + 100));
	}

    /// <summary>
    /// All three parameters are ignored; the call always clears thread storage with argument 0.
    /// </summary>
    internal static unsafe void
	ResetThread(
		ThreadState* state,
		uint flags,
		int value)
	{
		ClearThreadStorage(0);
	}

    /// <summary>
    /// Stores the name pointer into the 4-byte field at offset 92, so the frame keeps only the
    /// address and the text must outlive the frame's use of it.
    /// </summary>
    internal static unsafe void
	SetCallName(
		CallFrame* frame,
		char* name)
	{
		*(int*)((nint)frame + 92) = (int)((nint)name);
	}

    /// <summary>
    /// Does the same store as SetCallName, then returns the same address reinterpreted as a
    /// CallFrameRef so the call can be chained.
    /// </summary>
    internal static unsafe CallFrameRef*
	SetCallNameRef(
		CallFrame* frame,
		char* name)
	{
		*(int*)((nint)frame + 92) = (int)((nint)name);
		return (CallFrameRef*)frame;
	}

    internal static unsafe int
	IsContextValid(Context* context)
	{
		return 1;
	}

    internal static unsafe void
	ResetContext(Context* context)
	{
		return;
	}

    internal static unsafe Range*
	GetRange(Range* range)
	{
		return range;
	}

    /// <summary>
    /// Subtracts the int at offset 0 from the int at offset 8; for fields {2, 1, 10, 4} the length
    /// is 10 - 2 = 8.
    /// </summary>
    internal static unsafe int
	RangeLength(Range* range)
	{
		return *(int*)((nint)range + 8) - *(int*)range;
	}

    /// <summary>
    /// Pairs offset 12 with offset 4; with the same fields {2, 1, 10, 4} the count is 4 - 1 = 3.
    /// </summary>
    internal static unsafe int
	RangeCount(Range* range)
	{
		return *(int*)((nint)range + 12) - *(int*)((nint)range + 4);
	}

    /// <summary>
    /// Returns 0 only when the thread has no data; otherwise returns 1, whether or not an info
    /// block was found at offset 64 of the thread data.
    /// </summary>
    internal static unsafe int
	TryResetThreadInfo()
	{
		if (HasThreadData() == 0)
		{
			return 0;
		}
        ThreadInfo* info;
		info = (ThreadInfo*)*(int*)((nint)GetThreadData() + 64);
		// When the info block is present, the two ints at offsets 40 and 44 are zeroed; a null
		// pointer leaves nothing to reset.
		if (info != null)
		{
			*(int*)((nint)info + 40) = 0;
			*(int*)((nint)info + 44) = 0;
		}
		return 1;
	}

    /// <summary>
    /// Cursor step for a pointer list: reads the node the position refers to, moves the position to
    /// that node's next link at offset 0, and returns the payload pointer stored at offset 8. A
    /// null position, which marks the end of the list, goes to ThrowInvalidState.
    /// </summary>
    internal static unsafe void*
	NextNodeItem(
		NativePtrList* allocator,
		NativeCursor** position)
	{
        NativePtrList.ListNode* node;
		node = (NativePtrList.ListNode*)*(int*)position;
		if (node == null)
		{
			ThrowInvalidState();
		}
		*(int*)position = *(int*)node;
		return (void*)*(int*)((nint)node + 8);
	}

    /// <summary>
    /// Returns the address of the payload slot rather than its value, so the caller can replace the
    /// stored pointer in place without relinking the node.
    /// </summary>
    internal static unsafe void**
	GetNodeItemSlot(
		NativePtrList* allocator,
		NativeCursor* position)
	{
		if (position == null)
		{
			ThrowInvalidState();
		}
		return (void**)((nint)position + 8);
	}

    /// <summary>
    /// ListHead and SetHead, like Wrapper and Handle further down, are treated as a NativePtrList
    /// starting at offset 0, so all their nodes are released by the shared routine.
    /// </summary>
    internal static unsafe void
	ClearListHead(ListHead* head)
	{
		ReleaseAllNodes((NativePtrList*)head);
	}

    internal static unsafe void
	ClearSetHead(SetHead* head)
	{
		ReleaseAllNodes((NativePtrList*)head);
	}

    /// <summary>
    /// Returns early on self-assignment so no handle is assigned onto itself; otherwise every field
    /// is copied through CopyTable.
    /// </summary>
    internal static unsafe Table*
	AssignTable(
		Table* target,
		Table* source)
	{
		if (target == source)
		{
			return target;
		}
		CopyTable(target, source);
		return target;
	}

    /// <summary>
    /// Plain ints at offsets 4 to 16, 44, 56 and 60 are copied directly, while the eight handle
    /// fields go through AssignHandle.
    /// </summary>
    internal static unsafe void
	CopyTable(
		Table* target,
		Table* source)
	{
		*(int*)((nint)target + 4) = *(int*)((nint)source + 4);
		*(int*)((nint)target + 8) = *(int*)((nint)source + 8);
		*(int*)((nint)target + 12) = *(int*)((nint)source + 12);
		*(int*)((nint)target + 16) = *(int*)((nint)source + 16);
		AssignHandle((RefCountedHandle*)((nint)target + 20), (RefCountedHandle*)((nint)source + 20));
		AssignHandle((RefCountedHandle*)((nint)target + 24), (RefCountedHandle*)((nint)source + 24));
		AssignHandle((RefCountedHandle*)((nint)target + 28), (RefCountedHandle*)((nint)source + 28));
		AssignHandle((RefCountedHandle*)((nint)target + 32), (RefCountedHandle*)((nint)source + 32));
		AssignHandle((RefCountedHandle*)((nint)target + 36), (RefCountedHandle*)((nint)source + 36));
		AssignHandle((RefCountedHandle*)((nint)target + 40), (RefCountedHandle*)((nint)source + 40));
		*(int*)((nint)target + 44) = *(int*)((nint)source + 44);
		AssignHandle((RefCountedHandle*)((nint)target + 48), (RefCountedHandle*)((nint)source + 48));
		AssignHandle((RefCountedHandle*)((nint)target + 52), (RefCountedHandle*)((nint)source + 52));
		*(int*)((nint)target + 56) = *(int*)((nint)source + 56);
		*(int*)((nint)target + 60) = *(int*)((nint)source + 60);
	}

    /// <summary>
    /// Full equality over every field CopyTable copies; the &amp;&amp; chain stops at the first
    /// mismatch, so later handles are not compared once an earlier field differs.
    /// </summary>
    internal static unsafe int
	TableEquals(Table* left, Table* right)
	{
		if (*(int*)((nint)left + 4) == *(int*)((nint)right + 4) && *(int*)((nint)left + 8) == *(int*)((nint)right + 8) && *(int*)((nint)left + 12) == *(int*)((nint)right + 12) && *(int*)((nint)left + 16) == *(int*)((nint)right + 16) && HandlesEqual((RefCountedHandle*)((nint)left + 20), (RefCountedHandle*)((nint)right + 20)) && HandlesEqual((RefCountedHandle*)((nint)left + 24), (RefCountedHandle*)((nint)right + 24)) && HandlesEqual((RefCountedHandle*)((nint)left + 28), (RefCountedHandle*)((nint)right + 28)) && HandlesEqual((RefCountedHandle*)((nint)left + 32), (RefCountedHandle*)((nint)right + 32)) && HandlesEqual((RefCountedHandle*)((nint)left + 36), (RefCountedHandle*)((nint)right + 36)) && HandlesEqual((RefCountedHandle*)((nint)left + 40), (RefCountedHandle*)((nint)right + 40)) && *(int*)((nint)left + 44) == *(int*)((nint)right + 44) && HandlesEqual((RefCountedHandle*)((nint)left + 48), (RefCountedHandle*)((nint)right + 48)) && *(int*)((nint)left + 60) == *(int*)((nint)right + 60) && HandlesEqual((RefCountedHandle*)((nint)left + 52), (RefCountedHandle*)((nint)right + 52)) && *(int*)((nint)left + 56) == *(int*)((nint)right + 56))
		{
			return 1;
		}
		return 0;
	}

    internal static unsafe int
	TableNotEquals(Table* left, Table* right)
	{
		return TableEquals(left, right) == 0 ? 1 : 0;
	}

    /// <summary>
    /// Narrower equality that leaves out the handles at 20, 24 and 52 and the ints at 56 and 60, so
    /// two tables that differ only there count as equal keys. ContainerContains relies on this
    /// comparison.
    /// </summary>
    internal static unsafe int
	TableKeyEquals(Table* left, Table* right)
	{
		if (*(int*)((nint)left + 4) == *(int*)((nint)right + 4) && *(int*)((nint)left + 8) == *(int*)((nint)right + 8) && *(int*)((nint)left + 12) == *(int*)((nint)right + 12) && *(int*)((nint)left + 16) == *(int*)((nint)right + 16) && HandlesEqual((RefCountedHandle*)((nint)left + 28), (RefCountedHandle*)((nint)right + 28)) && HandlesEqual((RefCountedHandle*)((nint)left + 32), (RefCountedHandle*)((nint)right + 32)) && HandlesEqual((RefCountedHandle*)((nint)left + 36), (RefCountedHandle*)((nint)right + 36)) && HandlesEqual((RefCountedHandle*)((nint)left + 40), (RefCountedHandle*)((nint)right + 40)) && *(int*)((nint)left + 44) == *(int*)((nint)right + 44) && HandlesEqual((RefCountedHandle*)((nint)left + 48), (RefCountedHandle*)((nint)right + 48)))
		{
			return 1;
		}
		return 0;
	}

    internal static unsafe ListHead*
	GetContainerHead(Container* container)
	{
		return (ListHead*)((nint)container + 4);
	}

    internal static unsafe int
	ContainerContains(
		Container* container,
		Table* table)
	{
        NativeCursor* cursor;
        int found;
        NativePtrList.ListNode* node;
        found = 0;
		// PrepareContainer is called before the first node is read, so anything it sets up is in
		// place for the walk.
		PrepareContainer(container);
		// The list header at offset 4 keeps its first node at its own offset 4, which is offset 8
		// of the container; each node links onward at offset 0 and holds its table pointer at
		// offset 8.
		cursor = (NativeCursor*)*(int*)((nint)container + 8);
		while (cursor != null)
		{
			node = (NativePtrList.ListNode*)cursor;
			cursor = (NativeCursor*)*(int*)cursor;
			// The loop stops at the first table whose key matches, so duplicates are not counted;
			// an empty list returns 0.
			if (TableKeyEquals((Table*)*(int*)((nint)node + 8), table) != 0)
			{
				found = 1;
				break;
			}
		}
		return found;
	}

    /// <summary>
    /// Performs the same cursor step as NextNodeItem, typed for tables held in a set.
    /// </summary>
    internal static unsafe Table*
	NextSetHeadTable(
		SetHead* head,
		NativeCursor** position)
	{
        NativePtrList.ListNode* node;
		node = (NativePtrList.ListNode*)*(int*)position;
		if (node == null)
		{
			ThrowInvalidState();
		}
		*(int*)position = *(int*)node;
		return (Table*)*(int*)((nint)node + 8);
	}

    internal static unsafe Table**
	GetSetHeadTableSlot(SetHead* head, NativeCursor* position)
	{
		if (position == null)
		{
			ThrowInvalidState();
		}
		return (Table**)((nint)position + 8);
	}

    /// <summary>
    /// Delegates to InsertNodeAfter with the set viewed as a pointer list, and returns the cursor
    /// that call produces.
    /// </summary>
    internal static unsafe NativeCursor*
	InsertSetNode(SetHead* head, NativeCursor* position, Table* table)
	{
		return InsertNodeAfter((NativePtrList*)head, position, table);
	}

    /// <summary>
    /// Writes the single 8-byte value as zero and returns the same pointer.
    /// </summary>
    internal static unsafe TimeSpan*
	InitTimeSpanZero(TimeSpan* span)
	{
		*(long*)span = 0L;
		return span;
	}

    /// <summary>
    /// Converts the boolean from IsStorageEmpty on the bucket's string at offset 0 to 1 or 0.
    /// </summary>
    internal static unsafe int
	IsBucketEmpty(Bucket* bucket)
	{
		return IsStorageEmpty((StringStorage*)bucket) ? 1 : 0;
	}

    /// <summary>
    /// An empty bucket never equals anything; the text is compared only when storage is present.
    /// </summary>
    internal static unsafe int
	BucketTextEquals(Bucket* bucket, RefCountedHandle* handle)
	{
        int result;
		if (!IsStorageEmpty((StringStorage*)bucket) && CompareText((RefCountedHandle*)bucket, GetStorageText((StringStorage*)handle)) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

    internal static unsafe void
	ResetBucket(Bucket* bucket)
	{
		EmptyStorage((StringStorage*)bucket);
	}

    /// <summary>
    /// The bucket holds its string handle at offset 0 and a time value at offset 4.
    /// </summary>
    internal static unsafe NativeLongBox*
	GetBucketTime(Bucket* bucket)
	{
		return (NativeLongBox*)((nint)bucket + 4);
	}

    internal static unsafe RefCountedHandle*
	GetBucketString(Bucket* bucket)
	{
		return (RefCountedHandle*)bucket;
	}

    /// <summary>
    /// Returns 1 when any bit of mask is set in the byte; for a byte of 0b0000_0101, mask 4 gives 1
    /// and mask 2 gives 0. The bits parameter is not read.
    /// </summary>
    internal static unsafe int
	TestBit(
		BitSet* bits,
		BitSet.BitByte* bitByte,
		uint mask)
	{
        int result;
		if ((*(byte*)bitByte & mask) == 0u)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result;
	}

    /// <summary>
    /// ORs the mask in; bits that are already set stay set, so repeating the call changes nothing.
    /// </summary>
    internal static unsafe void
	SetBit(
		BitSet* bits,
		BitSet.BitByte* bitByte,
		uint mask)
	{
		*(sbyte*)bitByte = (sbyte)(*(byte*)bitByte | (byte)mask);
	}

    /// <summary>
    /// ANDs the byte with the complement of mask; for 0b0000_0101 and mask 4 the byte becomes
    /// 0b0000_0001.
    /// </summary>
    internal static unsafe void
	ClearBit(
		BitSet* bits,
		BitSet.BitByte* bitByte,
		uint mask)
	{
		*(sbyte*)bitByte = (sbyte)(*(byte*)bitByte & ~(int)mask);
	}

    internal static unsafe void
	ResetCache(Cache* cache)
	{
		ResetStringMap((NativeStringMap*)cache);
	}

    internal static unsafe void
	DestroyBucket(Bucket* bucket)
	{
		DestroyHandle((RefCountedHandle*)bucket);
	}

    internal static unsafe int
	HasAnyBit(BitSet* bits)
	{
		return CheckBits(bits, 1);
	}

    internal static unsafe int
	GetBitCount(BitSet* bits)
	{
		return CountSetBits(bits);
	}

    /// <summary>
    /// This method and IsBitByteInStorageAlt both pass the handle at offset 8 of the bit set to
    /// TestBitInStorage, so they return the same result.
    /// </summary>
    internal static unsafe int
	IsBitByteInStorage(
		BitSet* bits,
		BitSet.BitByte* bitByte)
	{
		return TestBitInStorage(bits, bitByte, (RefCountedHandle*)((nint)bits + 8));
	}

    internal static unsafe int
	IsBitByteInStorageAlt(
		BitSet* bits,
		BitSet.BitByte* bitByte)
	{
		return TestBitInStorage(bits, bitByte, (RefCountedHandle*)((nint)bits + 8));
	}

    /// <summary>
    /// Returns the map lookup result as is; the bucket that is found is written through the bucket
    /// out pointer.
    /// </summary>
    internal static unsafe int
	LookupCache(
		Cache* cache,
		char* key,
		Bucket** bucket)
	{
		return LookupStringMap((NativeStringMap*)cache, key, (void**)bucket);
	}

    internal static unsafe void
	ResetPool(Pool* pool)
	{
		ReleasePoolBase((PoolBase*)pool);
	}

    internal static unsafe int
	EntryHasTag(
		Entry* entry,
		byte tag)
	{
		// Only the low byte of the tag short is compared; the high byte carries a copied value.
		// CreateEntryFromRecord stores 0 there and CreateEntryFromMap stores 1.
		return (byte)(*(ushort*)((nint)entry + 20)) == tag ? 1 : 0;
	}

    internal static unsafe void
	ResetQueue(Queue* queue)
	{
		ReleaseQueueBase((QueueBase*)queue);
	}

    /// <summary>
    /// Returns 0 when FindMap finds no map for key; otherwise returns 1 only when the map's count
    /// at offset 56, the first list MapContentEquals walks, is above zero.
    /// </summary>
    internal static unsafe int
	IndexHasSlot(
		Index* index,
		RefCountedHandle* key)
	{
        Map* map;
		map = FindMap(index, key);
		if (map == null)
		{
			return 0;
		}
		return *(int*)((nint)map + 56) > 0 ? 1 : 0;
	}

    /// <summary>
    /// Only the int at offset 8 is zeroed; no memory is released here.
    /// </summary>
    internal static unsafe void
	ClearPoolBase(PoolBase* pool)
	{
		*(int*)((nint)pool + 8) = 0;
	}

    internal static unsafe void
	ClearQueueBase(QueueBase* queue)
	{
		*(int*)((nint)queue + 8) = 0;
	}

    /// <summary>
    /// Tests the count at offset 12, the same field ReleaseHashNode decrements.
    /// </summary>
    internal static unsafe int
	IsHashEmpty(HashTable* table)
	{
		return *(int*)((nint)table + 12) == 0 ? 1 : 0;
	}

    /// <summary>
    /// Attaches the handle and returns the holder unchanged so the call can be used in an
    /// expression.
    /// </summary>
    internal static unsafe Holder*
	HolderAttach(
		Holder* holder,
		DefaultHandle* handle)
	{
		AttachDefaultHandle(handle);
		return holder;
	}

    /// <summary>
    /// Returns 0 and stores the product only when it fits in 32 bits; otherwise returns a nonzero
    /// code and leaves result untouched. For example, 65536 * 65536 = 4294967296 exceeds
    /// uint.MaxValue, while 65535 * 65537 = 4294967295 just fits.
    /// </summary>
    internal static unsafe int
	MultiplyChecked(
		uint* result,
		uint left,
		uint right)
	{
        ulong product;
		product = (ulong)left * (ulong)right;
		if (product > uint.MaxValue)
		{
			return -2147024809;
		}
		*result = (uint)product;
		return 0;
	}

    internal static unsafe void*
	AllocateBytes(uint size)
	{
		return Allocate(size);
	}

    internal static unsafe void
	FreeMemory(void* memory)
	{
		FreeRaw(memory);
	}

    /// <summary>
    /// When bit 0 of the flags at offset 24 is set, the stream is reading; SerializeList,
    /// SerializeChars and SerializeItems test the same bit to choose a direction.
    /// </summary>
    internal static unsafe int
	IsStreamLoading(NativeStreamState* stream)
	{
		return *(int*)((nint)stream + 24) & 1;
	}

    internal static unsafe NativeStreamState*
	InitStreamForFile(
		NativeStreamState* stream,
		NativeFileHandle* file)
	{
		AttachStreamFile(stream, file);
		return stream;
	}

    /// <summary>
    /// Allocates 112 bytes and runs InitializeEntry. If initialization throws, constructed stays
    /// false and the finally block hands the memory to DeleteObject, while a failed allocation
    /// simply yields null. The result is returned as a NativeFileHandle pointer.
    /// </summary>
    internal static unsafe NativeFileHandle*
	CreateEntry()
	{
        Entry* memory;
		memory = (Entry*)AllocateMemory(112u);
		bool constructed = false;
        Entry* created;
		try
		{
			if (memory != null)
			{
				created = InitializeEntry(memory);
			}
			else
			{
				created = null;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				InvokeCleanup((delegate*<void*, void>)(&DeleteObject), memory);
			}
		}
		return (NativeFileHandle*)created;
	}

    internal static unsafe DefaultHandle*
	CreateSource()
	{
		return CreateDefaultHandle();
	}

    /// <summary>
    /// Builds an entry from a record, the same way as CreateEntryFromMap. The tag's low byte is 0 here,
    /// which is how EntryHasTag tells record entries (0) from map entries (1). For example, a value
    /// of 5 at offset 16 gives 0x0500.
    /// </summary>
    internal static unsafe Entry*
	CreateEntryFromRecord(
		Record* record,
		int fresh)
	{
        Entry* entry;
		if (record == null)
		{
			return null;
		}
		// A nonzero fresh allocates a new initialized entry; zero instead builds one from the text
		// of the handle at offset 4 of the record.
		if (fresh != 0)
		{
			Entry* memory = (Entry*)AllocateMemory(112u);
			bool constructed = false;
			Entry* created;
			try
			{
				if (memory != null)
				{
					created = InitializeEntry(memory);
				}
				else
				{
					created = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					InvokeCleanup((delegate*<void*, void>)(&DeleteObject), memory);
				}
			}
			entry = created;
		}
		else
		{
			entry = CreateEntryFromText(GetStorageText((StringStorage*)((nint)record + 4)));
		}
		// Skipped when creation failed, so a null entry is returned without any field being
		// touched.
		if (entry != null)
		{
			AssignHandle((RefCountedHandle*)((nint)entry + 12), (RefCountedHandle*)((nint)record + 8));
			*(short*)((nint)entry + 20) = (short)((byte)(*(int*)((nint)record + 16)) << 8);
			AssignHandle((RefCountedHandle*)((nint)entry + 76), (RefCountedHandle*)((nint)record + 20));
			*(byte*)((nint)entry + 72) = *(byte*)((nint)record + 12);
			*(byte*)((nint)entry + 73) = *(byte*)((nint)record + 13);
		}
		return entry;
	}

    /// <summary>
    /// Mirrors CreateEntryFromRecord: a nonzero fresh allocates a new entry with the same guarded
    /// 112-byte construction, and otherwise the entry is built from the text at offset 4 of the
    /// map. A null map returns null before any allocation.
    /// </summary>
    internal static unsafe Entry*
	CreateEntryFromMap(
		Map* map,
		int fresh)
	{
        Entry* entry;
		if (map == null)
		{
			return null;
		}
		if (fresh != 0)
		{
			Entry* memory = (Entry*)AllocateMemory(112u);
			bool constructed = false;
			Entry* created;
			try
			{
				if (memory != null)
				{
					created = InitializeEntry(memory);
				}
				else
				{
					created = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					InvokeCleanup((delegate*<void*, void>)(&DeleteObject), memory);
				}
			}
			entry = created;
		}
		else
		{
			entry = CreateEntryFromText(GetStorageText((StringStorage*)((nint)map + 4)));
		}
		if (entry != null)
		{
			// The tag packs the low byte of the int at map offset 76 above a low byte of 1, so a
			// value of 3 gives 0x0301. The byte at entry offset 40 takes only the low byte of the
			// int at map offset 72, so 300 becomes 44.
			AssignHandle((RefCountedHandle*)((nint)entry + 12), (RefCountedHandle*)((nint)map + 8));
			*(short*)((nint)entry + 20) = (short)((byte)(*(int*)((nint)map + 76)) << 8 | 1);
			*(byte*)((nint)entry + 72) = *(byte*)((nint)map + 12);
			*(byte*)((nint)entry + 73) = *(byte*)((nint)map + 13);
			*(sbyte*)((nint)entry + 40) = (sbyte)(*(int*)((nint)map + 72));
            // Fills the hash table at entry offset 84 from the map's list at offset 16, which is
            // the second list CopyMap rebuilds.
            FillHashTable((HashTable*)((nint)entry + 84), (NativeListHeader*)((nint)map + 16));
		}
		return entry;
	}

    internal static unsafe Entry*
	CreateTextEntry(ushort* text)
	{
		return CreateEntryFromText((char*)text);
	}

    /// <summary>
    /// Sets the head (4), the field at 8, the count (12) and the free list (16) to zero, then frees
    /// the block chain at 20 and clears that field so the table no longer refers to the freed
    /// chain.
    /// </summary>
    internal static unsafe void
	ClearHashTable(HashTable* table)
	{
        HashTable.HashNode* node;
		node = (HashTable.HashNode*)*(int*)((nint)table + 4);
		if (node != null)
		{
			do
			{
				node = (HashTable.HashNode*)*(int*)node;
			}
			while (node != null);
		}
		*(int*)((nint)table + 12) = 0;
		*(int*)((nint)table + 16) = 0;
		*(int*)((nint)table + 8) = 0;
		*(int*)((nint)table + 4) = 0;
		FreeBlockChain(*(int*)((nint)table + 20));
		*(int*)((nint)table + 20) = 0;
	}

    /// <summary>
    /// Returns the first node as a cursor, ready for NextHashKey or FindHashNode.
    /// </summary>
    internal static unsafe NativeCursor*
	GetHashBucketHead(HashTable* table)
	{
		return (NativeCursor*)*(int*)((nint)table + 4);
	}

    /// <summary>
    /// Keys are stored inline at offset 8 of each node, so the returned pointer addresses node
    /// memory, and the position moves to the next link. Unlike NextNodeItem there is no end-of-list
    /// check, so callers must stop when the position is null.
    /// </summary>
    internal static unsafe ushort*
	NextHashKey(
		HashTable* table,
		NativeCursor** position)
	{
        HashTable.HashNode* node;
		node = (HashTable.HashNode*)*(int*)position;
		*(int*)position = *(int*)node;
		return (ushort*)((nint)node + 8);
	}

    /// <summary>
    /// A null position starts the search at the head; otherwise the search starts after position,
    /// so passing the previous result continues past it. Returns null when the chain ends without a
    /// match.
    /// </summary>
    internal static unsafe NativeCursor*
	FindHashNode(
		HashTable* table,
		ushort* text,
		NativeCursor* position)
	{
        HashTable.HashNode* node;
		if (position == null)
		{
			node = (HashTable.HashNode*)*(int*)((nint)table + 4);
		}
		else
		{
			node = (HashTable.HashNode*)*(int*)position;
		}
        ushort* key;
		while (node != null)
		{
			key = (ushort*)((nint)node + 8);
			if (key == null || text == null)
			{
				ThrowInvalidState();
				return (NativeCursor*)node;
			}
			if (*key == *text)
			{
				return (NativeCursor*)node;
			}
			node = (HashTable.HashNode*)*(int*)node;
		}
		return null;
	}

    /// <summary>
    /// Writes the length in characters first, then the text as length * 2 bytes; a 5-character
    /// string writes 5 and then 10 bytes.
    /// </summary>
    internal static unsafe NativeStreamState*
	WriteString(NativeStreamState* stream, RefCountedHandle* handle)
	{
		WriteStringLength(stream, (uint)GetStorageLength((StringStorage*)handle), 1);
		WriteBytes(stream, GetStorageText((StringStorage*)handle), (uint)(GetStorageLength((StringStorage*)handle) << 1));
		return stream;
	}

    /// <summary>
    /// Items are 8 bytes each at the address stored at offset 4, and the count is at offset 8.
    /// </summary>
    internal static unsafe int
	GetListCount(List* list)
	{
		return *(int*)((nint)list + 8);
	}

    /// <summary>
    /// Frees the item array only when one is present, then zeroes offset 12 and the count so the
    /// list reads as empty.
    /// </summary>
    internal static unsafe void
	ClearList(List* list)
	{
        uint items;
		items = (uint)(*(int*)((nint)list + 4));
		if (items != 0u)
		{
			FreeMemory((void*)items);
			*(int*)((nint)list + 4) = 0;
		}
		*(int*)((nint)list + 12) = 0;
		*(int*)((nint)list + 8) = 0;
	}

    /// <summary>
    /// Valid indexes run from 0 to count - 1; index 3 maps to the array address plus 24.
    /// Out-of-range indexes go to ThrowInvalidState and return null.
    /// </summary>
    internal static unsafe Entry.EntryItem*
	GetListItem(
		List* list,
		int index)
	{
		if (index >= 0 && index < *(int*)((nint)list + 8))
		{
			return (Entry.EntryItem*)((nint)(index * 8) + *(int*)((nint)list + 4));
		}
		ThrowInvalidState();
		return null;
	}

    /// <summary>
    /// Writing emits the count and then the items. Reading resizes the list to the stored count
    /// first, because the array pointer and count passed to SerializeItems are read after the
    /// resize and must describe enough room.
    /// </summary>
    internal static unsafe void
	SerializeList(
		List* list,
		NativeStreamState* stream)
	{
		if ((*(int*)((nint)stream + 24) & 1) == 0)
		{
			WriteCount(stream, (uint)(*(int*)((nint)list + 8)));
		}
		else
		{
			ResizeList(list, (int)ReadCount(stream), -1);
		}
		SerializeItems(stream, (Entry.EntryItem*)*(int*)((nint)list + 4), *(int*)((nint)list + 8));
	}

    /// <summary>
    /// The data pointer is zeroed first. Requests up to 128 bytes point it at the inline area at
    /// offset 4 of the buffer and larger ones allocate, so a count of 100 uses the inline area and
    /// 200 allocates 200 bytes.
    /// </summary>
    internal static unsafe ByteBuffer*
	InitBuffer(
		ByteBuffer* buffer,
		uint count)
	{
		*(int*)buffer = 0;
        uint size = default;
        ulong total;
		total = count;
		if (total <= uint.MaxValue)
		{
			size = (uint)total;
		}
		else
		{
			ThrowOnError(-2147024809);
		}
		if (size > 128u)
		{
			AllocateBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return buffer;
	}

    /// <summary>
    /// Frees only when the data pointer is not the inline area, matching the choice InitBuffer and
    /// ReserveBuffer make.
    /// </summary>
    internal static unsafe void
	DisposeBuffer(ByteBuffer* buffer)
	{
		if (!(*(int*)buffer == (nint)buffer + 4))
		{
			FreeBufferData(buffer);
		}
	}

    internal static unsafe sbyte*
	GetBufferData(ByteBuffer* buffer)
	{
		return (sbyte*)*(int*)buffer;
	}

    /// <summary>
    /// The count is in characters and is doubled to bytes before the 128-byte test, so 64
    /// characters (128 bytes) stay inline and 65 characters (130 bytes) allocate. A product above
    /// uint.MaxValue goes to ThrowOnError.
    /// </summary>
    internal static unsafe WideBuffer*
	InitWideBuffer(
		WideBuffer* buffer,
		uint count)
	{
		*(int*)buffer = 0;
        uint size = default;
        ulong total;
		total = count * 2ul;
		if (total <= uint.MaxValue)
		{
			size = (uint)total;
		}
		else
		{
			ThrowOnError(-2147024809);
		}
		if (size > 128u)
		{
			AllocateWideBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return buffer;
	}

    internal static unsafe void
	DisposeWideBuffer(WideBuffer* buffer)
	{
		if (!(*(int*)buffer == (nint)buffer + 4))
		{
			FreeWideBufferData(buffer);
		}
	}

    internal static unsafe char*
	GetWideBufferData(WideBuffer* buffer)
	{
		return (char*)*(int*)buffer;
	}

    /// <summary>
    /// Makes the same choice as InitBuffer, but the data pointer is not cleared first and the
    /// address of the chosen storage is returned directly.
    /// </summary>
    internal static unsafe sbyte*
	ReserveBuffer(
		ByteBuffer* buffer,
		uint count)
	{
        uint size = default;
        ulong total;
		total = count;
		if (total <= uint.MaxValue)
		{
			size = (uint)total;
		}
		else
		{
			ThrowOnError(-2147024809);
		}
		if (size > 128u)
		{
			AllocateBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return (sbyte*)*(int*)buffer;
	}

    internal static unsafe void
	FreeBufferData(ByteBuffer* buffer)
	{
		FreeRaw((void*)*(int*)buffer);
	}

    internal static unsafe char*
	ReserveWideBuffer(
		WideBuffer* buffer,
		uint count)
	{
        uint size = default;
        ulong total;
		total = count * 2ul;
		if (total <= uint.MaxValue)
		{
			size = (uint)total;
		}
		else
		{
			ThrowOnError(-2147024809);
		}
		if (size > 128u)
		{
			AllocateWideBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return (char*)*(int*)buffer;
	}

    internal static unsafe void
	FreeWideBufferData(WideBuffer* buffer)
	{
		FreeRaw((void*)*(int*)buffer);
	}

    /// <summary>
    /// Unlike ReserveBuffer, takes size as a byte count with no overflow check.
    /// </summary>
    internal static unsafe sbyte*
	EnsureBuffer(
		ByteBuffer* buffer,
		uint size)
	{
		if (size > 128u)
		{
			AllocateBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return (sbyte*)*(int*)buffer;
	}

    /// <summary>
    /// The size here is already in bytes; ReserveWideBuffer is the variant that doubles a character
    /// count.
    /// </summary>
    internal static unsafe char*
	EnsureWideBuffer(
		WideBuffer* buffer,
		uint size)
	{
		if (size > 128u)
		{
			AllocateWideBuffer(buffer, size);
		}
		else
		{
			*(int*)buffer = (int)((nint)buffer + 4);
		}
		return (char*)*(int*)buffer;
	}

    /// <summary>
    /// A null allocation goes to ThrowOnError; the pointer is stored only after that check.
    /// </summary>
    internal static unsafe void
	AllocateBuffer(
		ByteBuffer* buffer,
		uint size)
	{
		sbyte* memory;
		memory = (sbyte*)AllocateMemory(size);
		if (memory == null)
		{
			ThrowOnError(-2147024882);
		}
		*(int*)buffer = (int)((nint)memory);
	}

    internal static unsafe void
	AllocateWideBuffer(
		WideBuffer* buffer,
		uint size)
	{
        char* memory;
		memory = (char*)AllocateMemory(size);
		if (memory == null)
		{
			ThrowOnError(-2147024882);
		}
		*(int*)buffer = (int)((nint)memory);
	}

    /// <summary>
    /// Pushes the node onto the free list at offset 16 by linking it to the old free head, then
    /// decrements the count at offset 12. When the count reaches zero, for example going from 1 to
    /// 0, the whole table is reset as in ClearHashTable, including dropping the free list and
    /// freeing the block chain.
    /// </summary>
    internal static unsafe void
	ReleaseHashNode(
		HashTable* table,
		HashTable.HashNode* node)
	{
        int remaining;
		*(int*)node = *(int*)((nint)table + 16);
		*(int*)((nint)table + 16) = (int)((nint)node);
		remaining = *(int*)((nint)table + 12) - 1;
		*(int*)((nint)table + 12) = remaining;
        HashTable.HashNode* current;
		if (remaining == 0)
		{
			current = (HashTable.HashNode*)*(int*)((nint)table + 4);
			if (current != null)
			{
				do
				{
					current = (HashTable.HashNode*)*(int*)current;
				}
				while (current != null);
			}
			*(int*)((nint)table + 12) = 0;
			*(int*)((nint)table + 16) = 0;
			*(int*)((nint)table + 8) = 0;
			*(int*)((nint)table + 4) = 0;
			FreeBlockChain(*(int*)((nint)table + 20));
			*(int*)((nint)table + 20) = 0;
		}
	}

    /// <summary>
    /// Compares only the single code unit each pointer addresses; a null pointer goes to
    /// ThrowInvalidState.
    /// </summary>
    internal static unsafe int
	CharEquals(
		ushort* left,
		ushort* right)
	{
		if (left == null || right == null)
		{
			ThrowInvalidState();
		}
		return *left == *right ? 1 : 0;
	}

    /// <summary>
    /// Same chunking as SerializeItems, for 2-byte characters. A chunk is at most 1073741823
    /// characters, which is 2147483646 bytes and still fits in an int. A zero count accepts a null
    /// pointer.
    /// </summary>
    internal static unsafe void
	SerializeChars(
		NativeStreamState* stream,
		ushort* text,
		int count)
	{
		if (count != 0 && text == null)
		{
			ThrowInvalidState();
		}
        uint remainingRead;
        uint remainingWrite;
        uint readChunk;
        uint writeChunk;
        ushort* readCursor;
		if ((*(int*)((nint)stream + 24) & 1) == 0)
		{
			remainingWrite = (uint)count;
			ushort* writeCursor = text;
			if ((uint)count > 0u)
			{
				do
				{
					if (remainingWrite < 1073741823u)
					{
						writeChunk = remainingWrite;
					}
					else
					{
						writeChunk = 1073741823u;
					}
					WriteBytes(stream, writeCursor, writeChunk * 2u);
					remainingWrite = remainingWrite - writeChunk;
					// The cursor moves by the byte count just written, so the chunks stay
					// contiguous.
					writeCursor = (ushort*)((int)(writeChunk * 2u) + (nint)writeCursor);
				}
				while (remainingWrite > 0u);
			}
		}
		else
		{
			remainingRead = (uint)count;
			readCursor = text;
			if ((uint)count > 0u)
			{
				do
				{
					if (remainingRead < 1073741823u)
					{
						readChunk = remainingRead;
					}
					else
					{
						readChunk = 1073741823u;
					}
					uint byteCount = readChunk * 2u;
					// A short read ends the loop after ThrowArchiveException(3, 0), so no further
					// chunks are requested.
					if (ReadBytes(stream, readCursor, byteCount) != byteCount)
					{
						ThrowArchiveException(3, 0);
						break;
					}
					remainingRead = remainingRead - readChunk;
					readCursor = (ushort*)((int)(readChunk * 2u) + (nint)readCursor);
				}
				while (remainingRead > 0u);
			}
		}
	}

    /// <summary>
    /// Uses the same bounds check and address arithmetic as GetListItem.
    /// </summary>
    internal static unsafe Entry.EntryItem*
	GetListItemRef(
		List* list,
		int index)
	{
		if (index >= 0 && index < *(int*)((nint)list + 8))
		{
			return (Entry.EntryItem*)((nint)(index * 8) + *(int*)((nint)list + 4));
		}
		ThrowInvalidState();
		return null;
	}

    /// <summary>
    /// Streams 8-byte items in chunks of at most 268435455 items, or 2147483640 bytes, so each byte
    /// count fits in an int. For 300000000 items the chunks are 268435455 and then 31564545. A zero
    /// count accepts a null pointer.
    /// </summary>
    internal static unsafe void
	SerializeItems(
		NativeStreamState* stream,
		Entry.EntryItem* items,
		int count)
	{
		if (count != 0 && items == null)
		{
			ThrowInvalidState();
		}
        uint remainingRead;
        uint remainingWrite;
        uint readChunk;
        uint writeChunk;
        Entry.EntryItem* readCursor;
		if ((*(int*)((nint)stream + 24) & 1) == 0)
		{
			remainingWrite = (uint)count;
			Entry.EntryItem* writeCursor = items;
			if ((uint)count > 0u)
			{
				do
				{
					if (remainingWrite < 268435455u)
					{
						writeChunk = remainingWrite;
					}
					else
					{
						writeChunk = 268435455u;
					}
					WriteBytes(stream, writeCursor, writeChunk * 8u);
					remainingWrite = remainingWrite - writeChunk;
					writeCursor = (Entry.EntryItem*)((int)(writeChunk * 8u) + (nint)writeCursor);
				}
				while (remainingWrite > 0u);
			}
		}
		else
		{
			remainingRead = (uint)count;
			readCursor = items;
			if ((uint)count > 0u)
			{
				do
				{
					if (remainingRead < 268435455u)
					{
						readChunk = remainingRead;
					}
					else
					{
						readChunk = 268435455u;
					}
					uint byteCount = readChunk * 8u;
					// A short read reports ThrowArchiveException(3, 0) and stops the loop, so
					// later chunks are not read.
					if (ReadBytes(stream, readCursor, byteCount) != byteCount)
					{
						ThrowArchiveException(3, 0);
						break;
					}
					remainingRead = remainingRead - readChunk;
					readCursor = (Entry.EntryItem*)((int)(readChunk * 8u) + (nint)readCursor);
				}
				while (remainingRead > 0u);
			}
		}
	}

    /// <summary>
    /// Returns the product when it fits in 32 bits; otherwise calls ThrowOnError, and the result
    /// stays at its default of 0.
    /// </summary>
    internal static uint
	MultiplyUInt(
		uint left,
		uint right)
	{
		ulong product = (ulong)left * (ulong)right;
        uint result = default;
		if (product <= uint.MaxValue)
		{
			result = (uint)product;
		}
		else
		{
			ThrowOnError(-2147024809);
		}
		return result;
	}

    internal static unsafe void
	ReleaseWrapper(Wrapper* wrapper)
	{
		ReleaseAllNodes((NativePtrList*)wrapper);
	}

    internal static unsafe void
	ReleaseHandle(Handle* handle)
	{
		ReleaseAllNodes((NativePtrList*)handle);
	}

    /// <summary>
    /// Each call's first argument matches the number of column values that follow it: three values,
    /// then four, then four single columns.
    /// </summary>
    internal static unsafe void
	BuildSchema(Schema* schema)
	{
		AddSchemaColumns(schema, 3, 0, 2, 1);
		AddSchemaColumns(schema, 4, 3, 11, 4, 5);
		AddSchemaColumns(schema, 1, 6);
		AddSchemaColumns(schema, 1, 7);
		AddSchemaColumns(schema, 1, 8);
		AddSchemaColumns(schema, 1, 10);
	}

    /// <summary>
    /// The block is always destroyed, but its memory is freed only when bit 0 of flags is set, so
    /// flags of 0 leave the storage to the caller. The same address is returned either way.
    /// </summary>
    internal static unsafe void*
	DeleteBlock(
		Block* block,
		uint flags)
	{
		DestroyBlock(block);
		if ((flags & 1u) != 0u)
		{
			FreeMemory(block);
		}
		return block;
	}

    /// <summary>
    /// Does the same as DeleteBlock, with the chunk treated as a Block.
    /// </summary>
    internal static unsafe void*
	DeleteChunk(
		Chunk* chunk,
		uint flags)
	{
		DestroyBlock((Block*)chunk);
		if ((flags & 1u) != 0u)
		{
			FreeMemory(chunk);
		}
		return chunk;
	}

    internal static unsafe void
	DestroyChunk(Chunk* chunk)
	{
		DestroyBlock((Block*)chunk);
	}

    /// <summary>
    /// Self-assignment returns at once. Handles at offsets 4, 8 and 20 go through AssignHandle and
    /// the ints at 16 and 24 are copied directly; CopyRecord does the same without the identity
    /// check.
    /// </summary>
    internal static unsafe Record*
	AssignRecord(
		Record* target,
		Record* source)
	{
		if (target == source)
		{
			return target;
		}
		AssignHandle((RefCountedHandle*)((nint)target + 4), (RefCountedHandle*)((nint)source + 4));
		AssignHandle((RefCountedHandle*)((nint)target + 8), (RefCountedHandle*)((nint)source + 8));
		*(int*)((nint)target + 16) = *(int*)((nint)source + 16);
		AssignHandle((RefCountedHandle*)((nint)target + 20), (RefCountedHandle*)((nint)source + 20));
		*(int*)((nint)target + 24) = *(int*)((nint)source + 24);
		return target;
	}

    internal static unsafe void
	CopyRecord(
		Record* target,
		Record* source)
	{
		AssignHandle((RefCountedHandle*)((nint)target + 4), (RefCountedHandle*)((nint)source + 4));
		AssignHandle((RefCountedHandle*)((nint)target + 8), (RefCountedHandle*)((nint)source + 8));
		*(int*)((nint)target + 16) = *(int*)((nint)source + 16);
		AssignHandle((RefCountedHandle*)((nint)target + 20), (RefCountedHandle*)((nint)source + 20));
		*(int*)((nint)target + 24) = *(int*)((nint)source + 24);
	}

    /// <summary>
    /// Compares the text of the three handles with CompareText, and the ints at 24 and 16, which
    /// are the fields the assignments copy.
    /// </summary>
    internal static unsafe int
	RecordEquals(
		Record* left,
		Record* right)
	{
		if (CompareText((RefCountedHandle*)((nint)left + 4), GetStorageText((StringStorage*)((nint)right + 4))) == 0 && CompareText((RefCountedHandle*)((nint)left + 8), GetStorageText((StringStorage*)((nint)right + 8))) == 0 && CompareText((RefCountedHandle*)((nint)left + 20), GetStorageText((StringStorage*)((nint)right + 20))) == 0 && *(int*)((nint)left + 24) == *(int*)((nint)right + 24) && *(int*)((nint)left + 16) == *(int*)((nint)right + 16))
		{
			return 1;
		}
		return 0;
	}

    internal static unsafe int
	RecordNotEquals(
		Record* left,
		Record* right)
	{
		return RecordEquals(left, right) == 0 ? 1 : 0;
	}

    internal static unsafe Map*
	AssignMap(
		Map* target,
		Map* source)
	{
		if (target == source)
		{
			return target;
		}
		CopyMap(target, source);
		return target;
	}

    /// <summary>
    /// Handles at 4 and 8 are assigned. Each target list is then cleared before the source's values
    /// are appended in order, so the target ends up with the source's sequence rather than a merge.
    /// </summary>
    internal static unsafe void
	CopyMap(
		Map* target,
		Map* source)
	{
		AssignHandle((RefCountedHandle*)((nint)target + 4), (RefCountedHandle*)((nint)source + 4));
		AssignHandle((RefCountedHandle*)((nint)target + 8), (RefCountedHandle*)((nint)source + 8));
        NativeCursor* cursor;
        NativeListHeader* secondList;
        NativeListHeader* firstList;
		// The list header at offset 44 keeps its first node at offset 48, and the header at 16
		// keeps it at 20; each node holds its value handle at offset 8.
		firstList = (NativeListHeader*)((nint)target + 44);
		ClearNativeListHeader(firstList);
		cursor = (NativeCursor*)*(int*)((nint)source + 48);
        NativeListHeader.MapNode* node;
		while (cursor != null)
		{
			node = (NativeListHeader.MapNode*)cursor;
			cursor = (NativeCursor*)*(int*)cursor;
			AddToListHeader(firstList, (RefCountedHandle*)((nint)node + 8));
		}
		secondList = (NativeListHeader*)((nint)target + 16);
		ClearNativeListHeader(secondList);
		cursor = (NativeCursor*)*(int*)((nint)source + 20);
		while (cursor != null)
		{
			node = (NativeListHeader.MapNode*)cursor;
			cursor = (NativeCursor*)*(int*)cursor;
			AddToListHeader(secondList, (RefCountedHandle*)((nint)node + 8));
		}
		*(int*)((nint)target + 72) = *(int*)((nint)source + 72);
		*(int*)((nint)target + 76) = *(int*)((nint)source + 76);
	}

    internal static unsafe int
	MapEquals(
		Map* left,
		Map* right)
	{
		// Both name handles, the ints at 72 and 76 and both lists must match. MapContentEquals
		// comes last, so the list walk runs only after the cheaper fields agree.
		if (CompareText((RefCountedHandle*)((nint)left + 4), GetStorageText((StringStorage*)((nint)right + 4))) == 0 && CompareText((RefCountedHandle*)((nint)left + 8), GetStorageText((StringStorage*)((nint)right + 8))) == 0 && *(int*)((nint)left + 72) == *(int*)((nint)right + 72) && *(int*)((nint)left + 76) == *(int*)((nint)right + 76) && MapContentEquals(left, right) != 0)
		{
			return 1;
		}
		return 0;
	}

    internal static unsafe int
	MapNotEquals(
		Map* left,
		Map* right)
	{
		return MapEquals(left, right) == 0 ? 1 : 0;
	}

    /// <summary>
    /// A list counts as equal only when its counts (offsets 56 and 28) match and a pairwise walk
    /// finds the same text at every position, so order matters: ["a", "b"] and ["b", "a"] differ.
    /// Both lists are checked before the two flags are combined.
    /// </summary>
    internal static unsafe int
	MapContentEquals(
		Map* left,
		Map* right)
	{
        NativeCursor* rightCursor;
        NativeCursor* leftCursor;
        int result;
        int secondEqual;
        int firstEqual;
        NativeListHeader.MapNode* leftNode;
        NativeListHeader.MapNode* rightNode;
		firstEqual = 0;
		secondEqual = 0;
		if (*(int*)((nint)left + 56) == *(int*)((nint)right + 56))
		{
			firstEqual = 1;
			leftCursor = (NativeCursor*)*(int*)((nint)left + 48);
			rightCursor = (NativeCursor*)*(int*)((nint)right + 48);
			while (rightCursor != null)
			{
				rightNode = (NativeListHeader.MapNode*)rightCursor;
				rightCursor = (NativeCursor*)*(int*)rightCursor;
				leftNode = (NativeListHeader.MapNode*)leftCursor;
				// If the left list ends before the right one despite equal counts, the call goes
				// to ThrowInvalidState.
				if (leftCursor == null)
				{
					ThrowInvalidState();
					break;
				}
				leftCursor = (NativeCursor*)*(int*)leftCursor;
				if (CompareText((RefCountedHandle*)((nint)leftNode + 8), GetStorageText((StringStorage*)((nint)rightNode + 8))) != 0)
				{
					firstEqual = 0;
					break;
				}
			}
		}
		if (*(int*)((nint)left + 28) == *(int*)((nint)right + 28))
		{
			secondEqual = 1;
			leftCursor = (NativeCursor*)*(int*)((nint)left + 20);
			rightCursor = (NativeCursor*)*(int*)((nint)right + 20);
			while (rightCursor != null)
			{
				rightNode = (NativeListHeader.MapNode*)rightCursor;
				rightCursor = (NativeCursor*)*(int*)rightCursor;
				leftNode = (NativeListHeader.MapNode*)leftCursor;
				if (leftCursor == null)
				{
					ThrowInvalidState();
					break;
				}
				leftCursor = (NativeCursor*)*(int*)leftCursor;
				if (CompareText((RefCountedHandle*)((nint)leftNode + 8), GetStorageText((StringStorage*)((nint)rightNode + 8))) != 0)
				{
					secondEqual = 0;
					break;
				}
			}
		}
		if (firstEqual != 0 && secondEqual != 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

    /// <summary>
    /// Returns the node whose payload is chunk, as found by FindPtrListNode over the wrapper viewed
    /// as a pointer list.
    /// </summary>
    internal static unsafe NativeCursor*
	WrapperFind(
		Wrapper* wrapper,
		Chunk* chunk)
	{
		return FindPtrListNode((NativePtrList*)wrapper, chunk);
	}
}
