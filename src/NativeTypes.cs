/*
 * Declares the module's native types as empty structs marked with NativeCppClassAttribute, which
 * tags a type as unmanaged, plus enums with no members and field-less tag structs. An empty C#
 * struct has a size of 1, so the stubs never index these types: they cast a pointer to byte* and
 * add offsets, as they do with NativeStreamState, StringStorage and the list and map headers.
 * Nested structs name node and item types under their parent.
 */
using System.Runtime.CompilerServices;

// Native classes and structs of the module; the code reaches them only through pointers and raw offsets.
[NativeCppClass]
internal struct a16 { }
[NativeCppClass]
internal struct acg { }
[NativeCppClass]
internal struct ActiveWindow { }
[NativeCppClass]
internal struct ah8 { }
[NativeCppClass]
internal struct AllocatorBase { }
[NativeCppClass]
internal struct AllocatorState { }
[NativeCppClass]
internal struct b18 { }
[NativeCppClass]
internal struct b2o { }
[NativeCppClass]
internal struct b8w { }
[NativeCppClass]
internal struct NativeComPtrA { }

[NativeCppClass]
internal struct BitSet
{
	[NativeCppClass]
	internal struct BitByte { }
}

[NativeCppClass]
internal struct Block { }
[NativeCppClass]
internal struct bpm { }
[NativeCppClass]
internal struct Bucket { }
[NativeCppClass]
internal struct ByteBuffer { }
[NativeCppClass]
internal struct ByteCountedString { }
[NativeCppClass]
internal struct Cache { }
[NativeCppClass]
internal struct CallFrame { }
[NativeCppClass]
internal struct CallFrameRef { }
[NativeCppClass]
internal struct cck { }
[NativeCppClass]
internal struct RegistryKeyHandle { }
[NativeCppClass]
internal struct WideBuffer { }
[NativeCppClass]
internal struct CharSink { }
[NativeCppClass]
internal struct Chunk { }
[NativeCppClass]
internal struct ChunkRef { }
[NativeCppClass]
internal struct ciw { }
[NativeCppClass]
internal struct cj { }
[NativeCppClass]
internal struct Container { }
[NativeCppClass]
internal struct Context { }
[NativeCppClass]
internal struct crm { }
[NativeCppClass]
internal struct csy { }
[NativeCppClass]
internal struct d05 { }
[NativeCppClass]
internal struct HolderSlotAllocator { }
[NativeCppClass]
internal struct NativeComPtrD { }
[NativeCppClass]
internal struct DefaultHandle { }
[NativeCppClass]
internal struct dik { }
[NativeCppClass]
internal struct dnk { }
[NativeCppClass]
internal struct dp0 { }
[NativeCppClass]
internal struct dpa { }
[NativeCppClass]
internal struct dxo { }

[NativeCppClass]
internal struct e0d
{
	[NativeCppClass]
	internal struct Node { }
}

[NativeCppClass]
internal struct e6k { }
[NativeCppClass]
internal struct WifiDisplayHeader { }
[NativeCppClass]
internal struct emb { }

[NativeCppClass]
internal struct Entry
{
	[NativeCppClass]
	internal struct EntryItem { }
}

[NativeCppClass]
internal struct HolderObjectHandle { }
[NativeCppClass]
internal struct f1b { }
[NativeCppClass]
internal struct NativeWordArray { }
[NativeCppClass]
internal struct f83 { }
[NativeCppClass]
internal struct NativeComPtrC { }
[NativeCppClass]
internal struct fdf { }
[NativeCppClass]
internal struct fje { }

[NativeCppClass]
internal struct CountedReference
{
	[NativeCppClass]
	internal struct CountedData { }
}

[NativeCppClass]
internal struct NativeComPtrB { }
[NativeCppClass]
internal struct Frame { }
[NativeCppClass]
internal struct NativeVariantWrapper { }
[NativeCppClass]
internal struct g5u { }
[NativeCppClass]
internal struct g9z { }
[NativeCppClass]
internal struct gch { }
[NativeCppClass]
internal struct HolderObjectRef { }
[NativeCppClass]
internal struct RegionIterator { }
[NativeCppClass]
internal struct gze { }
[NativeCppClass]
internal struct Handle { }

[NativeCppClass]
internal struct HashTable
{
	[NativeCppClass]
	internal struct HashNode { }
}

[NativeCppClass]
internal struct hn3 { }
[NativeCppClass]
internal struct hne { }
[NativeCppClass]
internal struct Holder { }
[NativeCppClass]
internal struct WifiDisplayDeviceInfo { }
[NativeCppClass]
internal struct hrw { }
[NativeCppClass]
internal struct Index { }
[NativeCppClass]
internal struct iz { }
[NativeCppClass]
internal struct List { }
[NativeCppClass]
internal struct ListHead { }
[NativeCppClass]
internal struct ListNode { }
[NativeCppClass]
internal struct LocaleData { }
[NativeCppClass]
internal struct LocaleInfo { }
[NativeCppClass]
internal struct LocaleNameBlock { }
[NativeCppClass]
internal struct Map { }
[NativeCppClass]
internal struct n9 { }

/// <summary>
/// InsertNodeAfter, FindPtrListNode and ReleaseAllNodes take this header, and the CStringList
/// helpers cast a NativeListHeader to it, so the two must keep the same head, tail and count
/// offsets; ReleaseAllNodes zeroes all three so a cleared list reads as empty to the next
/// InsertNodeAfter.
/// </summary>
[NativeCppClass]
internal struct NativePtrList
{
	[NativeCppClass]
	internal struct ListNode { }
}

[NativeCppClass]
internal struct NativeTreeNodeList { }
[NativeCppClass]
internal struct NativeBlockHandle { }
[NativeCppClass]
internal struct NativeComPtrE { }
[NativeCppClass]
internal struct NativeBuffer { }
[NativeCppClass]
internal struct NativeCallback { }
[NativeCppClass]
internal struct NativeConfigBlock { }
[NativeCppClass]
internal struct NativeContext { }
[NativeCppClass]
internal struct NativeContext2 { }
[NativeCppClass]
internal struct NativeModuleContext { }
[NativeCppClass]
internal struct NativeContextBlock { }
[NativeCppClass]
internal struct NativeContextLink { }
[NativeCppClass]
internal struct NativeCounter { }
[NativeCppClass]
internal struct NativeSyncEvent { }
[NativeCppClass]
internal struct NativeCultureInfo { }
/// <summary>
/// A cursor is the address of the list node block itself, so a cursor from InsertNodeAfter or
/// FindPtrListNode passed back as position inserts right after that node; for example, inserting
/// after the head of a two-node list takes the old second node as next, points the head's next and
/// the second node's previous at the new node, and raises the count to 3. A cursor stays usable
/// only until ReleaseAllNodes or ClearNativeListHeader frees its node.
/// </summary>
[NativeCppClass]
internal struct NativeCursor { }
[NativeCppClass]
internal struct NativeDevice { }
[NativeCppClass]
internal struct NativeDeviceSession { }
[NativeCppClass]
internal struct NativeDeviceSessionEx { }
[NativeCppClass]
internal struct NativeEntry { }

[NativeCppClass]
internal struct NativeEntryList
{
	[NativeCppClass]
	internal struct Node { }
}

[NativeCppClass]
internal struct NativeEvent { }
[NativeCppClass]
internal struct NativeFieldA { }
[NativeCppClass]
internal struct NativeFieldB { }
[NativeCppClass]
internal struct NativeFieldC { }
[NativeCppClass]
internal struct NativeFieldD { }
[NativeCppClass]
internal struct NativeFileHandle { }
[NativeCppClass]
internal struct NativeFileOptions { }
[NativeCppClass]
internal struct NativeFlag { }

[NativeCppClass]
internal struct NativeFlagsA
{
	[NativeCppClass]
	internal struct NamedRecord { }
}

[NativeCppClass]
internal struct NativeFlagsB { }
[NativeCppClass]
internal struct NativeGcHandleHolder { }
[NativeCppClass]
internal struct NativeContextRef { }
[NativeCppClass]
internal struct NativeNamesRef { }
[NativeCppClass]
internal struct NativeHandle { }
[NativeCppClass]
internal struct NativeIdHandle { }
[NativeCppClass]
internal struct NativeIntPtrBox { }
/// <summary>
/// LookupStringMap walks the association chain from +4 in order and returns the first key
/// CompareText finds equal, so with duplicate keys the earlier association wins; ResetStringMap
/// destroys each key's text before freeing its association, then zeroes the first link and the
/// count, and does not free the value pointers.
/// </summary>
[NativeCppClass]
internal struct NativeStringMap { }

/// <summary>
/// A node's item at +8 is a CString field rather than a pointer: AddToListHeader inserts a node
/// whose item is 0, the empty string, and then copies the value into it, and ClearNativeListHeader
/// destroys every item's text before ReleaseAllNodes frees the nodes, since after that the text
/// blocks can no longer be reached through the list.
/// </summary>
[NativeCppClass]
internal struct NativeListHeader
{
	[NativeCppClass]
	internal struct Node { }

	[NativeCppClass]
	internal struct MapNode { }
}

[NativeCppClass]
internal struct NativeLock { }
[NativeCppClass]
internal struct NativeLongBox { }
[NativeCppClass]
internal struct NativeLongRef { }
[NativeCppClass]
internal struct NativeMessageSource { }
[NativeCppClass]
internal struct NativeNameField { }
[NativeCppClass]
internal struct NativeNameHolder { }
[NativeCppClass]
internal struct NativeNameSource { }
[NativeCppClass]
internal struct NativeNode { }
[NativeCppClass]
internal struct NativeQuad { }
[NativeCppClass]
internal struct NativeByteArray { }
[NativeCppClass]
internal struct NativeRegionRef { }
[NativeCppClass]
internal struct NativeRegionTable { }
[NativeCppClass]
internal struct NativeResourceHolder { }
[NativeCppClass]
internal struct NativeResultBlock { }
[NativeCppClass]
internal struct NativeCreateStruct { }
[NativeCppClass]
internal struct NativeSessionContext { }
[NativeCppClass]
internal struct NativeVariant { }
/// <summary>
/// The stubs use only the address of an archive: it keys archiveStreams, so AttachArchiveStream
/// must bind a stream before any read or write, and the dictionary indexer throws
/// KeyNotFoundException for an unbound archive. For example, WriteCount writes a count of 70000 as
/// FF FF and then four bytes, and a stream that ends after the two FF bytes makes ReadCount throw
/// cause 3.
/// </summary>
[NativeCppClass]
internal struct NativeStreamState { }
[NativeCppClass]
internal struct NativeTaskInfo { }
[NativeCppClass]
internal struct NativeTextBuffer { }
[NativeCppClass]
internal struct NativeTypeDescriptor { }
[NativeCppClass]
internal struct NativeTypeTag { }

[NativeCppClass]
internal struct NativeVector
{
	[NativeCppClass]
	internal struct VectorSlot { }
}

[NativeCppClass]
internal struct NativeWrapperHandle { }
[NativeCppClass]
internal struct NativeTreeNode { }
/// <summary>
/// DefaultProcessing never reads the window it is given and returns 0.
/// </summary>
[NativeCppClass]
internal struct NativeWindowObject { }
[NativeCppClass]
internal struct NativeWriterState { }
[NativeCppClass]
internal struct ObjectHandle { }
[NativeCppClass]
internal struct ObjectRef { }
[NativeCppClass]
internal struct NativeFileTime { }
[NativeCppClass]
internal struct ParseResult { }
[NativeCppClass]
internal struct Pool { }
[NativeCppClass]
internal struct PoolBase { }
[NativeCppClass]
internal struct Queue { }
[NativeCppClass]
internal struct QueueBase { }
[NativeCppClass]
internal struct Range { }
[NativeCppClass]
internal struct Record { }
[NativeCppClass]
internal struct Schema { }
[NativeCppClass]
internal struct SetHead { }
[NativeCppClass]
internal struct SlotPointer { }
[NativeCppClass]
internal struct NativeRegistryKey { }
[NativeCppClass]
internal struct StringHandle { }
/// <summary>
/// The four bytes at this address hold the text pointer that GetStorageText, PrepareStringBuffer
/// and ReleaseStringBuffer read, and the assignment helpers cast the same address to
/// RefCountedHandle. PrepareStringBuffer allocates capacity * 2 + 10 bytes: for minLength 3 on an
/// empty string that is 16 bytes, with length 0 at +0, capacity 3 at +4 and room for three
/// characters and a terminator from +8, and the field then points at +8.
/// </summary>
[NativeCppClass]
internal struct StringStorage { }
[NativeCppClass]
internal struct Table { }
[NativeCppClass]
internal struct ThreadInfo { }
[NativeCppClass]
internal struct ThreadState { }
[NativeCppClass]
internal struct TreeKey { }
[NativeCppClass]
internal struct VectorBuffer { }
[NativeCppClass]
internal struct VectorIterator { }
[NativeCppClass]
internal struct VectorRange { }
[NativeCppClass]
internal struct WideStringHandle { }
[NativeCppClass]
internal struct Wrapper { }

/// <summary>
/// A span of time: a 64-bit count of seconds at +0.
/// </summary>
[NativeCppClass]
internal struct TimeSpan { }

// Native enums; the code casts ints to them and stores them back as ints.
internal enum a5p { }
/// <summary>
/// These enums have no named members and an underlying type of int, so any int cast to one keeps
/// its value and casts back to the same number.
/// </summary>
internal enum WifiDisplayConnectivity { }
internal enum ResultCode { }
internal enum ConfigMode { }
internal enum hes { }
internal enum LocaleKind { }
internal enum LogLevel { }

// Empty tag values passed by value to the copy and fill helpers.
internal struct AllocatorTag { }
/// <summary>
/// These tags have no fields, so a value passed to a helper carries nothing but its type.
/// </summary>
internal struct SlotCopy { }
internal struct SlotCursor { }
internal struct SlotKey { }
internal struct SlotOwner { }
