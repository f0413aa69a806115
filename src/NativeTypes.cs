using System.Runtime.CompilerServices;

// Native classes and structs of the module; the code reaches them only through pointers and raw offsets.
[NativeCppClass]
internal struct a16 { }
[NativeCppClass]
internal struct ac0 { }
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
internal struct b73 { }
[NativeCppClass]
internal struct b8w { }
[NativeCppClass]
internal struct b9p { }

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
internal struct c5y { }
[NativeCppClass]
internal struct Cache { }
[NativeCppClass]
internal struct CallFrame { }
[NativeCppClass]
internal struct CallFrameRef { }
[NativeCppClass]
internal struct cck { }
[NativeCppClass]
internal struct CharBuffer { }
[NativeCppClass]
internal struct CharBuffer2 { }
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
internal struct d3h { }
[NativeCppClass]
internal struct dee { }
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
	internal struct a { }
}

[NativeCppClass]
internal struct e6k { }
[NativeCppClass]
internal struct ea8 { }
[NativeCppClass]
internal struct emb { }

[NativeCppClass]
internal struct Entry
{
	[NativeCppClass]
	internal struct EntryItem { }
}

[NativeCppClass]
internal struct esk { }
[NativeCppClass]
internal struct f1b { }
[NativeCppClass]
internal struct f56 { }
[NativeCppClass]
internal struct f83 { }
[NativeCppClass]
internal struct fb5 { }
[NativeCppClass]
internal struct fdf { }
[NativeCppClass]
internal struct fje { }

[NativeCppClass]
internal struct fmj
{
	[NativeCppClass]
	internal struct a { }
}

[NativeCppClass]
internal struct fq1 { }
[NativeCppClass]
internal struct Frame { }
[NativeCppClass]
internal struct fze { }
[NativeCppClass]
internal struct g5u { }
[NativeCppClass]
internal struct g9z { }
[NativeCppClass]
internal struct gch { }
[NativeCppClass]
internal struct gg7 { }
[NativeCppClass]
internal struct guk { }
[NativeCppClass]
internal struct gze { }
[NativeCppClass]
internal struct ha8 { }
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
internal struct hq1 { }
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

[NativeCppClass]
internal struct NativeAllocator
{
	[NativeCppClass]
	internal struct ListNode { }

	[NativeCppClass]
	internal struct a { }
}

[NativeCppClass]
internal struct NativeBlock2 { }
[NativeCppClass]
internal struct NativeBlockHandle { }
[NativeCppClass]
internal struct NativeBoolHandle { }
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
internal struct NativeContext3 { }
[NativeCppClass]
internal struct NativeContextBlock { }
[NativeCppClass]
internal struct NativeContextLink { }
[NativeCppClass]
internal struct NativeCounter2 { }
[NativeCppClass]
internal struct NativeCounterPair { }
[NativeCppClass]
internal struct NativeCultureInfo { }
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
internal struct NativeFlag2 { }

[NativeCppClass]
internal struct NativeFlagsA
{
	[NativeCppClass]
	internal struct a { }
}

[NativeCppClass]
internal struct NativeFlagsB { }
[NativeCppClass]
internal struct NativeGcHandleHolder { }
[NativeCppClass]
internal struct NativeGcRefA { }
[NativeCppClass]
internal struct NativeGcRefB { }
[NativeCppClass]
internal struct NativeHandle { }
[NativeCppClass]
internal struct NativeIdHandle { }
[NativeCppClass]
internal struct NativeIntPtrBox { }
[NativeCppClass]
internal struct NativeList { }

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
internal struct NativeQueue { }
[NativeCppClass]
internal struct NativeRegionRef { }
[NativeCppClass]
internal struct NativeRegionTable { }
[NativeCppClass]
internal struct NativeResourceHolder { }
[NativeCppClass]
internal struct NativeResultBlock { }
[NativeCppClass]
internal struct NativeSeekOrigin { }
[NativeCppClass]
internal struct NativeSessionContext { }
[NativeCppClass]
internal struct NativeStatusCode { }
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
internal struct NativeWriter { }
[NativeCppClass]
internal struct NativeWriterHandle { }
[NativeCppClass]
internal struct NativeWriterState { }
[NativeCppClass]
internal struct ObjectHandle { }
[NativeCppClass]
internal struct ObjectRef { }
[NativeCppClass]
internal struct ParseOptions { }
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
internal struct StringBuilderNative { }
[NativeCppClass]
internal struct StringHandle { }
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
internal enum bbw { }
internal enum cdm { }
internal enum ConfigMode { }
internal enum hes { }
internal enum LocaleKind { }
internal enum NativeInstance { }

// Empty tag values passed by value to the copy and fill helpers.
internal struct AllocatorTag { }
internal struct SlotCopy { }
internal struct SlotCursor { }
internal struct SlotKey { }
internal struct SlotOwner { }
