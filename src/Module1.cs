/*
 * Thin helpers over native blocks, read and written at fixed byte offsets, for a 32-bit layout:
 * pointers and GCHandle values are stored and read as 4-byte ints. Window helpers take the window
 * handle from offset 32 of an object and pass it to SendMessage, PostMessage, EnableWindow or
 * ShowWindow. GCHandle slots link native holders to a managed ManagedContext and to a string
 * array; each slot must hold a live handle from an Alloc call before any Get, Set or Clear, and
 * must be freed once. Failing statuses from copies and stream transfers go to ThrowOnError or
 * ThrowArchiveException. The static notificationsSuppressed flag gates NotifyMessageSource.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Returns place unchanged and ignores size, so an object is built in memory the caller already
	/// owns.
	/// </summary>
	internal unsafe static void* PlacementNew(uint size, void* place)
	{
		return place;
	}

	internal unsafe static void PlacementDelete(void* block, void* place)
	{
	}

	internal unsafe static int SendWindowMessage(ActiveWindow* window, uint message, uint wParam, int lParam)
	{
		return SendMessage(window, message, wParam, lParam);
	}

	internal static void ThrowOnError(int hresult)
	{
		// Only this one status is sent to ThrowOutOfMemory. Every other value, zero included, goes
		// to ThrowHResult. The callers in this file pass only negative statuses.
		if (hresult == -2147024882)
		{
			ThrowOutOfMemory();
		}
		ThrowHResult(hresult);
	}

	[SpecialName]
	internal unsafe static NativeIntPtrBox* CopyIntPtrBox(NativeIntPtrBox* target, NativeIntPtrBox* source)
	{
		// The box's first pointer-sized field is the wide string. A null source gives a null
		// target without allocating.
		char* text = *(char**)source;
		char* copy;
		if (text == null)
		{
			copy = null;
		}
		else
		{
			copy = DuplicateWideString(text, GetWideLength(text));
		}
		*(char**)target = copy;
		// A non-null source with a null copy means the duplicate failed. The target already holds
		// null here, and the out-of-memory status makes ThrowOnError call ThrowOutOfMemory.
		if (*(char**)source != null && copy == null)
		{
			ThrowOnError(-2147024882);
		}
		return target;
	}

	internal unsafe static char* DuplicateBoxString(NativeIntPtrBox* box)
	{
		char* text = *(char**)box;
		if (text == null)
		{
			return null;
		}
		return DuplicateWideString(text, GetWideLength(text));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsBoxEmpty(NativeIntPtrBox* box)
	{
		// Reads only the first 4 bytes, which hold the string pointer in this 32-bit layout. Zero
		// means no string.
		return *(int*)box == 0;
	}

	[SpecialName]
	internal unsafe static NativeResultBlock* CopyResultBlock(NativeResultBlock* target, NativeResultBlock* source)
	{
		*(short*)target = 0;
		// The tag at offset 0 was set to 0 first, so CopyVariant sees an empty target. On failure
		// the block is tagged 10 with the status at offset 8 before the throw, so a caller that
		// catches it still finds the error recorded.
		int status = CopyVariant((NativeVariant*)target, (NativeVariant*)source);
		if (status < 0)
		{
			*(short*)target = 10;
			*(int*)((byte*)target + 8) = status;
			ThrowOnError(status);
		}
		return target;
	}

	internal unsafe static int TryAssignVariant(NativeResultBlock* target, NativeVariant* source)
	{
		// Unlike AssignVariant, a negative status is returned to the caller and the block is not
		// tagged.
		return CopyVariant((NativeVariant*)target, source);
	}

	internal unsafe static void AssignVariant(NativeResultBlock* target, NativeVariant* source)
	{
		// Unlike CopyResultBlock, this does not zero the tag before the copy. On failure it tags
		// the block the same way and throws.
		int status = CopyVariant((NativeVariant*)target, source);
		if (status < 0)
		{
			*(short*)target = 10;
			*(int*)((byte*)target + 8) = status;
			ThrowOnError(status);
		}
	}

	internal unsafe static NativeLongBox* InitLongBoxNow(NativeLongBox* box)
	{
		*(long*)box = GetTime(0);
		return box;
	}

	internal unsafe static NativeLongBox* InitLongBoxZero(NativeLongBox* box)
	{
		*(long*)box = 0L;
		return box;
	}

	internal unsafe static NativeLongBox* InitLongBox(NativeLongBox* box, long value)
	{
		*(long*)box = value;
		return box;
	}

	internal unsafe static long GetLongBoxValue(NativeLongBox* box)
	{
		return *(long*)box;
	}

	[SpecialName]
	internal unsafe static NativeLongRef* CopyLongRef(NativeLongRef* target, NativeLongRef* source)
	{
		*(long*)target = *(long*)source;
		return target;
	}

	internal unsafe static NativeCursor* GetListHead(NativeListHeader* list)
	{
		// The list header keeps its head node pointer at offset 4. The cursor starts there and is
		// advanced by NextListItem.
		return *(NativeCursor**)((byte*)list + 4);
	}

	internal unsafe static RefCountedHandle* NextListItem(NativeListHeader* list, NativeCursor** cursor)
	{
		// Each node starts with its next pointer, and its payload begins 8 bytes in. A null cursor
		// means the caller read past the end, which raises ThrowInvalidState.
		NativeListHeader.Node* node = *(NativeListHeader.Node**)cursor;
		if (node == null)
		{
			ThrowInvalidState();
		}
		*(NativeListHeader.Node**)cursor = *(NativeListHeader.Node**)node;
		return (RefCountedHandle*)((byte*)node + 8);
	}

	internal static int GetDefaultValue()
	{
		return 0;
	}

	internal unsafe static NativeFileHandle* GetFileHandleSelf(NativeFileHandle* handle)
	{
		return handle;
	}

	internal unsafe static void DestroyFileHandle(NativeFileHandle* handle)
	{
	}

	internal unsafe static void AttachStreamState(NativeFileHandle* handle, NativeStreamState* stream)
	{
	}

	internal unsafe static void DeleteObject(void* block)
	{
		FreeMemory(block);
	}

	internal unsafe static void* AllocateMemory(uint size)
	{
		return Allocate(size);
	}

	internal unsafe static void CloseFileHandle(NativeFileHandle* handle)
	{
	}

	internal unsafe static void ApplyFileOptions(NativeFileHandle* handle, NativeFileOptions* options)
	{
	}

	internal unsafe static int IsStreamFlagClear(NativeStreamState* stream)
	{
		// Returns 1 when bit 0 of the int at offset 24 is clear and 0 when it is set. WriteEntries
		// tests the same bit to choose between writing and reading.
		return ~*(int*)((byte*)stream + 24) & 1;
	}

	[SpecialName]
	internal unsafe static NativeStreamState* AssignStreamState(NativeStreamState* target, NativeStreamState* source)
	{
		// Only the handle embedded at offset 20 of the target is set up.
		InitHandle((RefCountedHandle*)((byte*)target + 20));
		return target;
	}

	internal unsafe static void WriteOrFail(NativeStreamState* stream, void* data, uint length)
	{
		// A short write of any size raises archive error 3.
		if (WriteBytes(stream, data, length) != length)
		{
			ThrowArchiveException(3, 0);
		}
	}

	[SpecialName]
	internal unsafe static NativeFileOptions* CopyFileOptions(NativeFileOptions* target, NativeFileOptions* source)
	{
		return target;
	}

	internal unsafe static NativeTaskInfo* GetTaskInfo()
	{
		// Reads the pointer at offset 4 of the thread data. GetCurrentContextBlock reads the same
		// slot under another type.
		return *(NativeTaskInfo**)((byte*)GetThreadData() + 4);
	}

	internal unsafe static ActiveWindow* GetObjectWindow(NativeWindowObject* window)
	{
		// Only this accessor accepts a null window. The send, post and enable helpers below read
		// offset 32 without a check.
		if (window == null)
		{
			return null;
		}
		return *(ActiveWindow**)((byte*)window + 32);
	}

	internal unsafe static int SendObjectMessage(NativeWindowObject* window, uint message, uint wParam, int lParam)
	{
		return SendMessage(*(ActiveWindow**)((byte*)window + 32), message, wParam, lParam);
	}

	internal unsafe static int SendObjectMessageDirect(NativeWindowObject* window, uint message, uint wParam, int lParam)
	{
		return SendMessage(*(ActiveWindow**)((byte*)window + 32), message, wParam, lParam);
	}

	internal unsafe static int PostObjectMessage(NativeWindowObject* window, uint message, uint wParam, int lParam)
	{
		return PostMessage(*(ActiveWindow**)((byte*)window + 32), message, wParam, lParam);
	}

	internal unsafe static int HandleWindowCreate(NativeWindowObject* window, NativeCreateStruct* createStruct)
	{
		return DefaultProcessing(window);
	}

	internal unsafe static void ApplyWriterState(NativeWindowObject* window, NativeWriterState* state)
	{
	}

	internal unsafe static void DisableObjectWindow(NativeWindowObject* window)
	{
		EnableWindow(*(ActiveWindow**)((byte*)window + 32), 0);
	}

	internal unsafe static void EnableObjectWindow(NativeWindowObject* window)
	{
		EnableWindow(*(ActiveWindow**)((byte*)window + 32), 1);
	}

	internal unsafe static void* GetBlockData(NativeBlockHandle* block)
	{
		return (byte*)block + 4;
	}

	internal unsafe static NativeContextLink* GetContextLink(NativeContextBlock* context)
	{
		return *(NativeContextLink**)((byte*)context + 192);
	}

	internal unsafe static int GetContextField200(NativeContextBlock* context)
	{
		return *(int*)((byte*)context + 200);
	}

	internal unsafe static NativeContextBlock* GetCurrentContextBlock()
	{
		return *(NativeContextBlock**)((byte*)GetThreadData() + 4);
	}

	[SpecialName]
	internal unsafe static AllocatorState* CopyAllocatorState(AllocatorState* target, AllocatorState* source)
	{
		return target;
	}

	internal unsafe static sbyte* GetSourceName(NativeNameSource* source)
	{
		return GetNameChars((NativeNameField*)((byte*)source + 12));
	}

	internal unsafe static sbyte* GetHolderName(NativeNameHolder* holder)
	{
		return GetNameChars((NativeNameField*)((byte*)holder + 12));
	}

	internal unsafe static LocaleNameBlock* GetLocaleName(LocaleInfo* locale)
	{
		return (LocaleNameBlock*)((byte*)locale + 8);
	}

	internal unsafe static LocaleKind GetLocaleKind(LocaleInfo* locale)
	{
		return (LocaleKind)(*(int*)((byte*)locale + 48));
	}

	internal unsafe static NativeTypeTag* GetTypeTag()
	{
		return GetTypeTagCore();
	}

	internal unsafe static NativeTypeDescriptor* GetHolderDescriptor(NativeGcHandleHolder* holder)
	{
		return GetHolderDescriptorCore();
	}

	internal unsafe static int CheckHolderState(NativeGcHandleHolder* holder, NativeCreateStruct* createStruct)
	{
		int result;
		// Returns 1 unless DefaultProcessing returns -1.
		if (DefaultProcessing((NativeWindowObject*)holder) != -1)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static int ReleaseHandles(NativeGcHandleHolder* holder, uint flags, int keepContext)
	{
		// Both managed slots are emptied first: the context at offset 92 (disposed if disposable)
		// and the names array at offset 100.
		ClearManagedTarget(holder);
		ClearNamesTarget(holder);
		ContextChangeKind kind;
		if (keepContext != 0)
		{
			// With keepContext set, the slot gets a fresh ManagedContext with both bounds null and
			// the event is recorded as Reset. Otherwise the native buffer at offset 96 is freed
			// and zeroed, and the event is recorded as Released.
			GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)holder + 92)));
			handle.Target = new ManagedContext();
			((ManagedContext)handle.Target).PrimaryBounds = null;
			((ManagedContext)handle.Target).SecondaryBounds = null;
			kind = ContextChangeKind.Reset;
		}
		else
		{
			void* buffer = (void*)*(int*)((byte*)holder + 96);
			if (buffer != null)
			{
				FreeMemory(buffer);
				*(int*)((byte*)holder + 96) = 0;
			}
			kind = ContextChangeKind.Released;
		}
		// The event is tagged with the holder's name, held as a string at offset 84.
		ContextEventLog.Record(new string(GetStorageText((StringStorage*)((byte*)holder + 84))), kind);
		return 1;
	}

	internal unsafe static void NotifyHolderChanged(NativeGcHandleHolder* holder, int value)
	{
		ActiveWindow* window;
		// A null holder gives a null window, so IsWindowValid decides whether anything is sent.
		if (holder == null)
		{
			window = null;
		}
		else
		{
			window = *(ActiveWindow**)((byte*)holder + 32);
		}
		if (IsWindowValid(window) != 0)
		{
			// A nonzero value is sent with SendMessage and passed as lParam. Zero is posted with
			// PostMessage and an lParam of 0.
			if (value != 0)
			{
				SendMessage(*(ActiveWindow**)((byte*)holder + 32), 33806u, 0u, value);
			}
			else
			{
				PostMessage(*(ActiveWindow**)((byte*)holder + 32), 33806u, 0u, 0);
			}
		}
	}

	internal unsafe static int RaiseHolderEvent(NativeGcHandleHolder* holder, uint flags, int code)
	{
		// The code is cast straight to ContextEventCode with no range check, and flags is not
		// used.
		ContextEventLog.Record(new string(GetStorageText((StringStorage*)((byte*)holder + 84))), (ContextEventCode)code);
		return 1;
	}

	internal unsafe static void PostHolderUpdate(NativeGcHandleHolder* holder, int value)
	{
		PostMessage(*(ActiveWindow**)((byte*)holder + 32), 33807u, 0u, value);
	}

	internal unsafe static void SetManagedContext(NativeGcHandleHolder* holder, ManagedContext context)
	{
		// Copies the given context into a new ManagedContext owned by the slot at offset 92, never
		// storing the caller's object. Key, Mode and State are copied, and each bounds pair is
		// rebuilt field by field, so the two objects share no bounds instance. Both PrimaryBounds
		// and SecondaryBounds must be non-null, since their members are read directly.
		if (context != null)
		{
			ClearManagedTarget(holder);
			GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)holder + 92)));
			handle.Target = new ManagedContext();
			ManagedContext target = (ManagedContext)handle.Target;
			target.Key = context.Key;
			target.Mode = context.Mode;
			target.State = context.State;
			ManagedBoundsPair primary = new ManagedBoundsPair();
			ManagedBounds primaryRange = new ManagedBounds();
			primaryRange.Maximum = context.PrimaryBounds.Range.Maximum;
			primaryRange.Minimum = context.PrimaryBounds.Range.Minimum;
			primary.Offset = context.PrimaryBounds.Offset;
			primary.Length = context.PrimaryBounds.Length;
			primary.Range = primaryRange;
			target.PrimaryBounds = primary;
			ManagedBoundsPair secondary = new ManagedBoundsPair();
			ManagedBounds secondaryRange = new ManagedBounds();
			secondaryRange.Maximum = context.SecondaryBounds.Range.Maximum;
			secondaryRange.Minimum = context.SecondaryBounds.Range.Minimum;
			secondary.Offset = context.SecondaryBounds.Offset;
			secondary.Length = context.SecondaryBounds.Length;
			secondary.Range = secondaryRange;
			target.SecondaryBounds = secondary;
		}
		else
		{
			// A null context only empties the slot, leaving its Target null.
			ClearManagedTarget(holder);
		}
	}

	internal unsafe static void ClearManagedTarget(NativeGcHandleHolder* holder)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)holder + 92)));
		// An IDisposable target is disposed before the slot is cleared. The names slot in
		// ClearNamesTarget is only cleared, with no dispose.
		if (handle.Target != null)
		{
			IDisposable disposable = handle.Target as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
			handle.Target = null;
		}
	}

	internal unsafe static void ClearNamesTarget(NativeGcHandleHolder* holder)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)holder + 100)));
		if (handle.Target != null)
		{
			handle.Target = null;
		}
	}

	internal unsafe static void CopyStringArray(NativeGcHandleHolder* holder, string[] values)
	{
		// The slot gets a new array of the same length, and string references are copied across.
		// The caller's array is not stored, so later changes to it do not reach the slot. A null
		// values throws at GetLength.
		ClearNamesTarget(holder);
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)holder + 100)));
		handle.Target = new string[values.GetLength(0)];
		values.CopyTo((string[])handle.Target, 0);
		ContextEventLog.Record(new string(GetStorageText((StringStorage*)((byte*)holder + 84))), ContextEventCode.ListUpdated);
	}

	[DebuggerStepThrough]
	internal unsafe static NativeContextRef* AllocContextRef(NativeContextRef* reference)
	{
		*(void**)reference = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
		return reference;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeContextRef(NativeContextRef* reference)
	{
		// Frees the handle and zeroes the field, so the reference must not be read, set or freed
		// again after this.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		handle.Free();
		*(int*)reference = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static NativeContextRef* SetContextRef(NativeContextRef* reference, ManagedContext value)
	{
		// Replaces the target of the existing handle. No handle is allocated or freed here.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		handle.Target = value;
		return reference;
	}

	internal unsafe static ManagedContext GetContextRef(NativeContextRef* reference)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		// The cast throws if the slot holds something other than a ManagedContext, and returns
		// null for an empty slot.
		return (ManagedContext)handle.Target;
	}

	internal unsafe static ManagedContext GetContextRefTarget(NativeContextRef* reference)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		return (ManagedContext)handle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static NativeNamesRef* AllocNamesRef(NativeNamesRef* reference)
	{
		*(void**)reference = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToPointer();
		return reference;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeNamesRef(NativeNamesRef* reference)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		handle.Free();
		*(int*)reference = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static NativeNamesRef* SetNamesRef(NativeNamesRef* reference, string[] values)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		// Stores the caller's array itself. CopyStringArray stores a copy instead.
		handle.Target = values;
		return reference;
	}

	internal unsafe static string[] GetNamesRef(NativeNamesRef* reference)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(void**)reference));
		return (string[])handle.Target;
	}

	internal unsafe static NativeModuleContext* GetModuleContext()
	{
		return GetModuleContextCore();
	}

	internal unsafe static NativeCursor* GetEntryListHead(NativeEntryList* list)
	{
		return *(NativeCursor**)((byte*)list + 4);
	}

	internal unsafe static NativeEntry* NextEntry(NativeEntryList* list, NativeCursor** cursor)
	{
		// Uses the same node layout as NextListItem, next pointer first and payload at offset 8,
		// but with no null check. The cursor must not be null.
		NativeEntryList.Node* node = *(NativeEntryList.Node**)cursor;
		*(NativeEntryList.Node**)cursor = *(NativeEntryList.Node**)node;
		return (NativeEntry*)((byte*)node + 8);
	}

	internal unsafe static void WriteEntries(NativeStreamState* stream, NativeEntry* entries, int count)
	{
		// A null array is accepted only when count is 0.
		if (count != 0 && entries == null)
		{
			ThrowInvalidState();
		}
		uint remaining = (uint)count;
		NativeEntry* current = entries;
		// Bit 0 of the int at offset 24 chooses the direction: clear writes the entries, set reads
		// into them.
		if ((*(int*)((byte*)stream + 24) & 1) == 0)
		{
			while (remaining > 0u)
			{
				// Each entry is 24 bytes. The chunk cap keeps chunk * 24 at most 89478485 * 24 =
				// 2147483640, below 2^31. For example, 100000000 entries go out as 89478485 and
				// then 10521515.
				uint chunk = remaining < 89478485u ? remaining : 89478485u;
				uint bytes = chunk * 24u;
				WriteBytes(stream, current, bytes);
				remaining -= chunk;
				// Advances by the bytes just moved, so the next chunk starts right after them.
				current = (NativeEntry*)((byte*)current + bytes);
			}
		}
		else
		{
			while (remaining > 0u)
			{
				uint chunk = remaining < 89478485u ? remaining : 89478485u;
				uint bytes = chunk * 24u;
				// In this path a short read raises I/O error 3 and stops, and the remaining
				// entries are not read.
				if (ReadBytes(stream, current, bytes) != bytes)
				{
					ThrowArchiveException(3, 0);
					return;
				}
				remaining -= chunk;
				current = (NativeEntry*)((byte*)current + bytes);
			}
		}
	}

	internal unsafe static NativeQuad* InitQuad(NativeQuad* quad, int first, int second, int third, int fourth)
	{
		*(int*)quad = first;
		*(int*)((byte*)quad + 4) = second;
		*(int*)((byte*)quad + 8) = third;
		*(int*)((byte*)quad + 12) = fourth;
		return quad;
	}

	internal unsafe static int IsSyncEventSignaled(NativeSyncEvent* syncEvent)
	{
		// Checks the event kept at offset 4 of the block.
		return IsEventSignaled(*(int*)((byte*)syncEvent + 4));
	}

	internal unsafe static LocaleData* GetLocaleData(LocaleInfo* locale)
	{
		return *(LocaleData**)((byte*)locale + 4);
	}

	internal unsafe static NativeTypeDescriptor* GetDeviceSessionDescriptor(NativeDeviceSession* session)
	{
		return GetDeviceSessionDescriptorCore();
	}

	internal unsafe static int EnsureSyncEvents(NativeDeviceSession* session)
	{
		int created = 0;
		// Creates the two events only when the slot at offset 164 is empty. Offset 168 is not
		// checked. Returns 1 only on the call that created them.
		if (*(int*)((byte*)session + 164) == 0)
		{
			NativeSyncEvent* firstBlock = (NativeSyncEvent*)Allocate(8u);
			NativeSyncEvent* first;
			try
			{
				// A null allocation stores a null event with no throw. If InitSyncEvent throws,
				// its block is freed and the exception is rethrown.
				first = firstBlock != null ? InitSyncEvent(firstBlock, 0, 1, 0, 0) : null;
			}
			catch
			{
				DeleteObject(firstBlock);
				throw;
			}
			*(NativeSyncEvent**)((byte*)session + 164) = first;
			// If this second init throws, the first event is already stored at offset 164, so a
			// later call sees 164 as set and does not try again.
			NativeSyncEvent* secondBlock = (NativeSyncEvent*)Allocate(8u);
			NativeSyncEvent* second;
			try
			{
				second = secondBlock != null ? InitSyncEvent(secondBlock, 0, 1, 0, 0) : null;
			}
			catch
			{
				DeleteObject(secondBlock);
				throw;
			}
			*(NativeSyncEvent**)((byte*)session + 168) = second;
			created = 1;
		}
		return created;
	}

	internal unsafe static int IsDeviceReady(NativeDeviceSession* session)
	{
		int result;
		uint handle = *(uint*)((byte*)session + 84);
		// A zero handle at offset 84 means not ready, without calling IsHandleOpen.
		if (handle != 0u && IsHandleOpen(handle) != 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static NativeTypeDescriptor* GetSessionExDescriptor(NativeDeviceSessionEx* session)
	{
		return GetSessionExDescriptorCore();
	}

	internal unsafe static int CheckSessionEx(NativeDeviceSessionEx* session, NativeCreateStruct* createStruct)
	{
		int result = -1;
		if (HandleDeviceSessionCreate((NativeDeviceSession*)session, createStruct) != -1)
		{
			// ~(-1) is 0, so success returns 0 and failure keeps -1.
			result = ~result;
		}
		return result;
	}

	internal unsafe static int GetSessionExState(NativeDeviceSessionEx* session)
	{
		return GetDeviceSessionState((NativeDeviceSession*)session);
	}

	internal unsafe static int CloseSessionEx(NativeDeviceSessionEx* session, uint flags, int code)
	{
		CloseDeviceSession((NativeDeviceSession*)session);
		return 1;
	}

	internal unsafe static char* AppendWide(char* target, char* source)
	{
		// Appends source at the terminator of target and returns target's start. Target must have
		// room for both strings and the terminator.
		char* end = target;
		while (*end != '\0')
		{
			end++;
		}
		char* from = source;
		char current = *from;
		*end = current;
		// The terminator is copied too, because each character is stored before it is tested.
		while (current != '\0')
		{
			end++;
			from++;
			current = *from;
			*end = current;
		}
		return target;
	}

	internal unsafe static char* AppendWideAt(char** target, char* source)
	{
		// Same append as AppendWide, through a pointer to the target. *target is not moved.
		char* start = *target;
		char* end = start;
		while (*end != '\0')
		{
			end++;
		}
		char* from = source;
		char current = *from;
		*end = current;
		while (current != '\0')
		{
			end++;
			from++;
			current = *from;
			*end = current;
		}
		return start;
	}

	internal unsafe static char* FindWideChar(char* text, [MarshalAs(UnmanagedType.U2)] char value)
	{
		return FindWideCharCore(text, value);
	}

	internal unsafe static WideStringHandle* InitWideStringHandle(WideStringHandle* handle)
	{
		*(int*)handle = 0;
		return handle;
	}

	internal unsafe static WideStringHandle* InitWideStringHandleFrom(WideStringHandle* handle, char* text)
	{
		*(char**)handle = DuplicateWide(text);
		return handle;
	}

	internal unsafe static void ReleaseWideStringHandle(WideStringHandle* handle)
	{
		char* text = *(char**)handle;
		if (text != null)
		{
			FreeWideString(text);
		}
	}

	internal unsafe static char* GetWideChars(WideStringHandle* handle)
	{
		return *(char**)handle;
	}

	internal unsafe static char** GetWideCharsAddress(WideStringHandle* handle)
	{
		// Returns the address of the stored pointer, so a caller can replace the string in place.
		return (char**)handle;
	}

	internal unsafe static char* GetWideCharsView(WideStringHandle* handle)
	{
		return *(char**)handle;
	}

	internal unsafe static void SetTextCulture(NativeTextBuffer* buffer, NativeCultureInfo* culture)
	{
		NativeCultureInfo* selected;
		// A null culture falls back to GetDefaultCulture(0). The choice is kept at offset 140.
		if (culture == null)
		{
			selected = GetDefaultCulture(0);
		}
		else
		{
			selected = culture;
		}
		*(NativeCultureInfo**)((byte*)buffer + 140) = selected;
	}

	internal unsafe static NativeTextBuffer* InitTextBuffer(NativeTextBuffer* buffer, NativeCultureInfo* culture)
	{
		NativeCultureInfo* selected;
		if (culture == null)
		{
			selected = GetDefaultCulture(0);
		}
		else
		{
			selected = culture;
		}
		*(NativeCultureInfo**)((byte*)buffer + 140) = selected;
		*(short*)((byte*)buffer + 8) = 0;
		ResetTextBuffer(buffer);
		return buffer;
	}

	internal unsafe static NativeTextBuffer* InitializeTextBuffer(NativeTextBuffer* buffer, char* text, NativeCultureInfo* culture)
	{
		NativeCultureInfo* selected;
		if (culture == null)
		{
			selected = GetDefaultCulture(0);
		}
		else
		{
			selected = culture;
		}
		*(NativeCultureInfo**)((byte*)buffer + 140) = selected;
		*(short*)((byte*)buffer + 8) = 0;
		ResetTextBuffer(buffer);
		// The text is set last, after the culture and the reset.
		SetText(buffer, text);
		return buffer;
	}

	internal unsafe static void DestroyTextBuffer(NativeTextBuffer* buffer)
	{
	}

	internal unsafe static void ResetTextBuffer(NativeTextBuffer* buffer)
	{
		ClearTextBuffer(buffer);
	}

	internal unsafe static int IsValidTextBuffer(NativeTextBuffer* buffer)
	{
		// The length check runs only when the ints at offsets 0 and 4 are both nonzero. Otherwise
		// the buffer counts as valid.
		if (*(int*)((byte*)buffer + 4) != 0 && *(int*)buffer != 0)
		{
			char* start = (char*)((byte*)buffer + 8);
			char* end = start;
			while (*end != '\0')
			{
				end++;
			}
			uint length = (uint)(end - start);
			// Text must be 8 to 64 characters long. For example, 7 characters return 0, while 8 or
			// 64 return 1.
			if (length < 8u || length > 64u)
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static int QueryCultureText(NativeCultureInfo* culture, char* text, uint length)
	{
		int result;
		// Returns 1 when GetCultureInfo returns nonzero. length is passed on as the buffer size in
		// characters.
		if (GetCultureInfo(culture, 4748u, text, (int)length) != 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static NativeCultureInfo* GetUserCulture()
	{
		return *(NativeCultureInfo**)((byte*)GetThreadData() + 12);
	}

	internal unsafe static void SplitIntoBuffers(RefCountedHandle* source, char* delimiters, RefCountedHandle* first, RefCountedHandle* second, RefCountedHandle* third)
	{
		int index = 0;
		// The first call gives the source text, and later calls pass null to go on with the same
		// scan.
		char* token = TokenizeWide(GetStorageText((StringStorage*)source), delimiters);
		while (token != null)
		{
			// Only the first three tokens are stored, in order. For "a,b,c,d" split on ",", first,
			// second and third get a, b and c, and d is read but not stored.
			if (index == 0)
			{
				AssignChars(first, token);
			}
			else if (index == 1)
			{
				AssignChars(second, token);
			}
			else if (index == 2)
			{
				AssignChars(third, token);
			}
			token = TokenizeWide(null, delimiters);
			index++;
		}
	}

	internal unsafe static NativeCultureInfo* GetSystemCulture()
	{
		// Offset 8 of the thread data holds the system culture and offset 12 holds the user
		// culture.
		return *(NativeCultureInfo**)((byte*)GetThreadData() + 8);
	}

	internal unsafe static void RefreshObjectWindow(NativeWindowObject* window)
	{
		RefreshWindow(*(ActiveWindow**)((byte*)window + 32));
	}

	internal unsafe static int ShowObjectWindow(NativeWindowObject* window, uint command)
	{
		return ShowWindow(*(ActiveWindow**)((byte*)window + 32), command);
	}

	internal unsafe static void UpdateWriterState(NativeWindowObject* window, uint flags)
	{
		DefaultProcessing(window);
	}

	internal unsafe static int GetContextField188(NativeContextBlock* context)
	{
		return *(int*)((byte*)context + 188);
	}

	internal static void SetNotificationsSuppressed(int value)
	{
		// A nonzero value stops NotifyMessageSource from sending until it is set back to 0.
		notificationsSuppressed = value;
	}

	internal static int GetNotificationsSuppressed()
	{
		return notificationsSuppressed;
	}

	internal unsafe static int GetContextField196(NativeContextBlock* context)
	{
		return *(int*)((byte*)context + 196);
	}

	internal unsafe static SlotPointer* InitSlotPointer(SlotPointer* slot, AllocatorState* state)
	{
		*(AllocatorState**)slot = state;
		return slot;
	}

	internal unsafe static AllocatorState* GetSlotAllocator(SlotPointer* slot)
	{
		return *(AllocatorState**)slot;
	}

	internal unsafe static AllocatorState* PassThroughAllocatorState(AllocatorState* state)
	{
		return state;
	}

	internal unsafe static void DestroyAllocatorState(AllocatorState* state)
	{
	}

	internal unsafe static NativeIdHandle* InitIdHandle(NativeIdHandle* handle)
	{
		*(int*)handle = 0;
		return handle;
	}

	internal unsafe static void AssignIdHandle(NativeIdHandle* handle, AllocatorState* state)
	{
		*(int*)handle = *(int*)state;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IdHandlesEqual(NativeIdHandle* first, NativeIdHandle* second)
	{
		return *(int*)first == *(int*)second;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsIdHandleSet(NativeIdHandle* handle)
	{
		int result;
		if (*(int*)handle == 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	internal unsafe static uint GetFlagsAValue(NativeFlagsA* flags)
	{
		return *(uint*)((byte*)flags + 132);
	}

	internal unsafe static uint GetFlagsBValue(NativeFlagsB* flags)
	{
		return *(uint*)((byte*)flags + 144);
	}

	internal unsafe static NativeBuffer* GetContextBuffer(NativeContext* context)
	{
		return (NativeBuffer*)((byte*)context + 60);
	}

	internal unsafe static ConfigMode GetConfigMode(NativeConfigBlock* config)
	{
		return (ConfigMode)(*(int*)((byte*)config + 80));
	}

	internal unsafe static NativeFileHandle* CreateSession()
	{
		// Allocates 284 bytes and builds the session in them. A null allocation returns null. If
		// construction throws, the block is freed and the exception is rethrown.
		NativeSessionContext* block = (NativeSessionContext*)Allocate(284u);
		NativeSessionContext* session;
		try
		{
			session = block != null ? InitSessionContext(block) : null;
		}
		catch
		{
			DeleteObject(block);
			throw;
		}
		return (NativeFileHandle*)session;
	}

	internal unsafe static NativeTypeTag* GetSessionTypeTag()
	{
		return GetSessionTypeTagCore();
	}

	internal unsafe static NativeTypeDescriptor* GetSessionDescriptor(NativeSessionContext* session)
	{
		return GetSessionDescriptorCore();
	}

	internal unsafe static void* DeleteResourceHolder(NativeResourceHolder* holder, uint flags)
	{
		DestroyResourceHolder(holder);
		// Bit 0 of flags decides whether the memory is freed after destruction. The pointer is
		// returned either way, and it must not be used after a call with bit 0 set.
		if ((flags & 1u) != 0u)
		{
			FreeMemory(holder);
		}
		return holder;
	}

	internal unsafe static void NotifyMessageSource(NativeMessageSource* source, void* holder)
	{
		// Sends only when notifications are not suppressed, the holder is non-null and its window
		// at offset 32 is valid. The source pointer goes as the int lParam.
		if (notificationsSuppressed == 0 && holder != null && IsWindowValid(*(ActiveWindow**)((byte*)holder + 32)) != 0)
		{
			SendMessage(*(ActiveWindow**)((byte*)holder + 32), 33798u, 0u, (int)source);
		}
	}

	internal unsafe static int HandleSessionEvent(NativeSessionContext* session, uint flags, int code)
	{
		// ProcessSessionEvent takes code before flags, the reverse of this method's parameters.
		ProcessSessionEvent(session, code, (int)flags);
		return 1;
	}

	internal unsafe static void DestroySessionContext(NativeSessionContext* session)
	{
	}

	internal unsafe static void* DeleteHandle(RefCountedHandle* handle, uint flags)
	{
		DestroyHandle(handle);
		if ((flags & 1u) != 0u)
		{
			FreeMemory(handle);
		}
		return handle;
	}

	internal unsafe static int ShutdownSessionEvent(NativeSessionContext* session, uint flags, int code)
	{
		ShutdownSession(session);
		return 1;
	}

	internal unsafe static void ShutdownSession(NativeSessionContext* session)
	{
		// Timers are stopped and resources released before event 1 is processed with flags 0.
		StopSessionTimers(session);
		ReleaseSessionResources(session);
		ProcessSessionEvent(session, 1, 0);
	}

	internal unsafe static void CloseSessionContext(NativeSessionContext* session)
	{
		// Detaches before releasing. Unlike ShutdownSession, no timers are stopped and no event is
		// raised.
		DetachSession(session);
		ReleaseSessionResources(session);
	}

	internal unsafe static int HandleSessionNotification(NativeSessionContext* session, uint flags, int code)
	{
		ApplySessionState(session, code);
		return 1;
	}

	internal unsafe static NativeWrapperHandle* InitWrapperHandle(NativeWrapperHandle* wrapper)
	{
		InitHandle((RefCountedHandle*)wrapper);
		return wrapper;
	}

	internal unsafe static void* DeleteWrapperHandle(NativeWrapperHandle* wrapper, uint flags)
	{
		DestroyHandle((RefCountedHandle*)wrapper);
		if ((flags & 1u) != 0u)
		{
			FreeMemory(wrapper);
		}
		return wrapper;
	}

	internal unsafe static void ReleaseWrapperHandle(NativeWrapperHandle* wrapper)
	{
		DestroyHandle((RefCountedHandle*)wrapper);
	}

	internal unsafe static void AttachSession(NativeSessionContext* session)
	{
		// The session is stored on SessionHost before InitializeTracking runs.
		global::SessionHost.NativeSession = session;
		global::SessionHost.InitializeTracking();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsHandle(RefCountedHandle* first, RefCountedHandle* second)
	{
		// Equal means CompareText returns 0 for the second handle's stored text.
		return CompareText(first, GetStorageText((StringStorage*)second)) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsChars(RefCountedHandle* handle, char* text)
	{
		return CompareText(handle, text) == 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DiffersFromChars(RefCountedHandle* handle, char* text)
	{
		int result;
		if (CompareText(handle, text) == 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result != 0;
	}

	internal unsafe static NativeRegionRef* GetRegionRef(NativeRegionTable* table, NativeRegionRef* region)
	{
		// The end pointer is read from offset 12 and checked against the limit at offset 16.
		NativeGcHandleHolder** end = *(NativeGcHandleHolder***)((byte*)table + 12);
		*(int*)region = 0;
		if ((uint)end > *(uint*)((byte*)table + 16))
		{
			ThrowRangeError();
		}
		*(int*)region = *(int*)table;
		*(NativeGcHandleHolder***)((byte*)region + 4) = end;
		return region;
	}
}
