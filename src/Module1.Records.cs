/*
 * Helpers for native records and lists. They detach payloads from singly linked node lists, in
 * which each node's first word links to the next. They move 20-byte records through a stream in
 * bounded chunks. They assign and compare several fixed-layout records field by field, set fields
 * of a device block and decode Wi-Fi Display fields. Pointers are stored and read as 32-bit ints
 * throughout, so the code assumes 4-byte pointers. In every record comparison, the left field is
 * read as a handle and the right one as text through GetStorageText before CompareText.
 */
using System.Runtime.InteropServices;

internal static partial class Module1
{
	/// <summary>
	/// Takes the node the cursor points at, moves the cursor to that node's first word (the next
	/// link) and returns the payload 8 bytes in. An empty cursor goes to ThrowInvalidState() before anything is
	/// read.
	/// </summary>
	internal static unsafe n9** DetachFirstNode(g5u* list, NativeCursor** cursor)
	{
		// The cursor holds the node address as a 32-bit word. Nothing is unlinked or freed here;
		// only the cursor moves to the node's link word, so repeated calls walk the list.
		NativePtrList.ListNode* node = (NativePtrList.ListNode*)(*(int*)cursor);
		if (node == null)
		{
			ThrowInvalidState();
		}
		*(int*)cursor = *(int*)node;
		return (n9**)((byte*)node + 8);
	}
	/// <summary>
	/// Forwards to FindPtrListNode, viewing the a16 list as a NativePtrList.
	/// </summary>
	internal static unsafe NativeCursor* FindListNode(a16* list, hne* node)
	{
		return FindPtrListNode((NativePtrList*)list, node);
	}
	/// <summary>
	/// Same walk as DetachFirstNode, for hne payloads. An empty cursor goes to ThrowInvalidState();
	/// otherwise the cursor moves to the node's first word and the payload 8 bytes in is returned.
	/// </summary>
	internal static unsafe hne** DetachNodeAt(iz* list, NativeCursor** cursor)
	{
		NativePtrList.ListNode* node = (NativePtrList.ListNode*)(*(int*)cursor);
		if (node == null)
		{
			ThrowInvalidState();
		}
		*(int*)cursor = *(int*)node;
		return (hne**)((byte*)node + 8);
	}
	/// <summary>
	/// ReleaseHandle and ReleaseBuffer both empty their list through ReleaseAllNodes and differ
	/// only in the list type they accept.
	/// </summary>
	internal static unsafe void ReleaseHandle(iz* list)
	{
		ReleaseAllNodes((NativePtrList*)list);
	}
	internal static unsafe void ReleaseBuffer(a16* list)
	{
		ReleaseAllNodes((NativePtrList*)list);
	}
	/// <summary>
	/// Writes or reads count records of 20 bytes each, as bit 0 of the word at stream+24 says. A nonzero count
	/// with null records goes to ThrowInvalidState(); a zero count writes nothing.
	/// </summary>
	internal static unsafe void SerializeQuads(NativeStreamState* stream, acg* records, int count)
	{
		if (count != 0 && records == null)
		{
			ThrowInvalidState();
		}
		uint remaining;
		acg* current;
		uint chunk;
		uint byteCount;
		// Bit 0 of the word at stream+24 picks the path. The first path ignores what WriteBytes returns;
		// the second checks every chunk.
		if ((*(int*)((byte*)stream + 24) & 1) == 0)
		{
			current = records;
			remaining = (uint)count;
			if ((uint)count > 0u)
			{
				do
				{
					// A chunk holds at most 107374182 records, so chunk * 20 is at most 2147483640
					// bytes, just under int.MaxValue. For example, a count of 200000000 goes out
					// as 107374182 records and then 92625818.
					if (remaining < 107374182)
					{
						chunk = remaining;
					}
					else
					{
						chunk = 107374182u;
					}
					byteCount = chunk * 20;
					WriteBytes(stream, current, byteCount);
					remaining -= chunk;
					// current advances by the bytes just handled, so the next chunk starts right
					// after the last record.
					current = (acg*)((byte*)current + byteCount);
				}
				while (remaining > 0u);
			}
			return;
		}
		remaining = (uint)count;
		current = records;
		if ((uint)count > 0u)
		{
			do
			{
				// Same chunk sizes as the write path, so the read takes back the same byte counts
				// a write of the same count produced.
				if (remaining < 107374182)
				{
					chunk = remaining;
				}
				else
				{
					chunk = 107374182u;
				}
				byteCount = chunk * 20;
				// On a short read, ThrowArchiveException(3, 0) runs and the remaining chunks are skipped.
				if (ReadBytes(stream, current, byteCount) != byteCount)
				{
					ThrowArchiveException(3, 0);
					return;
				}
				remaining -= chunk;
				current = (acg*)((byte*)current + byteCount);
			}
			while (remaining > 0u);
		}
	}
	/// <summary>
	/// Skips the copy when both pointers name the same record, and returns target so assignments
	/// can be chained.
	/// </summary>
	internal static unsafe ciw* AssignRecordIfDifferent(ciw* target, ciw* source)
	{
		if (target != source)
		{
			CopyRecordFields(target, source);
		}
		return target;
	}
	/// <summary>
	/// Ints are copied directly. Handle fields go through AssignHandle.
	/// </summary>
	internal static unsafe void CopyRecordFields(ciw* target, ciw* source)
	{
		*(int*)((byte*)target + 4) = *(int*)((byte*)source + 4);
		// Each handle field (8, 20, 24, 28, 32, 36, 40) goes through AssignHandle, the same call
		// RefCountedHandle.AssignFrom makes, instead of a raw word copy.
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		*(int*)((byte*)target + 12) = *(int*)((byte*)source + 12);
		*(int*)((byte*)target + 16) = *(int*)((byte*)source + 16);
		AssignHandle((RefCountedHandle*)((byte*)target + 20), (RefCountedHandle*)((byte*)source + 20));
		AssignHandle((RefCountedHandle*)((byte*)target + 24), (RefCountedHandle*)((byte*)source + 24));
		AssignHandle((RefCountedHandle*)((byte*)target + 36), (RefCountedHandle*)((byte*)source + 36));
		AssignHandle((RefCountedHandle*)((byte*)target + 40), (RefCountedHandle*)((byte*)source + 40));
		AssignHandle((RefCountedHandle*)((byte*)target + 28), (RefCountedHandle*)((byte*)source + 28));
		AssignHandle((RefCountedHandle*)((byte*)target + 32), (RefCountedHandle*)((byte*)source + 32));
	}
	internal static unsafe int RecordsEqual(ciw* left, ciw* right)
	{
		// Fields are tested in the order 4, 8, 16, 20, 24, 28, 32, 12, and the first mismatch ends
		// the test. The text fields at 8 and 20 go through CompareText; 24, 28 and 32 go through
		// HandlesEqual. The handles at 36 and 40, which CopyRecordFields copies, are not compared.
		if (*(int*)((byte*)left + 4) == *(int*)((byte*)right + 4) && CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0 && *(int*)((byte*)left + 16) == *(int*)((byte*)right + 16) && CompareText((RefCountedHandle*)((byte*)left + 20), GetStorageText((StringStorage*)((byte*)right + 20))) == 0 && HandlesEqual((RefCountedHandle*)((byte*)left + 24), (RefCountedHandle*)((byte*)right + 24)) && HandlesEqual((RefCountedHandle*)((byte*)left + 28), (RefCountedHandle*)((byte*)right + 28)) && HandlesEqual((RefCountedHandle*)((byte*)left + 32), (RefCountedHandle*)((byte*)right + 32)) && *(int*)((byte*)left + 12) == *(int*)((byte*)right + 12))
		{
			return 1;
		}
		return 0;
	}
	/// <summary>
	/// Negates RecordsEqual: 1 when any compared field differs, 0 otherwise.
	/// </summary>
	internal static unsafe int RecordsDiffer(ciw* left, ciw* right)
	{
		if (RecordsEqual(left, right) != 0)
		{
			return 0;
		}
		return 1;
	}
	/// <summary>
	/// Layout: int at 4, handles at 8 and 12, int at 16. CopyPair makes the same four copies
	/// without the self-assignment check.
	/// </summary>
	internal static unsafe f1b* AssignPairIfDifferent(f1b* target, f1b* source)
	{
		if (target != source)
		{
			*(int*)((byte*)target + 4) = *(int*)((byte*)source + 4);
			AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
			AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
			*(int*)((byte*)target + 16) = *(int*)((byte*)source + 16);
		}
		return target;
	}
	internal static unsafe void CopyPair(f1b* target, f1b* source)
	{
		*(int*)((byte*)target + 4) = *(int*)((byte*)source + 4);
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
		*(int*)((byte*)target + 16) = *(int*)((byte*)source + 16);
	}
	internal static unsafe int PairsEqual(f1b* left, f1b* right)
	{
		// Both handle fields compare as text through CompareText; the ints at 4 and 16 compare
		// directly.
		if (*(int*)((byte*)left + 4) == *(int*)((byte*)right + 4) && CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 12), GetStorageText((StringStorage*)((byte*)right + 12))) == 0 && *(int*)((byte*)left + 16) == *(int*)((byte*)right + 16))
		{
			return 1;
		}
		return 0;
	}
	internal static unsafe int PairsDiffer(f1b* left, f1b* right)
	{
		if (PairsEqual(left, right) != 0)
		{
			return 0;
		}
		return 1;
	}
	/// <summary>
	/// The only field is the handle at offset 4. The pointer check skips AssignHandle when target
	/// and source are the same.
	/// </summary>
	internal static unsafe ah8* AssignSingleIfDifferent(ah8* target, ah8* source)
	{
		if (target != source)
		{
			AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
		}
		return target;
	}
	internal static unsafe void CopySingle(ah8* target, ah8* source)
	{
		AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
	}
	/// <summary>
	/// A zero result from CompareText means the strings match.
	/// </summary>
	internal static unsafe int SingleEquals(ah8* left, ah8* right)
	{
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) != 0)
		{
			return 0;
		}
		return 1;
	}
	internal static unsafe int SingleDiffers(ah8* left, ah8* right)
	{
		int result;
		// Inverse of SingleEquals: 1 when CompareText is nonzero, 0 when the texts match.
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) == 0)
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
	/// The four handles at 4, 8, 12 and 16 make up the 20-byte record that SerializeQuads moves in
	/// bulk.
	/// </summary>
	internal static unsafe acg* AssignQuadIfDifferent(acg* target, acg* source)
	{
		if (target != source)
		{
			AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
			AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
			AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
			AssignHandle((RefCountedHandle*)((byte*)target + 16), (RefCountedHandle*)((byte*)source + 16));
		}
		return target;
	}
	internal static unsafe void CopyQuad(acg* target, acg* source)
	{
		AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		AssignHandle((RefCountedHandle*)((byte*)target + 12), (RefCountedHandle*)((byte*)source + 12));
		AssignHandle((RefCountedHandle*)((byte*)target + 16), (RefCountedHandle*)((byte*)source + 16));
	}
	internal static unsafe int QuadEquals(acg* left, acg* right)
	{
		// All four handles must match as text; evaluation stops at the first nonzero CompareText.
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 12), GetStorageText((StringStorage*)((byte*)right + 12))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 16), GetStorageText((StringStorage*)((byte*)right + 16))) == 0)
		{
			return 1;
		}
		return 0;
	}
	internal static unsafe int QuadDiffers(acg* left, acg* right)
	{
		if (QuadEquals(left, right) != 0)
		{
			return 0;
		}
		return 1;
	}
	/// <summary>
	/// Calls CopyTriple only when the pointers differ, so self-assignment does nothing.
	/// </summary>
	internal static unsafe fje* AssignTripleIfDifferent(fje* target, fje* source)
	{
		if (target != source)
		{
			CopyTriple(target, source);
		}
		return target;
	}
	internal static unsafe int TripleDiffers(fje* left, fje* right)
	{
		if (TriplesEqual(left, right) != 0)
		{
			return 0;
		}
		return 1;
	}
	/// <summary>
	/// The count is read straight from offset 12; no nodes are walked.
	/// </summary>
	internal static unsafe int GetNodeCount(e0d* list)
	{
		return *(int*)((byte*)list + 12);
	}
	/// <summary>
	/// The word at offset 4 is taken as the first node. PopNode and PopNodeCopy then step a cursor
	/// on from it.
	/// </summary>
	internal static unsafe NativeCursor* GetHeadNode(e0d* list)
	{
		return (NativeCursor*)(*(int*)((byte*)list + 4));
	}
	/// <summary>
	/// Expects a cursor that points at a node; unlike DetachFirstNode there is no empty check. The
	/// cursor moves to the node's link word, and the 20-byte record 8 bytes in is returned.
	/// </summary>
	internal static unsafe acg* PopNode(e0d* list, NativeCursor** cursor)
	{
		e0d.Node* node = (e0d.Node*)(*(int*)cursor);
		*(int*)cursor = *(int*)node;
		return (acg*)((byte*)node + 8);
	}
	/// <summary>
	/// Same steps as PopNode. The result points into the node itself, not at a separate copy.
	/// </summary>
	internal static unsafe acg* PopNodeCopy(e0d* list, NativeCursor** cursor)
	{
		e0d.Node* node = (e0d.Node*)(*(int*)cursor);
		*(int*)cursor = *(int*)node;
		return (acg*)((byte*)node + 8);
	}
	/// <summary>
	/// Two handles, at 4 and 8, assigned only when target and source differ.
	/// </summary>
	internal static unsafe b2o* AssignTwoFieldsIfDifferent(b2o* target, b2o* source)
	{
		if (target != source)
		{
			AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
			AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
		}
		return target;
	}
	internal static unsafe void CopyTwoFields(b2o* target, b2o* source)
	{
		AssignHandle((RefCountedHandle*)((byte*)target + 4), (RefCountedHandle*)((byte*)source + 4));
		AssignHandle((RefCountedHandle*)((byte*)target + 8), (RefCountedHandle*)((byte*)source + 8));
	}
	internal static unsafe int TwoFieldsEqual(b2o* left, b2o* right)
	{
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) == 0 && CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) == 0)
		{
			return 1;
		}
		return 0;
	}
	internal static unsafe int TwoFieldsDiffer(b2o* left, b2o* right)
	{
		int result;
		// Short-circuits: a mismatch in the first text field returns 1 without comparing the
		// second.
		if (CompareText((RefCountedHandle*)((byte*)left + 4), GetStorageText((StringStorage*)((byte*)right + 4))) != 0 || CompareText((RefCountedHandle*)((byte*)left + 8), GetStorageText((StringStorage*)((byte*)right + 8))) != 0)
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
	/// Returns the index, along the head chain, of the first node that also lies on node's own
	/// chain. It finds it by walking node's chain once for each head-chain node. For example, with
	/// head chain A, B, C and node chain D, B: A is not found, position becomes 1, then B matches
	/// and 1 is returned. A node equal to the head returns 1 at once; no shared node returns 0.
	/// </summary>
	internal static unsafe byte FindChainPosition(hn3* list, d05* node)
	{
		d05* current;
		d05* candidate;
		byte position = 0;
		// The head is the 32-bit word at offset 20 of the list.
		uint head = (uint)(*(int*)((byte*)list + 20));
		if ((d05*)head == node)
		{
			return 1;
		}
		current = (d05*)head;
		while (current != null)
		{
			candidate = node;
			while (candidate != null)
			{
				if (current == candidate)
				{
					return position;
				}
				candidate = (d05*)(*(int*)candidate);
			}
			// position is a byte, so a walk past 255 nodes wraps it back to 0.
			position += 1;
			current = (d05*)(*(int*)current);
		}
		return 0;
	}
	/// <summary>
	/// A null device still calls ReportMissingDevice(), with no argument.
	/// </summary>
	internal static unsafe void ReleaseDevice(fdf* device)
	{
		if (0 != (nint)device)
		{
			ReleaseDeviceEntry(device);
		}
		else
		{
			ReportMissingDevice();
		}
	}
	/// <summary>
	/// Nonzero values are stored as 1, so 5 and -1 both store 1 at offset 1420.
	/// </summary>
	internal static unsafe ResultCode SetDeviceFlag(fdf* device, int value)
	{
		if (0 == (nint)device)
		{
			return (ResultCode)2;
		}
		int flag;
		if (value == 0)
		{
			flag = 0;
		}
		else
		{
			flag = 1;
		}
		*(int*)((byte*)device + 1420) = flag;
		return (ResultCode)0;
	}
	/// <summary>
	/// Stores value unchanged at offset 1424.
	/// </summary>
	internal static unsafe ResultCode SetDeviceValue(fdf* device, int value)
	{
		if (0 == (nint)device)
		{
			return (ResultCode)2;
		}
		*(int*)((byte*)device + 1424) = value;
		return (ResultCode)0;
	}
	internal static unsafe ResultCode SetDeviceKind(fdf* device, WifiDisplayConnectivity kind)
	{
		if (0 == (nint)device)
		{
			return (ResultCode)2;
		}
		*(int*)((byte*)device + 1440) = (int)kind;
		return (ResultCode)0;
	}
	/// <summary>
	/// The mode goes into offset 1416 as an int.
	/// </summary>
	internal static unsafe ResultCode SetDeviceMode(fdf* device, a5p mode)
	{
		if (0 == (nint)device)
		{
			return (ResultCode)2;
		}
		*(int*)((byte*)device + 1416) = (int)mode;
		return (ResultCode)0;
	}
	internal static unsafe ResultCode SetDeviceBuffer(fdf* device, byte* buffer)
	{
		if (0 == (nint)device)
		{
			return (ResultCode)2;
		}
		// A null buffer goes to ReleaseDeviceEntry(device) instead of being stored.
		if (0 == (nint)buffer)
		{
			ReleaseDeviceEntry(device);
		}
		else
		{
			// A null entry from CreateDeviceEntry returns ResultCode 2 and leaves offset 1408
			// alone; otherwise StoreDeviceEntry places the entry there.
			cj** entry = CreateDeviceEntry(device, buffer);
			if (0 == (nint)entry)
			{
				return (ResultCode)2;
			}
			StoreDeviceEntry(entry, (cj**)((byte*)device + 1408));
		}
		return (ResultCode)0;
	}
	internal static unsafe void WriteFlagMessage([MarshalAs(UnmanagedType.U1)] bool flag, sbyte* message)
	{
		// false logs at level 4 and true at level 2, with 1 as the second argument in both cases.
		int level;
		if (!flag)
		{
			level = 4;
		}
		else
		{
			level = 2;
		}
		WriteLogMessage((LogLevel)level, 1, message);
	}
	internal static ResultCode GetSuccessCode()
	{
		return (ResultCode)0;
	}
	/// <summary>
	/// Exchanges the two bytes, so 0x1234 becomes 0x3412.
	/// </summary>
	internal static ushort SwapBytes(ushort value)
	{
		return (ushort)((value << 8) & 0xFF00u | value >> 8);
	}
	/// <summary>
	/// Writes the header of a Wi-Fi Display element: id 221 (vendor specific), the length, the Wi-Fi Alliance OUI
	/// 50-6F-9A and OUI type 10.
	/// Byte 1 gets the low 8 bits of *length before the six header bytes are added. For example,
	/// length 20 writes 20 and leaves *length at 26. The return points just past the header.
	/// </summary>
	internal static unsafe byte* WriteWifiDisplayHeader(WifiDisplayHeader* header, ushort* length)
	{
		*(sbyte*)header = -35;
		*((sbyte*)header + 1) = (sbyte)(*length);
		*((sbyte*)header + 2) = 80;
		*((sbyte*)header + 3) = 111;
		*((sbyte*)header + 4) = -102;
		*((sbyte*)header + 5) = 10;
		*length = (ushort)(*length + 6);
		return (byte*)header + 6;
	}
	/// <summary>
	/// Decodes the Wi-Fi Display device information bits. A null result returns false and writes nothing.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DecodeDeviceInfo(ushort flags, WifiDisplayDeviceInfo* result)
	{
		if (result == null)
		{
			return false;
		}
		// Bits 0 and 1 give a type from 0 to 3. The type picks which bit is read as coupledSink:
		// bit 2 for type 0, bit 3 for types 1 and 2.
		uint deviceType = flags & 3u;
		*(int*)result = (int)deviceType;
		int coupledSink;
		switch (deviceType)
		{
		case 0u:
			coupledSink = (flags >> 2) & 1;
			break;
		case 1u:
		case 2u:
			coupledSink = (flags >> 3) & 1;
			break;
		// Type 3 sets coupledSink when either bit 2 or bit 3 is set.
		case 3u:
			if ((flags & 4) == 0 && (flags & 8) == 0)
			{
				coupledSink = 0;
			}
			else
			{
				coupledSink = 1;
			}
			break;
		default:
			coupledSink = 0;
			break;
		}
		*(int*)((byte*)result + 4) = coupledSink;
		// Bits 4, 6, 7, 8 and 9 go to offsets 8 through 24; bit 5 is not read. For example, 0x0089
		// gives type 1, coupledSink 1 and connectivity 1, with the rest 0.
		int sessionAvailable = (flags >> 4) & 1;
		*(int*)((byte*)result + 8) = sessionAvailable;
		int serviceDiscovery = (flags >> 6) & 1;
		*(int*)((byte*)result + 12) = serviceDiscovery;
		WifiDisplayConnectivity connectivity = (WifiDisplayConnectivity)((flags >> 7) & 1);
		*(int*)((byte*)result + 16) = (int)connectivity;
		int contentProtection = (flags >> 8) & 1;
		*(int*)((byte*)result + 20) = contentProtection;
		int timeSync = (flags >> 9) & 1;
		*(int*)((byte*)result + 24) = timeSync;
		return true;
	}
	/// <summary>
	/// Steps over one element made of a leading byte, a length byte and that many bytes, returning
	/// the address after it or null. For example, remaining 10 with data[1] = 3 returns data + 5
	/// and leaves 5. Remaining 3 with data[1] = 4 returns null but still leaves 1, because the two
	/// header bytes were already taken off. Below 2, remaining is unchanged.
	/// </summary>
	internal static unsafe byte* ReadLengthPrefixed(byte* data, uint* remaining)
	{
		// remaining is read as a signed int, so both size checks are signed comparisons.
		int available = *(int*)remaining;
		byte* next = null;
		if (available >= 2)
		{
			int length = data[1];
			available -= 2;
			if (available >= length)
			{
				next = data + length + 2;
				available -= length;
			}
		}
		*(int*)remaining = available;
		return next;
	}
}
