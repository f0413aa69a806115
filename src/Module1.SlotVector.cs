internal unsafe partial class Module1
{
    /// <summary>
    /// Pointers in these native structures are stored as 32-bit ints. This one reads the int at
    /// offset 52 of the context and returns it as the context's node.
    /// </summary>
    internal static NativeNode* GetContextNode(NativeContext2* context) => (NativeNode*)(*(int*)((nint)context + 52));

    /// <summary>
    /// The node's lock is embedded at offset 44. UnlockNode releases the same field, so each
    /// LockNode must be paired with an UnlockNode on the same node.
    /// </summary>
    internal static void LockNode(NativeNode* node) => AcquireLock((NativeLock*)((nint)node + 44));

    internal static void UnlockNode(NativeNode* node) => ReleaseLock((NativeLock*)((nint)node + 44));

    /// <summary>
    /// Returns 0 when no device is given or when the node's handle at offset 28 is 0. Otherwise the
    /// result comes from FindHandle for that handle and device.
    /// </summary>
    internal static int FindHandleInNode(NativeNode* node, NativeDevice* device)
    {
        if (device != null)
        {
            uint handle = (uint)(*(int*)((nint)node + 28));
            if (handle != 0)
            {
                return FindHandle(handle, device);
            }
        }

        return 0;
    }

    /// <summary>
    /// A null block falls back to DefaultBlock. The buffer whose pointer sits at offset 4 is freed
    /// before the block itself, because that pointer can only be read while the block is still
    /// allocated. The result is always 0.
    /// </summary>
    internal static int FreeBlock(NativeTreeNodeList* block)
    {
        if (block == null)
        {
            block = DefaultBlock;
        }

        FreeMemory((void*)(*(int*)((nint)block + 4)));
        FreeMemory(block);

        return 0;
    }

    /// <summary>
    /// The node is first unlinked from its list, whose pointer is at offset 28. The key goes to
    /// offset 12, the flag to offset 16, and the two-int TreeKey to offset 20. The node is then
    /// relinked into the singly linked list, which is kept in ascending key order: each node's next
    /// pointer is its first int, and the list head is the list's first int. Example: inserting
    /// (1,7) into (1,5),(2,0) skips (1,5) and stops before (2,0), giving (1,5),(1,7),(2,0).
    /// </summary>
    internal static void InsertTreeNode(NativeTreeNode* node, uint key, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool flag)
    {
        NativeTreeNodeList* list = (NativeTreeNodeList*)(*(int*)((nint)node + 28));
        RemoveListNode(list, node);
        *(int*)((nint)node + 12) = (int)key;
        *(bool*)((nint)node + 16) = flag;
        TreeKey* keyField = (TreeKey*)((nint)node + 20);
        BuildTreeKey(key, keyField);
        NativeTreeNode* current = (NativeTreeNode*)(*(int*)list);
        // For an empty list, the node becomes the only entry with a null next link.
        if (current == null)
        {
            *(int*)node = 0;
            *(int*)list = (int)node;
        }
        else
        {
            NativeTreeNode* previous = null;
            int keyHigh = *(int*)keyField;
            while (true)
            {
                int currentHigh = *(int*)((nint)current + 20);
                // This is "new key <= current key", comparing the high ints first and then the low
                // ints, both as signed values. On equal keys the new node goes in front of the
                // existing one.
                if (keyHigh <= currentHigh && (keyHigh < currentHigh || *(int*)((nint)keyField + 4) <= *(int*)((nint)current + 20 + 4)))
                {
                    *(int*)node = (int)current;
                    // A null previous means the stop happened at the first node, so the head
                    // pointer itself is replaced.
                    if (previous == null)
                    {
                        *(int*)list = (int)node;
                    }
                    else
                    {
                        *(int*)previous = (int)node;
                    }

                    break;
                }

                previous = current;
                current = (NativeTreeNode*)(*(int*)current);
                // The end of the list was reached without a larger-or-equal key, so the node is
                // appended as the new tail.
                if (current == null)
                {
                    *(int*)previous = (int)node;
                    *(int*)node = 0;
                    break;
                }
            }
        }
    }

    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool TryUnlinkTreeNode(NativeTreeNode* node) => RemoveListNode((void*)(*(int*)((nint)node + 28)), node) == 0;

    /// <summary>
    /// A null node is ignored. Otherwise the node is unlinked from its active list and pushed onto
    /// the front of the list's free chain, whose head is at offset 8. The free chain is therefore
    /// last-in, first-out.
    /// </summary>
    internal static void RemoveTreeNode(NativeTreeNode* node)
    {
        if (node != null)
        {
            NativeTreeNodeList* list = (NativeTreeNodeList*)(*(int*)((nint)node + 28));
            RemoveListNode(list, node);
            *(int*)node = *(int*)((nint)list + 8);
            *(int*)((nint)list + 8) = (int)node;
        }
    }

    /// <summary>
    /// Three-way comparison in the same (high, low) signed order that InsertTreeNode uses. It
    /// returns 1 for greater, -1 for less, and 0 for equal. Example: (3,4) against (3,9) has equal
    /// highs and 4 &lt; 9, so it returns -1.
    /// </summary>
    internal static int CompareTreeKeys(TreeKey* left, TreeKey* right)
    {
        int rightLow;
        int leftLow;
        int leftHigh = *(int*)left;
        int rightHigh = *(int*)right;
        if (leftHigh > rightHigh) { return 1; }
        if (leftHigh < rightHigh) { return -1; }
        leftLow = *(int*)((nint)left + 4);
        rightLow = *(int*)((nint)right + 4);
        if (leftLow > rightLow) { return 1; }
        // The greater case has already returned, so leftLow >= rightLow here means the values are
        // equal. ~(-1) turns the result into 0.
        int result = -1;
        if (leftLow >= rightLow) { result = ~result; }
        return result;
    }

    /// <summary>
    /// Ignores the target and always reports 0.
    /// </summary>
    internal static int NoOpReleaseA(void* target)
    {
        return 0;
    }

    internal static int NoOpReleaseB(void* target)
    {
        return 0;
    }

    /// <summary>
    /// The four context field getters read the 32-bit pointers at offsets 28, 32, 36 and 40 in
    /// order. They perform no null checks on the context.
    /// </summary>
    internal static NativeFieldA* GetContextFieldA(NativeContext2* context)
    {
        return (NativeFieldA*)(*(int*)((nint)context + 28));
    }

    internal static NativeFieldB* GetContextFieldB(NativeContext2* context)
    {
        return (NativeFieldB*)(*(int*)((nint)context + 32));
    }

    internal static NativeFieldC* GetContextFieldC(NativeContext2* context)
    {
        return (NativeFieldC*)(*(int*)((nint)context + 36));
    }

    internal static NativeFieldD* GetContextFieldD(NativeContext2* context)
    {
        return (NativeFieldD*)(*(int*)((nint)context + 40));
    }

    /// <summary>
    /// Always returns 1 and does not read the context.
    /// </summary>
    internal static int IsContextActive(NativeContext2* context)
    {
        return 1;
    }

    /// <summary>
    /// The context lock is at offset 60 and must be released with UnlockContext.
    /// </summary>
    internal static void LockContext(NativeContext2* context) => AcquireLock((NativeLock*)((nint)context + 60));

    internal static void UnlockContext(NativeContext2* context) => ReleaseLock((NativeLock*)((nint)context + 60));

    /// <summary>
    /// Always returns 1 and does not read the event.
    /// </summary>
    internal static int IsEventActive(NativeEvent* nativeEvent)
    {
        return 1;
    }

    /// <summary>
    /// The event lock is at offset 152 and is paired with UnlockEvent.
    /// </summary>
    internal static void LockEvent(NativeEvent* nativeEvent) => AcquireLock((NativeLock*)((nint)nativeEvent + 152));

    internal static void UnlockEvent(NativeEvent* nativeEvent) => ReleaseLock((NativeLock*)((nint)nativeEvent + 152));

    /// <summary>
    /// Prepends a node to a singly linked list whose head pointer is at head: the node's first int
    /// takes the old head, then the head points at the node. A null node returns -1 and leaves the
    /// list unchanged.
    /// </summary>
    internal static int PushFreeNode(void* head, void* node)
    {
        if (node == null) { return -1; }
        *(int*)node = *(int*)head;
        *(int*)head = (int)node;
        return 0;
    }

    /// <summary>
    /// Searches linearly from the head, following the next link stored in each node's first int. On
    /// a match, the node's next value is copied into its predecessor, or into the head when the
    /// node is first, and 0 is returned. The removed node keeps its own next value. An empty list,
    /// a null node or an absent node all return -1.
    /// </summary>
    internal static int RemoveListNode(void* head, void* node)
    {
        ListNode* current;
        ListNode* previous;
        uint first = (uint)(*(int*)head);
        if (first == 0) { return -1; }
        if (node == null) { return -1; }
        current = (ListNode*)first;
        previous = null;
        do
        {
            if (current == node)
            {
                if (previous == null)
                {
                    *(int*)head = *(int*)current;
                }
                else
                {
                    *(int*)previous = *(int*)current;
                }

                return 0;
            }

            previous = current;
            current = (ListNode*)(*(int*)current);
        }
        while (current != null);

        return -1;
    }

    /// <summary>
    /// The span's first 64 bits are treated as a whole-second count. The getters below all derive
    /// their values from it.
    /// </summary>
    internal static TimeSpan* SetTimeSpanSeconds(TimeSpan* span, long seconds)
    {
        *(long*)span = seconds;
        return span;
    }

    /// <summary>
    /// Integer division truncates toward zero, so partial days are dropped. For negative spans,
    /// this rounds toward zero.
    /// </summary>
    internal static long GetTotalDays(TimeSpan* span) => *(long*)span / 86400;

    internal static long GetTotalHours(TimeSpan* span) => *(long*)span / 3600;

    /// <summary>
    /// Total hours minus whole days times 24. For 93,784 s: 26 hours minus 1×24 gives 2.
    /// </summary>
    internal static int GetHoursComponent(TimeSpan* span) { long seconds = *(long*)span; return (int)(seconds / 3600 - seconds / 86400 * 24); }

    internal static long GetTotalMinutes(TimeSpan* span) => *(long*)span / 60;

    /// <summary>
    /// Total minutes minus whole hours times 60. For 93,784 s: 1,563 minus 26×60 gives 3.
    /// </summary>
    internal static int GetMinutesComponent(TimeSpan* span) { long seconds = *(long*)span; return (int)(seconds / 60 - seconds / 3600 * 60); }

    internal static long GetTotalSeconds(TimeSpan* span) => *(long*)span;

    /// <summary>
    /// Remaining seconds after whole minutes. For 93,784 s: 93,784 minus 1,563×60 gives 4, so the
    /// components together read 1 day, 2 hours, 3 minutes, 4 seconds.
    /// </summary>
    internal static int GetSecondsComponent(TimeSpan* span) { long seconds = *(long*)span; return (int)(seconds - seconds / 60 * 60); }

    internal static ushort SwapBytes16(ushort value)
    {
        // The low byte is shifted up and masked to the high byte, then the old high byte is
        // shifted down into the low byte. Example: 0x1234 becomes 0x3412.
        return (ushort)((value << 8 & 65280) | value >> 8);
    }

    internal static uint SwapBytes32(uint value)
    {
        // Trace for 0x11223344. The left half gives (0x3300 | 0x33440000) << 8 = 0x44330000, with
        // the top byte shifted out. The right half gives (0x220000 | 0x1122) >> 8 = 0x2211.
        // Together the result is 0x44332211.
        return ((value & 65280) | (value << 16)) << 8 | ((value & 16711680) | (value >> 16)) >> 8;
    }

    /// <summary>
    /// The vector lock is at offset 32. The caller argument is not used by either LockVector or
    /// UnlockVector.
    /// </summary>
    internal static void LockVector(NativeVector* vector, sbyte* caller) => AcquireLock((NativeLock*)((nint)vector + 32));

    internal static void UnlockVector(NativeVector* vector, sbyte* caller) => ReleaseLock((NativeLock*)((nint)vector + 32));

    /// <summary>
    /// The vector's buffer is embedded at offset 4, so its first and last slot pointers sit at
    /// offsets 16 and 20. The byte difference is shifted right by 2 because each slot is a 4-byte
    /// pointer; a 40-byte span gives 10. The lock is held only while the two pointers are read, so
    /// the count can be out of date once the method returns.
    /// </summary>
    internal static uint GetVectorCount(NativeVector* vector)
    {
        NativeLock* lockField = (NativeLock*)((nint)vector + 32);
        AcquireLock(lockField);
        int count = *(int*)((nint)vector + 4 + 16) - *(int*)((nint)vector + 4 + 12) >> 2;
        ReleaseLock(lockField);
        return (uint)count;
    }

    /// <summary>
    /// The iterator is a pair of owner and position. Its owner field is zeroed first, and
    /// ThrowInvalidState is called when first lies past last.
    /// </summary>
    internal static VectorIterator* GetBufferBegin(VectorBuffer* buffer, VectorIterator* iterator)
    {
        NativeVector.VectorSlot** first = (NativeVector.VectorSlot**)(*(int*)((nint)buffer + 12));
        *(int*)iterator = 0;
        if (!((nuint)first <= (uint)(*(int*)((nint)buffer + 16))))
        {
            ThrowInvalidState();
        }

        *(int*)iterator = *(int*)buffer;
        *(int*)((nint)iterator + 4) = (int)first;
        return iterator;
    }

    /// <summary>
    /// Mirrors GetBufferBegin, but positions the iterator at the buffer's last pointer at offset
    /// 16, one past the final element. The same first &lt;= last check applies, as an unsigned
    /// comparison.
    /// </summary>
    internal static VectorIterator* GetBufferEnd(VectorBuffer* buffer, VectorIterator* iterator)
    {
        NativeVector.VectorSlot** last = (NativeVector.VectorSlot**)(*(int*)((nint)buffer + 16));
        *(int*)iterator = 0;
        if (!((uint)(*(int*)((nint)buffer + 12)) <= (nuint)last))
        {
            ThrowInvalidState();
        }

        *(int*)iterator = *(int*)buffer;
        *(int*)((nint)iterator + 4) = (int)last;
        return iterator;
    }

    internal static uint GetBufferSize(VectorBuffer* buffer)
    {
        // Counts elements as (last - first) / 4 without taking any lock. An empty buffer, where
        // both pointers are null, yields 0.
        return (uint)(*(int*)((nint)buffer + 16) - *(int*)((nint)buffer + 12) >> 2);
    }

    /// <summary>
    /// Both ranges must have a non-null owner, and the same one, or ThrowInvalidState is
    /// called. The result is true when the two positions differ.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsRangeNotEqual(VectorRange* left, VectorRange* right)
    {
        uint owner = (uint)(*(int*)left);
        int hasOwner;
        if (owner == 0)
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

        // Only the position fields at offset 4 are compared. The owners were already required to
        // match.
        return *(int*)((nint)left + 4) != *(int*)((nint)right + 4);
    }

    /// <summary>
    /// Frees the cell whose address is in the reference's first field. The field itself is left as
    /// it was.
    /// </summary>
    internal static void ReleaseObjectRef(ObjectRef* reference) => FreeMemory((void*)(*(int*)reference));

    /// <summary>
    /// Capacity is measured from first (offset 12) to the end of the allocation (offset 20), in
    /// 4-byte slots. A null first returns 0 without reading offset 20. Ten allocated slots span 40
    /// bytes and give 10.
    /// </summary>
    internal static uint GetBufferCapacity(VectorBuffer* buffer)
    {
        uint first = (uint)(*(int*)((nint)buffer + 12));
        int count;
        if (first == 0)
        {
            count = 0;
        }
        else
        {
            count = *(int*)((nint)buffer + 20) - (int)first >> 2;
        }

        return (uint)count;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool AllocateBuffer(VectorBuffer* buffer, uint count)
    {
        *(int*)((nint)buffer + 12) = 0;
        *(int*)((nint)buffer + 16) = 0;
        *(int*)((nint)buffer + 20) = 0;
        if (count == 0)
        {
            return false;
        }

        // 1073741823 is the same limit that GetBufferMaxSize and GetAllocatorMaxSize report. At
        // that count, count×4 is 4,294,967,292, which still fits in 32 bits.
        if (1073741823 < count)
        {
            ThrowLengthError();
        }

        // The new storage starts empty, with first equal to last. Only the capacity end moves
        // ahead by count×4 bytes; for 8 slots, that is slots + 32.
        NativeVector.VectorSlot** slots = AllocateSlots((AllocatorBase*)((nint)buffer + 8), count);
        *(int*)((nint)buffer + 12) = (int)slots;
        *(int*)((nint)buffer + 16) = (int)slots;
        *(int*)((nint)buffer + 20) = (int)((int)count * 4 + (nint)slots);
        return true;
    }

    internal static void OnBufferReallocating(VectorBuffer* buffer, NativeVector.VectorSlot** first, NativeVector.VectorSlot** last)
    {
    }

    /// <summary>
    /// The storage is freed only when first is non-null. All three pointers are then reset, so size
    /// and capacity read 0 afterwards and a second call frees nothing.
    /// </summary>
    internal static void ClearBuffer(VectorBuffer* buffer)
    {
        uint first = (uint)(*(int*)((nint)buffer + 12));
        if (first != 0)
        {
            FreeMemory((void*)first);
        }

        *(int*)((nint)buffer + 12) = 0;
        *(int*)((nint)buffer + 16) = 0;
        *(int*)((nint)buffer + 20) = 0;
    }

    /// <summary>
    /// Copies the pointer held at value into count consecutive slots. It returns destination +
    /// count×4, one past the last slot written. A count of 0 writes nothing and returns destination
    /// unchanged.
    /// </summary>
    internal static NativeVector.VectorSlot** FillBufferSlots(VectorBuffer* buffer, NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value)
    {
        NativeVector.VectorSlot** target = destination;
        uint remaining = count;
        if (0 < count)
        {
            do
            {
                *(int*)target = *(int*)value;
                remaining--;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (remaining > 0);
        }

        return (NativeVector.VectorSlot**)((int)(count * 4) + (nint)destination);
    }

    /// <summary>
    /// Allocates a 4-byte cell and stores the reference's own address in it. The cell's address is
    /// then written into the reference's first field, so each points at the other. If the
    /// allocation returns null, the field becomes 0. PlacementDelete runs only when an exception
    /// leaves the try before constructed is set.
    /// </summary>
    internal static ObjectRef* AllocateObjectRef(ObjectRef* reference, AllocatorBase* allocator)
    {
        void* memory = AllocateMemory(4);
        SlotPointer* slot;
        SlotPointer* allocation = (SlotPointer*)memory;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)reference;
                slot = (SlotPointer*)memory;
            }
            else
            {
                slot = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete(allocation, memory);
            }
        }

        *(int*)reference = (int)slot;
        return reference;
    }

    /// <summary>
    /// Frees the cell whose address is in the handle's first field, which AllocateObjectHandle set
    /// up.
    /// </summary>
    internal static void ReleaseObjectHandle(ObjectHandle* handle) => FreeMemory((void*)(*(int*)handle));

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static AllocatorBase* GetAllocatorSelf(AllocatorBase* allocator) => allocator;

    [System.Runtime.CompilerServices.SpecialName]
    internal static AllocatorBase* SelectAllocator(AllocatorBase* allocator, AllocatorBase* other) => allocator;

    /// <summary>
    /// The owner is zeroed first. The state must be non-null, and the position must lie within the
    /// state's first and last pointers (offsets 12 and 16), inclusive, or ThrowInvalidState is
    /// called. Because the range is inclusive, a position equal to last gives an end iterator.
    /// </summary>
    internal static VectorIterator* InitIteratorFromState(VectorIterator* iterator, NativeVector.VectorSlot** position, AllocatorState* state)
    {
        *(int*)iterator = 0;
        if (state == null || (uint)(*(int*)((nint)state + 12)) > (nuint)position || (nuint)position > (uint)(*(int*)((nint)state + 16)))
        {
            ThrowInvalidState();
        }

        *(int*)iterator = *(int*)state;
        *(int*)((nint)iterator + 4) = (int)position;
        return iterator;
    }

    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsRangeEqual(VectorRange* left, VectorRange* right)
    {
        uint owner = (uint)(*(int*)left);
        int hasOwner;
        if (owner == 0)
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

        return *(int*)((nint)left + 4) == *(int*)((nint)right + 4);
    }

    /// <summary>
    /// Always reports 1073741823, the same limit AllocateBuffer enforces, whatever the buffer
    /// holds.
    /// </summary>
    internal static uint GetBufferMaxSize(VectorBuffer* buffer) => 1073741823;

    /// <summary>
    /// Works like AllocateObjectRef: a 4-byte cell holds the handle's address, the handle's first
    /// field receives the cell, or 0 if the allocation returned null.
    /// </summary>
    internal static ObjectHandle* AllocateObjectHandle(ObjectHandle* handle, AllocatorBase* allocator)
    {
        void* memory = AllocateMemory(4);
        SlotPointer* slot;
        SlotPointer* allocation = (SlotPointer*)memory;
        bool constructed = false;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)handle;
                slot = (SlotPointer*)memory;
            }
            else
            {
                slot = null;
            }

            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                PlacementDelete(allocation, memory);
            }
        }

        *(int*)handle = (int)slot;
        return handle;
    }

    /// <summary>
    /// Frees the whole slot block in one call. The allocator and count are ignored.
    /// </summary>
    internal static void ReleaseSlots(AllocatorBase* allocator, NativeVector.VectorSlot** slots, uint count) => FreeMemory((void*)slots);

    /// <summary>
    /// Validates the position the same way InitIteratorFromState does, but fills a range value
    /// instead of an iterator.
    /// </summary>
    internal static VectorRange* InitRangeFromState(VectorRange* range, NativeVector.VectorSlot** position, AllocatorState* state)
    {
        *(int*)range = 0;
        if (state == null || (uint)(*(int*)((nint)state + 12)) > (nuint)position || (nuint)position > (uint)(*(int*)((nint)state + 16)))
        {
            ThrowInvalidState();
        }

        *(int*)range = *(int*)state;
        *(int*)((nint)range + 4) = (int)position;
        return range;
    }

    /// <summary>
    /// Returns the signed distance from right to left in slots, after the same owner check used by
    /// the equality tests. Example: positions base+20 and base+8 give 12 &gt;&gt; 2 = 3. Swapping
    /// them gives -3, because the shift on an int is arithmetic.
    /// </summary>
    internal static int GetRangeLength(VectorRange* left, VectorRange* right)
    {
        uint owner = (uint)(*(int*)left);
        int hasOwner;
        if (owner == 0)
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

        return *(int*)((nint)left + 4) - *(int*)((nint)right + 4) >> 2;
    }

    /// <summary>
    /// Zeroes the first int and returns the same pointer. ResetCounter does the same for a counter.
    /// </summary>
    internal static NativeFlag* ResetFlag(NativeFlag* flag)
    {
        *(int*)flag = 0;
        return flag;
    }

    internal static NativeCounter* ResetCounter(NativeCounter* counter)
    {
        *(int*)counter = 0;
        return counter;
    }

    /// <summary>
    /// Reports the same fixed maximum as GetBufferMaxSize.
    /// </summary>
    internal static uint GetAllocatorMaxSize(AllocatorBase* allocator) => 1073741823;

    internal static VectorIterator* AdvanceIterator(VectorIterator* iterator, int offset)
    {
        // The iterator is passed to AdvanceRange as a range, since both share the owner and
        // position layout. The same iterator is returned so calls can be chained.
        AdvanceRange((VectorRange*)iterator, offset);
        return iterator;
    }

    /// <summary>
    /// Copies the slots in [first, last) to destination through CopyMemoryChecked, with the
    /// destination and source sizes both equal to the byte count. It returns destination plus that
    /// byte count: 5 slots copy 20 bytes and return destination + 20. Empty or reversed ranges copy
    /// nothing.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlots(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination)
    {
        int size;
        int count = (int)((nint)last - (nint)first >> 2);
        size = count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Does nothing with the range.
    /// </summary>
    internal static void ReleaseSlotRange(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, AllocatorBase* allocator)
    {
    }

    /// <summary>
    /// Has the same fill loop as FillBufferSlots but returns nothing. The allocator is not used.
    /// </summary>
    internal static void FillSlotsWithAllocator(NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value, AllocatorBase* allocator)
    {
        NativeVector.VectorSlot** target;
        uint remaining = count;
        target = destination;
        if (0 < count)
        {
            do
            {
                *(int*)target = *(int*)value;
                remaining--;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (remaining > 0);
        }
    }

    /// <summary>
    /// Behaves like MoveSlots, computing the count as unsigned. The buffer argument is not read.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsForward(VectorBuffer* buffer, NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination)
    {
        int size;
        uint count = (uint)((nint)last - (nint)first >> 2);
        size = (int)count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Fills [first, last) with the pointer held at value. The loop stops only when target equals
    /// last, so last must be reachable from first in 4-byte steps.
    /// </summary>
    internal static void FillSlotRange(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** value)
    {
        NativeVector.VectorSlot** target = first;
        if (first != last)
        {
            do
            {
                *(int*)target = *(int*)value;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (target != last);
        }
    }

    /// <summary>
    /// Copies [first, last) so that the copy ends exactly at destinationEnd, and returns where the
    /// copy begins. Example: 3 slots with end D copy 12 bytes to D - 12 and return D - 12.
    /// </summary>
    internal static NativeVector.VectorSlot** ShiftSlotsBackward(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destinationEnd)
    {
        int size;
        NativeVector.VectorSlot** start;
        int count = (int)((nint)last - (nint)first >> 2);
        size = count * 4;
        start = (NativeVector.VectorSlot**)((nint)destinationEnd - size);
        if (count > 0)
        {
            CopyMemoryChecked(start, (uint)size, first, (uint)size);
        }

        return start;
    }

    internal static ChunkRef* GetChunkSelf(ChunkRef* chunk, AllocatorBase* allocator) => chunk;

    /// <summary>
    /// Returns the slot pointer stored at slot.
    /// </summary>
    internal static NativeVector.VectorSlot** GetSlotPointer(NativeVector.VectorSlot*** slot) => (NativeVector.VectorSlot**)(*(int*)slot);

    /// <summary>
    /// Returns the owner unchanged; both slot arguments are ignored.
    /// </summary>
    internal static SlotOwner* GetSlotOwnerSelf(SlotOwner* owner, NativeVector.VectorSlot*** first, NativeVector.VectorSlot*** second) => owner;

    /// <summary>
    /// Returns a default cursor; neither argument is read.
    /// </summary>
    internal static SlotCursor CreateSlotCursor(NativeVector.VectorSlot*** first, NativeVector.VectorSlot*** second)
    {
        SlotCursor cursor = default(SlotCursor);
        return cursor;
    }

    /// <summary>
    /// Copies the same way MoveSlots does. The owner, cursor and tag are not used.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsRange(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination, SlotOwner owner, SlotCursor cursor, AllocatorTag tag)
    {
        int count = (int)((nint)last - (nint)first >> 2);
        int size = count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Does nothing with the range.
    /// </summary>
    internal static void ReleaseSlotRangeWithCursor(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, AllocatorBase* allocator, SlotCursor cursor)
    {
    }

    /// <summary>
    /// Has the same fill loop as FillSlotsWithAllocator; the allocator, cursor and tag are unused.
    /// </summary>
    internal static void FillSlotsWithCursor(NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value, AllocatorBase* allocator, SlotCursor cursor, AllocatorTag tag)
    {
        NativeVector.VectorSlot** target;
        uint remaining = count;
        target = destination;
        if (0 < count)
        {
            do
            {
                *(int*)target = *(int*)value;
                remaining--;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (remaining > 0);
        }
    }

    /// <summary>
    /// Has the same copy and return value as MoveSlotsForward; the allocator is unused.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsToRange(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination, AllocatorBase* allocator)
    {
        int size;
        uint count = (uint)((nint)last - (nint)first >> 2);
        size = (int)count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Like FillSlotRange, but advances first itself instead of a separate cursor. The same
    /// reachability requirement for last applies.
    /// </summary>
    internal static void FillSlotRangeForward(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** value)
    {
        if (first != last)
        {
            do
            {
                *(int*)first = *(int*)value;
                first = (NativeVector.VectorSlot**)((nint)first + 4);
            }
            while (first != last);
        }
    }

    /// <summary>
    /// Returns a default copy value; the slot is not read.
    /// </summary>
    internal static SlotCopy CreateSlotCopy(NativeVector.VectorSlot*** slot)
    {
        SlotCopy copy = default(SlotCopy);
        return copy;
    }

    /// <summary>
    /// Has the same backward placement as ShiftSlotsBackward; the owner, copy and tag are ignored.
    /// </summary>
    internal static NativeVector.VectorSlot** ShiftSlotRange(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destinationEnd, SlotOwner owner, SlotCopy copy, AllocatorTag tag)
    {
        int size;
        NativeVector.VectorSlot** start;
        int count = (int)((nint)last - (nint)first >> 2);
        size = count * 4;
        start = (NativeVector.VectorSlot**)((nint)destinationEnd - size);
        if (count > 0)
        {
            CopyMemoryChecked(start, (uint)size, first, (uint)size);
        }

        return start;
    }

    /// <summary>
    /// Dereferences slot and ignores the key.
    /// </summary>
    internal static NativeVector.VectorSlot** GetSlotByKey(NativeVector.VectorSlot*** slot, SlotKey key) => (NativeVector.VectorSlot**)(*(int*)slot);

    /// <summary>
    /// Writes the pointer held at value into count consecutive slots, with no return value.
    /// </summary>
    internal static void FillSlots(NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value)
    {
        NativeVector.VectorSlot** target;
        uint remaining = count;
        target = destination;
        if (0 < count)
        {
            do
            {
                *(int*)target = *(int*)value;
                remaining--;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (remaining > 0);
        }
    }

    /// <summary>
    /// Has the same forward copy as MoveSlots; the trailing arguments are ignored.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsWithCopy(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination, AllocatorBase* allocator, SlotCopy copy, AllocatorTag tag)
    {
        int size;
        uint count = (uint)((nint)last - (nint)first >> 2);
        size = (int)count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Has the same backward placement as ShiftSlotsBackward; the extra arguments are ignored.
    /// </summary>
    internal static NativeVector.VectorSlot** ShiftSlotRangeWithCursor(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destinationEnd, SlotOwner owner, SlotCursor cursor, AllocatorTag tag)
    {
        int size;
        NativeVector.VectorSlot** start;
        int count = (int)((nint)last - (nint)first >> 2);
        size = count * 4;
        start = (NativeVector.VectorSlot**)((nint)destinationEnd - size);
        if (count > 0)
        {
            CopyMemoryChecked(start, (uint)size, first, (uint)size);
        }

        return start;
    }

    /// <summary>
    /// Returns the owner unchanged and ignores slot.
    /// </summary>
    internal static SlotOwner* GetSlotOwner(SlotOwner* owner, NativeVector.VectorSlot*** slot) => owner;

    /// <summary>
    /// Has the same count-based fill as FillSlots; the owner and tag are ignored.
    /// </summary>
    internal static void FillSlotsWithOwner(NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value, SlotOwner owner, AllocatorTag tag)
    {
        NativeVector.VectorSlot** target;
        uint remaining = count;
        target = destination;
        if (0 < count)
        {
            do
            {
                *(int*)target = *(int*)value;
                remaining--;
                target = (NativeVector.VectorSlot**)((nint)target + 4);
            }
            while (remaining > 0);
        }
    }

    /// <summary>
    /// Has the same forward copy as MoveSlots; the allocator is ignored.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsWithAllocator(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination, AllocatorBase* allocator)
    {
        int size;
        uint count = (uint)((nint)last - (nint)first >> 2);
        size = (int)count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Has the same count-based fill, decrementing count and advancing destination directly.
    /// </summary>
    internal static void FillSlotsWithTag(NativeVector.VectorSlot** destination, uint count, NativeVector.VectorSlot** value, AllocatorTag tag)
    {
        if (0 < count)
        {
            do
            {
                *(int*)destination = *(int*)value;
                count--;
                destination = (NativeVector.VectorSlot**)((nint)destination + 4);
            }
            while (count > 0);
        }
    }

    /// <summary>
    /// Has the same forward copy as MoveSlots; the allocator, cursor and tag are ignored.
    /// </summary>
    internal static NativeVector.VectorSlot** MoveSlotsWithCursorAndTag(NativeVector.VectorSlot** first, NativeVector.VectorSlot** last, NativeVector.VectorSlot** destination, AllocatorBase* allocator, SlotCursor cursor, AllocatorTag tag)
    {
        int size;
        uint count = (uint)((nint)last - (nint)first >> 2);
        size = (int)count * 4;
        nint end = size + (nint)destination;
        if (count > 0)
        {
            CopyMemoryChecked(destination, (uint)size, first, (uint)size);
        }

        return (NativeVector.VectorSlot**)end;
    }

    /// <summary>
    /// Holds ParseLock for the whole ParseUnlocked call. The result is returned only after the lock
    /// is released.
    /// </summary>
    internal static int ParseWithLock(byte* data, ParseResult** results)
    {
        AcquireLockBlock(ParseLock);
        int result = ParseUnlocked(data, results);
        ReleaseLockBlock(ParseLock);
        return result;
    }

    /// <summary>
    /// Passes the caller's pointer straight to QueryTime and returns its result.
    /// </summary>
    internal static long ReadCurrentTime(long* value) => QueryTime(value);

    /// <summary>
    /// Calls QueryTime with no output pointer and keeps only the low 32 bits of the result.
    /// </summary>
    internal static uint GetCurrentTime32() => (uint)QueryTime(null);

    internal static void DestroyLockBlock(void* lockObject) => DestroyLock((NativeLock*)lockObject);

    internal static void AcquireLockBlock(void* lockObject) => AcquireLock((NativeLock*)lockObject);

    internal static void ReleaseLockBlock(void* lockObject) => ReleaseLock((NativeLock*)lockObject);

    /// <summary>
    /// Frees the buffer at offset 8 when it is non-null, then frees the handle itself. The result
    /// is always 0.
    /// </summary>
    internal static int DisposeStringHandle(StringHandle* handle)
    {
        uint buffer = (uint)(*(int*)((nint)handle + 8));
        if (buffer != 0)
        {
            FreeMemory((void*)buffer);
        }

        FreeMemory(handle);
        return 0;
    }

    /// <summary>
    /// The data pointer is at offset 4, and its byte length is at offset 8, as
    /// SetByteArrayBinaryValue reads it.
    /// </summary>
    internal static byte* GetByteArrayData(NativeByteArray* byteArray)
    {
        return (byte*)(*(int*)((nint)byteArray + 4));
    }

    /// <summary>
    /// Storing 0 makes GetKeyAccess and AssignRegistryKey fall back to DefaultAccess.
    /// </summary>
    internal static void SetKeyAccess(NativeRegistryKey* registryKey, uint access)
    {
        *(int*)((nint)registryKey + 20) = (int)access;
    }

    /// <summary>
    /// Returns the configured access at offset 20, or DefaultAccess when that value is 0.
    /// </summary>
    internal static uint GetKeyAccess(NativeRegistryKey* registryKey)
    {
        uint configured = (uint)(*(int*)((nint)registryKey + 20));
        uint access;
        if (configured != 0)
        {
            access = configured;
        }
        else
        {
            access = DefaultAccess;
        }

        return access;
    }

    /// <summary>
    /// Assigning a registry key to itself does nothing. Otherwise its own key and event are
    /// released, then the source's key is opened again into it, using the configured access or
    /// DefaultAccess when it is 0. A failed open releases this registry key, so its key and event fields
    /// are cleared.
    /// </summary>
    internal static NativeRegistryKey* AssignRegistryKey(NativeRegistryKey* registryKey, NativeRegistryKey* source)
    {
        if (registryKey != source)
        {
            int result;
            uint access;
            uint configured = (uint)(*(int*)((nint)registryKey + 20));
            if (configured != 0)
            {
                access = configured;
            }
            else
            {
                access = DefaultAccess;
            }

            ReleaseRegistryKey(registryKey);
            // The requested rights combine the chosen access with the fixed mask 983103. The new
            // handle is written directly into offset 8, and the open's status into offset 4.
            result = OpenRegistryKey((RegistryKeyHandle*)(*(int*)((nint)source + 8)), null, 0, access | 983103, (RegistryKeyHandle**)((nint)registryKey + 8));
            *(int*)((nint)registryKey + 4) = result;
            if (result != 0)
            {
                ReleaseRegistryKey(registryKey);
            }
        }

        return registryKey;
    }

    /// <summary>
    /// Copies one backslash-delimited (92) wide-char component of path into buffer. *size gives the
    /// buffer's capacity in chars on entry and receives the chars used on return. Example: "ab\cd"
    /// with *size 8 copies "ab", sets *size to 3 and points next at 'c'. For the last component,
    /// next is left on the terminator.
    /// </summary>
    internal static uint ReadPathComponent(char* path, char** next, char* buffer, uint* size)
    {
        char* end = path;
        *(int*)next = (int)path;
        int index;
        char* source;
        ushort current;
        uint required;
        ushort first = *(ushort*)path;
        if (first != 0)
        {
            current = first;
            while (current != 92)
            {
                end = (char*)((nint)end + 2);
                current = *(ushort*)end;
                if (current == 0)
                {
                    break;
                }
            }
        }

        // The component length plus one char for the terminator. An empty path needs 1.
        required = (uint)(((nint)end - (nint)path >> 1) + 1);
        // A buffer that is too small receives no data. *size reports the needed length and the
        // method returns 234.
        if (required > *size)
        {
            *size = required;
            return 234;
        }

        index = 0;
        source = path;
        if (path < end)
        {
            do
            {
                *(ushort*)(index * 2 + (nint)buffer) = *(ushort*)source;
                index = index + 1;
                source = (char*)((nint)source + 2);
            }
            while (source < end);
        }

        *(short*)(index * 2 + (nint)buffer) = 0;
        *(int*)size = index + 1;
        // Exactly one separator is skipped. A terminator is not skipped, so repeated calls stop
        // advancing at the end of the string.
        if (*(ushort*)end != 0)
        {
            end = (char*)((nint)end + 2);
        }

        *(int*)next = (int)end;
        return 0;
    }

    /// <summary>
    /// The change-watch event at offset 12 is closed and cleared first. The key at offset 8 is
    /// closed only if it is open, with the close status stored at offset 4. The key field is zeroed
    /// in every case.
    /// </summary>
    internal static void ReleaseRegistryKey(NativeRegistryKey* registryKey)
    {
        uint key;
        uint eventHandle = (uint)(*(int*)((nint)registryKey + 12));
        if (eventHandle != 0)
        {
            CloseNativeHandle((void*)eventHandle);
            *(int*)((nint)registryKey + 12) = 0;
        }
        key = (uint)(*(int*)((nint)registryKey + 8));
        if (key != 0)
        {
            *(int*)((nint)registryKey + 4) = CloseRegistryKey(key);
        }

        *(int*)((nint)registryKey + 8) = 0;
    }

    /// <summary>
    /// Writes the string with type code 1 and a byte size that includes the terminating char:
    /// length 5 gives 5×2 + 2 = 12 bytes. The status is stored at offset 4.
    /// </summary>
    internal static void SetKeyStringValue(NativeRegistryKey* registryKey, RegistryKeyHandle* key, char* name, RefCountedHandle* value)
    {
        int length = GetStorageLength((StringStorage*)value);
        *(int*)((nint)registryKey + 4) = SetRegistryValue(key, name, 0, 1, (byte*)GetStorageText((StringStorage*)value), (uint)(length * 2 + 2));
    }

    /// <summary>
    /// The string buffer is locked for exactly length chars, passed as length×2 + 2 bytes including
    /// the terminator, and released with the same length afterwards.
    /// </summary>
    internal static void SetStringBinaryValue(NativeRegistryKey* registryKey, RefCountedHandle* name, RefCountedHandle* value)
    {
        int length = GetStorageLength((StringStorage*)value);
        char* buffer = LockStringBuffer((StringStorage*)value, length);
        SetBinaryValue(registryKey, name, (byte*)buffer, (uint)(length * 2 + 2));
        ReleaseStringBuffer((StringStorage*)value, length);
    }

    internal static void SetByteArrayBinaryValue(NativeRegistryKey* registryKey, RefCountedHandle* name, NativeByteArray* byteArray)
    {
        // Passes the array's data pointer (offset 4) and byte count (offset 8) unchanged.
        SetBinaryValue(registryKey, name, (byte*)(*(int*)((nint)byteArray + 4)), (uint)(*(int*)((nint)byteArray + 8)));
    }

    /// <summary>
    /// Writes the data with type code 3 and the given size, storing the status at offset 4.
    /// </summary>
    internal static void SetKeyBinaryValue(NativeRegistryKey* registryKey, RegistryKeyHandle* key, char* name, byte* data, uint size)
    {
        *(int*)((nint)registryKey + 4) = SetRegistryValue(key, name, 0, 3, data, size);
    }

    /// <summary>
    /// Tries the name as a value first, and only if that fails as a subkey. Offset 4 ends up
    /// holding the status of the last attempt.
    /// </summary>
    internal static void DeleteValueOrSubKey(NativeRegistryKey* registryKey, RegistryKeyHandle* key, char* name)
    {
        int result = DeleteRegistryValue(key, name);
        *(int*)((nint)registryKey + 4) = result;
        if (result != 0)
        {
            *(int*)((nint)registryKey + 4) = DeleteRegistryKey(key, name);
        }
    }

    /// <summary>
    /// The new event is stored at offset 12 before it is checked. If the watch on the key at offset
    /// 8 fails, the event is closed and the field is cleared, so GetChangeEvent returns 0. On
    /// success the event is reset, so it starts unsignaled. If creating the event fails, offset 4
    /// receives GetLastNativeError.
    /// </summary>
    internal static void StartChangeWatch(NativeRegistryKey* registryKey)
    {
        void* eventHandle = CreateNativeEvent(null, 0, 1, null);
        *(int*)((nint)registryKey + 12) = (int)eventHandle;
        if (eventHandle != null)
        {
            int result = WatchRegistryKey((RegistryKeyHandle*)(*(int*)((nint)registryKey + 8)), 1, 5, eventHandle, 1);
            *(int*)((nint)registryKey + 4) = result;
            if (result != 0)
            {
                CloseNativeHandle((void*)(*(int*)((nint)registryKey + 12)));
                *(int*)((nint)registryKey + 12) = 0;
            }
            else
            {
                ResetNativeEvent((void*)(*(int*)((nint)registryKey + 12)));
            }
        }
        else
        {
            *(int*)((nint)registryKey + 4) = (int)GetLastNativeError();
        }
    }

    /// <summary>
    /// Returns 0 when no watch is active.
    /// </summary>
    internal static void* GetChangeEvent(NativeRegistryKey* registryKey)
    {
        return (void*)(*(int*)((nint)registryKey + 12));
    }

    /// <summary>
    /// Checks the event with a zero timeout, where a wait result of 0 counts as signaled. It then
    /// re-registers the watch with the same arguments StartChangeWatch uses and stores that status.
    /// It returns 1 only when a change was seen, and 0 when no event exists.
    /// </summary>
    internal static int PollKeyChange(NativeRegistryKey* registryKey)
    {
        uint eventHandle;
        int signaled = 0;
        eventHandle = (uint)(*(int*)((nint)registryKey + 12));
        if (eventHandle != 0 && WaitForObject(eventHandle, 0) == 0)
        {
            signaled = 1;
            *(int*)((nint)registryKey + 4) = WatchRegistryKey((RegistryKeyHandle*)(*(int*)((nint)registryKey + 8)), 1, 5, (void*)(*(int*)((nint)registryKey + 12)), 1);
        }

        return signaled;
    }

    internal static uint QueryKeyInfo(NativeRegistryKey* registryKey, char* className, uint* classLength, uint* subKeyCount, uint* maxSubKeyLength, uint* maxClassLength, uint* valueCount, uint* maxValueNameLength, uint* maxValueLength, uint* securityDescriptorLength, NativeFileTime* lastWriteTime)
    {
        // Forwards the key handle at offset 8 and every output pointer; the fourth argument is
        // always null. The status is returned directly rather than stored at offset 4.
        return (uint)QueryRegistryKeyInfo((RegistryKeyHandle*)(*(int*)((nint)registryKey + 8)), className, classLength, null, subKeyCount, maxSubKeyLength, maxClassLength, valueCount, maxValueNameLength, maxValueLength, securityDescriptorLength, lastWriteTime);
    }

    internal static char* GetCharStart(char* text)
    {
        return ResolveChars(text);
    }

    internal static char* GetCharFromPointer(char** text)
    {
        // Reads the char pointer stored at text, then resolves it through ResolveChars.
        return ResolveChars((char*)(*(int*)text));
    }

    internal static uint FormatMessageText(uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** arguments)
    {
        // A direct pass-through; no argument is checked or changed.
        return FormatNativeMessage(flags, source, messageId, languageId, buffer, size, arguments);
    }

    internal static char* GetCharIdentity(char* text)
    {
        return text;
    }

    /// <summary>
    /// Writes nothing to the sink and always returns 0.
    /// </summary>
    internal static int WriteNothing(CharSink* sink, char* text)
    {
        return 0;
    }

    /// <summary>
    /// The same pass-through to QueryTime as ReadCurrentTime.
    /// </summary>
    internal static long ReadCurrentTime64(long* value) => QueryTime(value);

    internal static void AppendBytesToString(byte* bytes, int length, RefCountedHandle* target)
    {
        // The target is emptied first, so afterwards it holds only the converted bytes. A length
        // of zero or less leaves it empty.
        EmptyStorage((StringStorage*)target);
        if (length > 0)
        {
            // One extra char is reserved so the terminator can be written at index length after
            // converting length bytes into at most length chars. The buffer is then released with
            // -1 passed as its length.
            char* buffer = PrepareStringBuffer((StringStorage*)target, length + 1);
            ConvertToWide(0, 0, (sbyte*)bytes, length, buffer, length);
            *(short*)(length * 2 + (nint)buffer) = 0;
            ReleaseStringBuffer((StringStorage*)target, -1);
        }
    }

    internal static void InvokeCallbackNoOp(NativeCallback* callback)
    {
    }

    /// <summary>
    /// InitState is set before RunInitialization runs, so a nested or later call finds it non-zero
    /// and does not run the initialization again. InitResult keeps the result of the single run.
    /// </summary>
    internal static void EnsureInitialized()
    {
        if (InitState == 0)
        {
            InitState = 1;
            InitResult = RunInitialization();
        }
    }

    internal static int ParseWithMode(byte* data, uint* size, uint mode, char* buffer)
    {
        // Passes flag 1 together with the caller's mode. ParseDefault passes flag 0 and uses the
        // current *size as the mode.
        return ParseWithFlag(1, data, size, mode, buffer);
    }

    internal static int ParseDefault(byte* data, uint* size, char* buffer) => ParseWithFlag(0, data, size, *size, buffer);

    /// <summary>
    /// The capacity is stored at offset 44 without any range check.
    /// </summary>
    internal static void SetLocaleCapacity(LocaleInfo* locale, uint capacity)
    {
        *(int*)((nint)locale + 44) = (int)capacity;
    }

    /// <summary>
    /// The resource at offset 4 is closed with a second argument of 0 and then cleared, so a
    /// repeated call finds 0 and does nothing.
    /// </summary>
    internal static void ReleaseResourceHandle(NativeHandle* handle)
    {
        uint resource = (uint)(*(int*)((nint)handle + 4));
        if (resource != 0)
        {
            CloseResource(resource, 0);
            *(int*)((nint)handle + 4) = 0;
        }
    }
}
