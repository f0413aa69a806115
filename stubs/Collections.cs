// Stands in for MFC's CPtrList, CStringList and CMapStringToPtr (the collection classes in the MFC DLL).
// A list header has the head node at +4, the tail node at +8 and the count at +12; a node has the next node
// at +0, the previous node at +4 and the item at +8 (a pointer in a CPtrList, a CString in a CStringList).
// The map keeps its associations in one chain: the first at +4, the count at +12; an association has the
// next at +0, the key (a CString) at +4 and the value at +8. Every node and association is its own heap block.

internal unsafe partial class Module1
{
	/// <summary>CPtrList::InsertAfter: a new node holding data after position (null: after the tail).</summary>
	internal static NativeCursor* InsertNodeAfter(NativePtrList* list, NativeCursor* position, void* data)
	{
		int previous = position != null ? (int)position : *(int*)((byte*)list + 8);
		int next = previous != 0 ? *(int*)previous : *(int*)((byte*)list + 4);
		byte* node = (byte*)Allocate(12u);
		*(int*)node = next;
		*(int*)(node + 4) = previous;
		*(int*)(node + 8) = (int)data;
		*(int*)(previous != 0 ? (byte*)previous : (byte*)list + 4) = (int)node;
		*(int*)(next != 0 ? (byte*)next + 4 : (byte*)list + 8) = (int)node;
		*(int*)((byte*)list + 12) += 1;
		return (NativeCursor*)node;
	}

	/// <summary>CPtrList::AddTail; returns the new node.</summary>
	internal static void* AddTailNode(NativePtrList* list, void* data) => InsertNodeAfter(list, null, data);

	/// <summary>CPtrList::Find: the first node holding data, or null.</summary>
	internal static NativeCursor* FindPtrListNode(NativePtrList* list, void* data)
	{
		int node = *(int*)((byte*)list + 4);
		while (node != 0 && *(int*)(node + 8) != (int)data)
		{
			node = *(int*)node;
		}
		return (NativeCursor*)node;
	}

	/// <summary>CPtrList::RemoveAll: frees every node; the items are not touched.</summary>
	internal static void ReleaseAllNodes(NativePtrList* list)
	{
		int node = *(int*)((byte*)list + 4);
		while (node != 0)
		{
			int next = *(int*)node;
			FreeRaw((void*)node);
			node = next;
		}
		*(int*)((byte*)list + 4) = 0;
		*(int*)((byte*)list + 8) = 0;
		*(int*)((byte*)list + 12) = 0;
	}

	/// <summary>CStringList::AddTail: a new node at the tail holding a copy of value; returns the node.</summary>
	internal static NativeCursor* AddToListHeader(NativeListHeader* list, RefCountedHandle* value)
	{
		// The new node's item is 0, the empty string, before the copy.
		NativeCursor* node = InsertNodeAfter((NativePtrList*)list, null, null);
		AssignHandle((RefCountedHandle*)((byte*)node + 8), value);
		return node;
	}

	/// <summary>CStringList::RemoveAll: destroys every string and frees every node.</summary>
	internal static void ClearNativeListHeader(NativeListHeader* list)
	{
		for (int node = *(int*)((byte*)list + 4); node != 0; node = *(int*)node)
		{
			DestroyHandle((RefCountedHandle*)(node + 8));
		}
		ReleaseAllNodes((NativePtrList*)list);
	}

	/// <summary>CMapStringToPtr::Lookup: 1 and the key's value in *value, or 0 with *value untouched.</summary>
	internal static int LookupStringMap(NativeStringMap* map, char* key, void** value)
	{
		for (int association = *(int*)((byte*)map + 4); association != 0; association = *(int*)association)
		{
			if (CompareText((RefCountedHandle*)(association + 4), key) == 0)
			{
				*value = (void*)*(int*)(association + 8);
				return 1;
			}
		}
		return 0;
	}

	/// <summary>CMapStringToPtr::RemoveAll: destroys every key and frees every association.</summary>
	internal static void ResetStringMap(NativeStringMap* map)
	{
		int association = *(int*)((byte*)map + 4);
		while (association != 0)
		{
			int next = *(int*)association;
			DestroyHandle((RefCountedHandle*)(association + 4));
			FreeRaw((void*)association);
			association = next;
		}
		*(int*)((byte*)map + 4) = 0;
		*(int*)((byte*)map + 12) = 0;
	}
}
