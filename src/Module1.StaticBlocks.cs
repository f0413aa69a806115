internal partial class Module1
{
	/// <summary>
	/// A nonzero value stops NotifyMessageSource from sending anything.
	/// </summary>
	internal static int notificationsSuppressed;

	/// <summary>
	/// The access a registry key uses when none is configured (a stored 0).
	/// </summary>
	internal static uint DefaultAccess;

	/// <summary>
	/// The block FreeBlock releases when it is given none; RunInitialization makes it.
	/// </summary>
	internal unsafe static NativeTreeNodeList* DefaultBlock;

	/// <summary>
	/// 0 until EnsureInitialized starts RunInitialization, then 1.
	/// </summary>
	internal static int InitState;

	internal static int InitResult;

	private static int parseLock;
	private static int emptyChars;
	private static int typeTag;
	private static int holderDescriptor;
	private static int deviceSessionDescriptor;
	private static int sessionExDescriptor;
	private static int sessionTypeTag;
	private static int sessionDescriptor;
	private static int moduleContext;

	/// <summary>
	/// A module-wide native block kept in slot: made zeroed from the heap on first use, the same block after that.
	/// </summary>
	internal unsafe static void* GetStaticBlock(ref int slot, uint size)
	{
		if (slot == 0)
		{
			slot = (int)AllocateMemory(size);
		}
		return (void*)slot;
	}

	/// <summary>
	/// The lock ParseWithLock holds around ParseUnlocked.
	/// </summary>
	internal unsafe static void* ParseLock => GetStaticBlock(ref parseLock, 24u);

	/// <summary>
	/// Makes the module's shared block: the default block (list head +0, inner pointer +4, free chain +8). Returns 0.
	/// </summary>
	internal unsafe static int RunInitialization()
	{
		DefaultBlock = (NativeTreeNodeList*)AllocateMemory(12u);
		return 0;
	}

	// The static type data of the module's classes: one block each, the same on every call.
	internal unsafe static NativeTypeTag* GetTypeTagCore() => (NativeTypeTag*)GetStaticBlock(ref typeTag, 8u);

	internal unsafe static NativeTypeDescriptor* GetHolderDescriptorCore() => (NativeTypeDescriptor*)GetStaticBlock(ref holderDescriptor, 8u);

	internal unsafe static NativeTypeDescriptor* GetDeviceSessionDescriptorCore() => (NativeTypeDescriptor*)GetStaticBlock(ref deviceSessionDescriptor, 8u);

	internal unsafe static NativeTypeDescriptor* GetSessionExDescriptorCore() => (NativeTypeDescriptor*)GetStaticBlock(ref sessionExDescriptor, 8u);

	internal unsafe static NativeTypeTag* GetSessionTypeTagCore() => (NativeTypeTag*)GetStaticBlock(ref sessionTypeTag, 8u);

	internal unsafe static NativeTypeDescriptor* GetSessionDescriptorCore() => (NativeTypeDescriptor*)GetStaticBlock(ref sessionDescriptor, 8u);

	/// <summary>
	/// The module-wide context block.
	/// </summary>
	internal unsafe static NativeModuleContext* GetModuleContextCore() => (NativeModuleContext*)GetStaticBlock(ref moduleContext, 8u);

	/// <summary>
	/// Copies the 16-byte variant (type tag at +0, value from +8) and returns 0.
	/// </summary>
	internal unsafe static int CopyVariant(NativeVariant* target, NativeVariant* source)
	{
		*(long*)target = *(long*)source;
		*(long*)((byte*)target + 8) = *(long*)((byte*)source + 8);
		return 0;
	}

	/// <summary>
	/// The name field holds a 32-bit pointer to the name's characters.
	/// </summary>
	internal unsafe static sbyte* GetNameChars(NativeNameField* field) => (sbyte*)*(int*)field;

	/// <summary>
	/// A sync event keeps at +4 the handle of an event made from the four arguments; +0 stays 0.
	/// </summary>
	internal unsafe static NativeSyncEvent* InitSyncEvent(NativeSyncEvent* syncEvent, int initialState, int manualReset, int name, int attributes)
	{
		*(int*)syncEvent = 0;
		*(int*)((byte*)syncEvent + 4) = (int)CreateNativeEvent((void*)attributes, manualReset, initialState, (char*)name);
		return syncEvent;
	}

	/// <summary>
	/// The state of a sync event's handle: 1 when it is signaled, else 0. It is polled, never waited on.
	/// </summary>
	internal static int IsEventSignaled(int handle) => WaitForObject((uint)handle, 0u) == 0u ? 1 : 0;

	/// <summary>
	/// The window's default processing of the create message; -1 means failure.
	/// </summary>
	internal unsafe static int HandleDeviceSessionCreate(NativeDeviceSession* session, NativeCreateStruct* createStruct) => DefaultProcessing((NativeWindowObject*)session);

	internal unsafe static int GetDeviceSessionState(NativeDeviceSession* session) => IsDeviceReady(session);

	/// <summary>
	/// Releases the sync events EnsureSyncEvents made at +164 and +168 (the event, then the block) and clears both slots.
	/// </summary>
	internal unsafe static void CloseDeviceSession(NativeDeviceSession* session)
	{
		for (int offset = 164; offset <= 168; offset += 4)
		{
			int syncEvent = *(int*)((byte*)session + offset);
			if (syncEvent != 0)
			{
				CloseNativeHandle((void*)*(int*)(syncEvent + 4));
				FreeMemory((void*)syncEvent);
				*(int*)((byte*)session + offset) = 0;
			}
		}
	}

	/// <summary>
	/// A resource holder is destroyed by closing the resource it keeps at +4.
	/// </summary>
	internal unsafe static void DestroyResourceHolder(NativeResourceHolder* holder)
	{
		ReleaseResourceHandle((NativeHandle*)holder);
	}

	internal unsafe static void CloseResource(uint resource, int flags)
	{
		CloseNativeHandle((void*)resource);
	}

	internal unsafe static void CloseFrameHandle(int handle)
	{
		CloseNativeHandle((void*)handle);
	}

	/// <summary>
	/// Empties the text at +8 and clears the two words IsValidTextBuffer looks at: the set flag at +0 and the length
	/// at +4.
	/// </summary>
	internal unsafe static void ClearTextBuffer(NativeTextBuffer* buffer)
	{
		*(int*)buffer = 0;
		*(int*)((byte*)buffer + 4) = 0;
		*(short*)((byte*)buffer + 8) = 0;
	}

	/// <summary>
	/// Copies the text into the characters at +8 (at most 65 and the terminator, which end before the culture at
	/// +140), sets the flag at +0 and keeps the length at +4.
	/// </summary>
	internal unsafe static void SetText(NativeTextBuffer* buffer, char* text)
	{
		char* target = (char*)((byte*)buffer + 8);
		int length = 0;
		while (length < 65 && text[length] != '\0')
		{
			target[length] = text[length];
			length++;
		}
		target[length] = '\0';
		*(int*)buffer = 1;
		*(int*)((byte*)buffer + 4) = length;
	}

	/// <summary>
	/// The text itself, or an empty string for null.
	/// </summary>
	internal unsafe static char* ResolveChars(char* text) => text != null ? text : (char*)GetStaticBlock(ref emptyChars, 2u);

	/// <summary>
	/// 1 when the device's handle (its first word) is handle, else 0.
	/// </summary>
	internal unsafe static int FindHandle(uint handle, NativeDevice* device) => *(uint*)device == handle ? 1 : 0;

	/// <summary>
	/// Splits key into the two-int tree key, the high 16 bits first, so that CompareTreeKeys orders nodes by the
	/// key's unsigned value.
	/// </summary>
	internal unsafe static void BuildTreeKey(uint key, TreeKey* treeKey)
	{
		*(int*)treeKey = (int)(key >> 16);
		*(int*)((byte*)treeKey + 4) = (int)(key & 65535u);
	}

	/// <summary>
	/// Moves the range's position (at +4) by offset slots of 4 bytes.
	/// </summary>
	internal unsafe static void AdvanceRange(VectorRange* range, int offset)
	{
		*(int*)((byte*)range + 4) += offset * 4;
	}

	/// <summary>
	/// Storage for count slots of 4 bytes; ReleaseSlots frees it.
	/// </summary>
	internal unsafe static NativeVector.VectorSlot** AllocateSlots(AllocatorBase* allocator, uint count)
	{
		return (NativeVector.VectorSlot**)AllocateMemory(count * 4u);
	}

	/// <summary>
	/// Writes the bytes as a binary value (type 3) named name under the registry key's HKEY (+8); the result is the
	/// registry key's status (+4).
	/// </summary>
	internal unsafe static void SetBinaryValue(NativeRegistryKey* registryKey, RefCountedHandle* name, byte* data, uint size)
	{
		*(int*)((byte*)registryKey + 4) = SetRegistryValue((RegistryKeyHandle*)*(int*)((byte*)registryKey + 8), GetStorageText((StringStorage*)name), 0u, 3u, data, size);
	}

	/// <summary>
	/// Widens the *size bytes at data into buffer, one character per byte. With checkCapacity set and more bytes than
	/// capacity characters, nothing is written and 234 is returned, as in ReadPathComponent; otherwise 0. *size keeps the
	/// count written or needed.
	/// </summary>
	internal unsafe static int ParseWithFlag(int checkCapacity, byte* data, uint* size, uint capacity, char* buffer)
	{
		uint count = *size;
		if (checkCapacity != 0 && count > capacity)
		{
			return 234;
		}
		for (uint index = 0u; index < count; index++)
		{
			buffer[index] = (char)data[index];
		}
		return 0;
	}

	/// <summary>
	/// Parses the zero-terminated bytes at data into a new heap block of terminated wide text, stored in *results.
	/// Returns the number of characters.
	/// </summary>
	internal unsafe static int ParseUnlocked(byte* data, ParseResult** results)
	{
		uint length = 0u;
		while (data[length] != 0)
		{
			length++;
		}
		char* text = (char*)AllocateMemory(length * 2u + 2u);
		ParseWithFlag(0, data, &length, length, text);
		text[length] = '\0';
		*(int*)results = (int)text;
		return (int)length;
	}

	/// <summary>
	/// Constructs a fresh 112-byte entry from zero-filled memory: its texts at +4, +12 and +76 become empty; the tag,
	/// the bytes and the hash table at +84 stay zero.
	/// </summary>
	internal unsafe static Entry* InitializeEntry(Entry* entry)
	{
		InitHandle((RefCountedHandle*)((byte*)entry + 4));
		InitHandle((RefCountedHandle*)((byte*)entry + 12));
		InitHandle((RefCountedHandle*)((byte*)entry + 76));
		return entry;
	}

	/// <summary>
	/// A new entry whose text (+4) is a copy of text.
	/// </summary>
	internal unsafe static Entry* CreateEntryFromText(char* text)
	{
		Entry* entry = InitializeEntry((Entry*)AllocateMemory(112u));
		AssignChars((RefCountedHandle*)((byte*)entry + 4), text);
		return entry;
	}

	/// <summary>
	/// The index is a list of maps; the first map whose name (+4) is key, or null.
	/// </summary>
	internal unsafe static Map* FindMap(Index* index, RefCountedHandle* key)
	{
		for (int node = *(int*)((byte*)index + 4); node != 0; node = *(int*)node)
		{
			Map* map = (Map*)*(int*)(node + 8);
			if (CompareText(key, GetStorageText((StringStorage*)((byte*)map + 4))) == 0)
			{
				return map;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds a copy of each text of the list after the table's nodes, in list order, and counts them (+12). Each node
	/// (next +0, text from +8) is carried by its own block on the table's block chain (+20).
	/// </summary>
	internal unsafe static void FillHashTable(HashTable* table, NativeListHeader* list)
	{
		int* link = (int*)((byte*)table + 4);
		while (*link != 0)
		{
			link = (int*)*link;
		}
		for (int item = *(int*)((byte*)list + 4); item != 0; item = *(int*)item)
		{
			char* text = GetStorageText((StringStorage*)(item + 8));
			int length = GetStorageLength((StringStorage*)(item + 8));
			byte* block = (byte*)AllocateMemory((uint)(14 + length * 2));
			*(int*)block = *(int*)((byte*)table + 20);
			*(int*)((byte*)table + 20) = (int)block;
			char* key = (char*)(block + 12);
			for (int index = 0; index < length; index++)
			{
				key[index] = text[index];
			}
			*link = (int)(block + 4);
			link = (int*)(block + 4);
			*(int*)((byte*)table + 12) += 1;
		}
	}

	/// <summary>
	/// Frees a chain of blocks linked through their first word.
	/// </summary>
	internal unsafe static void FreeBlockChain(int block)
	{
		while (block != 0)
		{
			int next = *(int*)block;
			FreeMemory((void*)block);
			block = next;
		}
	}

	/// <summary>
	/// Appends a group of count column ids to the schema's chain of groups (first at +0; a group holds the next group
	/// at +0, the count at +4 and the ids from +8).
	/// </summary>
	internal unsafe static void AddSchemaColumns(Schema* schema, int count, params int[] columns)
	{
		int* group = (int*)AllocateMemory((uint)(8 + count * 4));
		group[1] = count;
		for (int index = 0; index < count; index++)
		{
			group[2 + index] = columns[index];
		}
		int* link = (int*)schema;
		while (*link != 0)
		{
			link = (int*)*link;
		}
		*link = (int)group;
	}

	/// <summary>
	/// Readies the container's list (at +4: head +8, tail +12, count +16) for a walk: a list whose count is 0 is left
	/// with no head and no tail.
	/// </summary>
	internal unsafe static void PrepareContainer(Container* container)
	{
		if (*(int*)((byte*)container + 16) == 0)
		{
			*(int*)((byte*)container + 8) = 0;
			*(int*)((byte*)container + 12) = 0;
		}
	}

	/// <summary>
	/// Frees the pool's buffer at +4; ClearPoolBase then zeroes its count at +8.
	/// </summary>
	internal unsafe static void ReleasePoolBase(PoolBase* pool)
	{
		int buffer = *(int*)((byte*)pool + 4);
		if (buffer != 0)
		{
			FreeMemory((void*)buffer);
			*(int*)((byte*)pool + 4) = 0;
		}
		ClearPoolBase(pool);
	}

	/// <summary>
	/// Frees the queue's buffer at +4; ClearQueueBase then zeroes its size at +8.
	/// </summary>
	internal unsafe static void ReleaseQueueBase(QueueBase* queue)
	{
		int buffer = *(int*)((byte*)queue + 4);
		if (buffer != 0)
		{
			FreeMemory((void*)buffer);
			*(int*)((byte*)queue + 4) = 0;
		}
		ClearQueueBase(queue);
	}

	/// <summary>
	/// A block is a list of pointers; destroying it frees its nodes.
	/// </summary>
	internal unsafe static void DestroyBlock(Block* block)
	{
		ReleaseAllNodes((NativePtrList*)block);
	}

	/// <summary>
	/// 1 when a byte of the bit storage (the string at +8) holds a bit equal to value: any set bit for 1, any clear
	/// bit for 0.
	/// </summary>
	internal unsafe static int CheckBits(BitSet* bits, int value)
	{
		byte* data = (byte*)GetStorageText((StringStorage*)((byte*)bits + 8));
		int size = GetStorageLength((StringStorage*)((byte*)bits + 8)) * 2;
		for (int index = 0; index < size; index++)
		{
			if (data[index] != (value != 0 ? 0 : 255))
			{
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// The number of set bits in the bit storage (the string at +8).
	/// </summary>
	internal unsafe static int CountSetBits(BitSet* bits)
	{
		byte* data = (byte*)GetStorageText((StringStorage*)((byte*)bits + 8));
		int size = GetStorageLength((StringStorage*)((byte*)bits + 8)) * 2;
		int count = 0;
		for (int index = 0; index < size; index++)
		{
			for (int value = data[index]; value != 0; value >>= 1)
			{
				count += value & 1;
			}
		}
		return count;
	}

	/// <summary>
	/// 1 when the bit byte lies in the bytes of storage, else 0.
	/// </summary>
	internal unsafe static int TestBitInStorage(BitSet* bits, BitSet.BitByte* bitByte, RefCountedHandle* storage)
	{
		byte* start = (byte*)GetStorageText((StringStorage*)storage);
		return (byte*)bitByte >= start && (byte*)bitByte < start + GetStorageLength((StringStorage*)storage) * 2 ? 1 : 0;
	}

	/// <summary>
	/// A new default handle: a 4-byte block holding its reference count, 1.
	/// </summary>
	internal unsafe static DefaultHandle* CreateDefaultHandle()
	{
		DefaultHandle* handle = (DefaultHandle*)AllocateMemory(4u);
		*(int*)handle = 1;
		return handle;
	}

	/// <summary>
	/// Takes one more reference on the handle.
	/// </summary>
	internal unsafe static void AttachDefaultHandle(DefaultHandle* handle)
	{
		*(int*)handle += 1;
	}
}
