/*
 * A remotable host over one static native session and a static list of tracked proxies. Counters
 * at offsets 272 and 276 and the window word at offset 32 are read from NativeSession directly;
 * the other members forward to Module1. Only Query and SetLevel check NativeSession for null
 * first. InitializeTracking creates the list that GetTrackedObjects, Untrack and ClearTracking
 * use, so it must run before them.
 */
using System;
using System.Collections;

internal class SessionHost : MarshalByRefObject, ISessionHost
{
	public unsafe static NativeSessionContext* NativeSession;

	private static ArrayList trackedObjects;

	public virtual void Close()
	{
		Module1.ReleaseAll();
	}

	public virtual void Open()
	{
		Module1.OpenSession();
	}

	public virtual unsafe ArrayList GetTrackedObjects()
	{
		return trackedObjects;
	}

	public virtual unsafe int GetPrimaryCount()
	{
		return *(int*)((byte*)NativeSession + 272);
	}

	public virtual unsafe int GetSecondaryCount()
	{
		return *(int*)((byte*)NativeSession + 276);
	}

	public virtual unsafe void SetOptionValue(int value)
	{
		// The target window is the 32-bit word at offset 32 of the session.
		Module1.SendMessage((ActiveWindow*)*(int*)((byte*)NativeSession + 32), 33805u, 0u, value);
	}

	public virtual unsafe int GetStatus()
	{
		return Module1.GetSessionStatus(NativeSession);
	}

	public virtual unsafe int QueryByIndex(int index)
	{
		return Module1.GetObjectKindAt(NativeSession, index);
	}

	public virtual unsafe SettingsBlock GetSettings()
	{
		return Module1.GetSessionSettings(NativeSession);
	}

	public virtual unsafe void ApplySettings(SettingsBlock settings)
	{
		Module1.ApplySessionSettings(NativeSession, settings);
	}

	public virtual unsafe int Query(string name, ArrayList results)
	{
		if (NativeSession != null)
		{
			// Four bytes, the size of RefCountedHandle. If InitHandleFromString() throws, the finally block hands the
			// block to FreeMemory. A failed allocation passes a null name handle on.
			RefCountedHandle* handle = (RefCountedHandle*)Module1.AllocateMemory(4u);
			bool constructed = false;
			RefCountedHandle* nameHandle;
			try
			{
				if (handle != null)
				{
					nameHandle = Module1.InitHandleFromString(handle, name);
					constructed = true;
				}
				else
				{
					nameHandle = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					Module1.FreeMemory(handle);
				}
			}
			// nameHandle is null when the allocation failed. With no session, the query is
			// skipped, 0 is returned and results is left untouched.
			return Module1.QuerySessionObjects(NativeSession, nameHandle, results);
		}
		return 0;
	}

	public virtual unsafe void SetLevel(int level)
	{
		if (NativeSession != null)
		{
			Module1.SetSessionLevel(NativeSession, level);
		}
	}

	public unsafe static void InitializeTracking()
	{
		trackedObjects = new ArrayList();
	}

	public unsafe static void Untrack(NativeGcHandleHolder* holder)
	{
		int index = 0;
		if (index < trackedObjects.Count)
		{
			NativeProxy proxy;
			while (true)
			{
				// Every entry is cast to NativeProxy. The search stops at the first proxy whose
				// NativePointer equals holder; with no match, the list is left as it is.
				proxy = (NativeProxy)trackedObjects[index];
				if (proxy.NativePointer == holder)
				{
					break;
				}
				index++;
				if (index >= trackedObjects.Count)
				{
					return;
				}
			}
			// GetHolderKind still reads holder after the proxy is detached, so holder must be
			// valid here. Kinds 2, 4, 5 and 8 also clear Owner on the matching proxy subtype;
			// other kinds are only detached.
			proxy.NativePointer = null;
			switch (Module1.GetHolderKind(holder))
			{
			case 2:
				(proxy as fka).Owner = null;
				break;
			case 4:
				(proxy as anb).Owner = null;
				break;
			case 5:
				(proxy as b4a).Owner = null;
				break;
			case 8:
				(proxy as e4l).Owner = null;
				break;
			}
			// Only the first matching entry is removed.
			trackedObjects.RemoveAt(index);
		}
	}

	public unsafe static void ClearTracking()
	{
		// Empties the list in one call; an already empty list skips RemoveRange.
		if (trackedObjects.Count > 0)
		{
			trackedObjects.RemoveRange(0, trackedObjects.Count);
		}
	}
}
