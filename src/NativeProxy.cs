/*
 * A remotable proxy over a native holder reached through NativePointer. Each forwarding member
 * reads NativePointer once. When it is null, the member returns a fixed default (-1, 0, 0uL, null
 * or a new ManagedContext) or does nothing; otherwise it calls the matching Module1 helper on the
 * holder. GetTarget and GetNames skip Module1 and unwrap GCHandles kept as 32-bit words at holder
 * offsets 92 and 100. SessionHost.Untrack sets NativePointer back to null, after which the proxy
 * gives those defaults.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

internal class NativeProxy : MarshalByRefObject, IObjectProxy
{
	/// <summary>
	/// This class only ever sets it to null. SessionHost.Untrack also resets it to null when the
	/// proxy leaves the tracked list.
	/// </summary>
	public unsafe NativeGcHandleHolder* NativePointer;

	public unsafe NativeProxy()
	{
		NativePointer = null;
	}

	/// <summary>
	/// GetOwner, GetDefaultFlags and GetDefaultLimit return constants and never read the holder.
	/// </summary>
	public virtual ObjectOwner GetOwner()
	{
		return null;
	}

	public virtual unsafe ObjectSnapshot Snapshot()
	{
		ObjectSnapshot snapshot = new ObjectSnapshot();
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.FillHolderSnapshot(holder, snapshot);
		}
		return snapshot;
	}

	/// <summary>
	/// A detached proxy returns -1 instead of asking GetHolderKind.
	/// </summary>
	public virtual unsafe int GetKind()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.GetHolderKind(holder);
		}
		return -1;
	}

	public virtual int GetDefaultFlags()
	{
		return 0;
	}

	public virtual unsafe int GetCount()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.GetHolderCount(holder);
		}
		return 0;
	}

	public virtual unsafe int GetIndex()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.GetHolderIndex(holder);
		}
		return 0;
	}

	public virtual unsafe void SetIndexValue(int value)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.SetHolderIndex(holder, value);
		}
	}

	public virtual unsafe void SetFlag(int value)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.SetHolderFlag(holder, value);
		}
	}

	public virtual unsafe ManagedContext GetTarget()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			// The word at offset 92 becomes a GCHandle. Its Target is cast to ManagedContext,
			// which throws InvalidCastException for any other object type.
			GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)((byte*)holder + 92));
			return (ManagedContext)gcHandle.Target;
		}
		// A detached proxy returns a newly constructed ManagedContext rather than null.
		return new ManagedContext();
	}

	public virtual unsafe void SetTarget(ManagedContext context)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.SetManagedContext(holder, context);
		}
	}

	public virtual unsafe void Begin()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.BeginHolderUpdate(holder);
		}
	}

	public virtual unsafe void Flush()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.FlushHolderUpdate(holder);
		}
	}

	public virtual unsafe void Reset()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.ResetHolder(holder);
		}
	}

	public virtual unsafe void SetMode(int mode)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.SetHolderMode(holder, mode);
		}
	}

	public virtual unsafe void SetRange(int start, int end)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.SetHolderRange(holder, start, end);
		}
	}

	public virtual unsafe ulong GetSize()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.GetHolderSize(holder);
		}
		return 0uL;
	}

	public virtual unsafe void SetNames(string[] names)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			Module1.CopyStringArray(holder, names);
		}
	}

	public virtual unsafe string[] GetNames()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			// Same unwrapping as GetTarget, from the word at offset 100 and cast to string[].
			// SetNames writes the names through CopyStringArray instead.
			GCHandle gcHandle = (GCHandle)new IntPtr(*(int*)((byte*)holder + 100));
			return (string[])gcHandle.Target;
		}
		return null;
	}

	public virtual int GetDefaultLimit()
	{
		return 0;
	}

	public virtual unsafe int GetLength()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.GetHolderLength(holder);
		}
		return 0;
	}

	public virtual unsafe int Merge(ArrayList first, ArrayList second)
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.MergeHolderItems(holder, first, second);
		}
		return 0;
	}

	public virtual unsafe int Validate()
	{
		NativeGcHandleHolder* holder = this.NativePointer;
		if (holder != null)
		{
			return Module1.ValidateHolder(holder);
		}
		return 0;
	}
}
