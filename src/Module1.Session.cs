using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The session: +32 window, +36 level, +40 status, +44 the objects (a CPtrList: head +4, tail +8,
/// count +12; node: next +0, prev +4, data +8), +272 objects created, +276 matches handed out.
/// The block comes zero-filled from the heap, so only the window is set up.
/// </summary>
internal partial class Module1
{
	internal unsafe static NativeSessionContext* InitSessionContext(NativeSessionContext* session)
	{
		Dictionary<uint, MessageHandler> messageMap = new Dictionary<uint, MessageHandler>();
		messageMap.Add(33805u, (owner, wParam, lParam) => HandleSessionNotification((NativeSessionContext*)owner, wParam, lParam));
		messageMap.Add(16u, (owner, wParam, lParam) => ShutdownSessionEvent((NativeSessionContext*)owner, wParam, lParam));
		*(int*)((byte*)session + 32) = (int)CreateMessageWindow(session, messageMap);
		return session;
	}

	internal unsafe static void OpenSession()
	{
		AttachSession((NativeSessionContext*)CreateSession());
	}

	/// <summary>
	/// Releases every object (its proxy detached first), shuts the session down through its
	/// window, frees it and clears NativeSession.
	/// </summary>
	internal unsafe static void ReleaseAll()
	{
		NativeSessionContext* session = global::SessionHost.NativeSession;
		NativeCursor* cursor = (NativeCursor*)*(int*)((byte*)session + 48);
		while (cursor != null)
		{
			NativeGcHandleHolder* holder = (NativeGcHandleHolder*)NextNodeItem((NativePtrList*)((byte*)session + 44), &cursor);
			global::SessionHost.Untrack(holder);
			ReleaseHolder(holder);
		}
		SendMessage((ActiveWindow*)*(int*)((byte*)session + 32), 16u, 0u, 0);
		CloseSessionContext(session);
		DeleteObject(session);
		global::SessionHost.NativeSession = null;
	}

	internal unsafe static void ApplySessionState(NativeSessionContext* session, int value)
	{
		*(int*)((byte*)session + 40) = value;
	}

	internal unsafe static void ProcessSessionEvent(NativeSessionContext* session, int code, int flags)
	{
		*(int*)((byte*)session + 40) = code;
	}

	/// <summary>
	/// The session starts no timers, so there is nothing to stop.
	/// </summary>
	internal unsafe static void StopSessionTimers(NativeSessionContext* session)
	{
	}

	/// <summary>
	/// Frees the list nodes and destroys the window. Safe to repeat: the second call finds an
	/// empty list and no window.
	/// </summary>
	internal unsafe static void ReleaseSessionResources(NativeSessionContext* session)
	{
		ReleaseAllNodes((NativePtrList*)((byte*)session + 44));
		ActiveWindow* window = (ActiveWindow*)*(int*)((byte*)session + 32);
		if (window != null)
		{
			DestroyWindow(window);
			*(int*)((byte*)session + 32) = 0;
		}
	}

	/// <summary>
	/// Stops tracking, the reverse of AttachSession; Close clears NativeSession once the block is
	/// freed.
	/// </summary>
	internal unsafe static void DetachSession(NativeSessionContext* session)
	{
		global::SessionHost.ClearTracking();
	}

	internal unsafe static int GetSessionStatus(NativeSessionContext* session)
	{
		return *(int*)((byte*)session + 40);
	}

	internal unsafe static void SetSessionLevel(NativeSessionContext* session, int level)
	{
		*(int*)((byte*)session + 36) = level;
	}

	internal unsafe static SettingsBlock GetSessionSettings(NativeSessionContext* session)
	{
		SettingsBlock settings = new SettingsBlock();
		settings.Level = *(int*)((byte*)session + 36);
		settings.Status = *(int*)((byte*)session + 40);
		return settings;
	}

	/// <summary>
	/// The status goes the way SetOptionValue's value goes, through message 33805.
	/// </summary>
	internal unsafe static void ApplySessionSettings(NativeSessionContext* session, SettingsBlock settings)
	{
		*(int*)((byte*)session + 36) = settings.Level;
		SendMessage((ActiveWindow*)*(int*)((byte*)session + 32), 33805u, 0u, settings.Status);
	}

	/// <summary>
	/// The kind of the object at index, or -1 when index is outside the list.
	/// </summary>
	internal unsafe static int GetObjectKindAt(NativeSessionContext* session, int index)
	{
		NativeCursor* cursor = (NativeCursor*)*(int*)((byte*)session + 48);
		for (int position = 0; cursor != null; position++)
		{
			NativeGcHandleHolder* holder = (NativeGcHandleHolder*)NextNodeItem((NativePtrList*)((byte*)session + 44), &cursor);
			if (position == index)
			{
				return GetHolderKind(holder);
			}
		}
		return -1;
	}

	/// <summary>
	/// Adds to results the proxy of every object named like name; when none is, creates one
	/// (kind = the session's level) and adds its proxy. Returns how many were added. This call
	/// owns the name handle and deletes it.
	/// </summary>
	internal unsafe static int QuerySessionObjects(NativeSessionContext* session, RefCountedHandle* name, ArrayList results)
	{
		int added = 0;
		NativeCursor* cursor = (NativeCursor*)*(int*)((byte*)session + 48);
		while (cursor != null)
		{
			NativeGcHandleHolder* holder = (NativeGcHandleHolder*)NextNodeItem((NativePtrList*)((byte*)session + 44), &cursor);
			if (EqualsHandle((RefCountedHandle*)((byte*)holder + 84), name))
			{
				results.Add(GetHolderProxy(holder));
				added++;
			}
		}
		if (added == 0)
		{
			NativeGcHandleHolder* holder = CreateHolder(name, *(int*)((byte*)session + 36));
			AddTailNode((NativePtrList*)((byte*)session + 44), holder);
			*(int*)((byte*)session + 272) += 1;
			results.Add(GetHolderProxy(holder));
			added = 1;
		}
		*(int*)((byte*)session + 276) += added;
		DeleteHandle(name, 1u);
		return added;
	}

	/// <summary>
	/// The tracked proxy of holder, or a new one of the class its kind calls for, then tracked.
	/// </summary>
	internal unsafe static NativeProxy GetHolderProxy(NativeGcHandleHolder* holder)
	{
		ArrayList tracked = new global::SessionHost().GetTrackedObjects();
		foreach (NativeProxy trackedProxy in tracked)
		{
			if (trackedProxy.NativePointer == holder)
			{
				return trackedProxy;
			}
		}
		NativeProxy proxy;
		switch (GetHolderKind(holder))
		{
		case 2:
			proxy = new fka();
			break;
		case 4:
			proxy = new anb();
			break;
		case 5:
			proxy = new b4a();
			break;
		case 8:
			proxy = new e4l();
			break;
		default:
			proxy = new NativeProxy();
			break;
		}
		proxy.NativePointer = holder;
		tracked.Add(proxy);
		return proxy;
	}
}
