// Stands in for Win32 windows and messages (CreateWindow, DestroyWindow, SendMessage, PostMessage, IsWindow,
// EnableWindow, ShowWindow, UpdateWindow) and its message loop: a window is a small-integer handle for a native
// object with a message map.
using System.Collections.Generic;

internal unsafe delegate int MessageHandler(void* owner, uint wParam, int lParam);

internal unsafe partial class Module1
{
	private sealed class MessageWindow
	{
		internal void* Owner;
		internal Dictionary<uint, MessageHandler> MessageMap;
		internal bool Enabled = true;
		internal bool Visible;
	}

	private static readonly Dictionary<int, MessageWindow> windows = new Dictionary<int, MessageWindow>();

	private static int lastWindowHandle;

	[System.ThreadStatic]
	private static Queue<(int Window, uint Message, uint WParam, int LParam)> postedMessages;

	[System.ThreadStatic]
	private static int messageDepth;

	private static MessageWindow FindWindow(ActiveWindow* window)
	{
		lock (windows)
		{
			windows.TryGetValue((int)(nint)window, out MessageWindow found);
			if (found == null)
			{
				lastNativeError = 1400;
			}
			return found;
		}
	}

	/// <summary>Registers a window for a native object; returns its handle (1, 2, ...; never reused).</summary>
	internal static ActiveWindow* CreateMessageWindow(void* owner, Dictionary<uint, MessageHandler> messageMap)
	{
		lock (windows)
		{
			windows.Add(++lastWindowHandle, new MessageWindow { Owner = owner, MessageMap = messageMap });
			return (ActiveWindow*)lastWindowHandle;
		}
	}

	internal static int DestroyWindow(ActiveWindow* window)
	{
		lock (windows)
		{
			if (windows.Remove((int)(nint)window))
			{
				return 1;
			}
		}
		lastNativeError = 1400;
		return 0;
	}

	/// <summary>Calls the window's handler for the message at once and returns its result; 0 without one.</summary>
	internal static int SendMessage(ActiveWindow* window, uint message, uint wParam, int lParam)
	{
		int result = DispatchMessage((int)(nint)window, message, wParam, lParam);
		DeliverPostedMessages();
		return result;
	}

	/// <summary>Queues the message; it is delivered once the outermost send or post returns.</summary>
	internal static int PostMessage(ActiveWindow* window, uint message, uint wParam, int lParam)
	{
		if (FindWindow(window) == null)
		{
			return 0;
		}
		(postedMessages ??= new Queue<(int, uint, uint, int)>()).Enqueue(((int)(nint)window, message, wParam, lParam));
		DeliverPostedMessages();
		return 1;
	}

	private static int DispatchMessage(int window, uint message, uint wParam, int lParam)
	{
		messageDepth++;
		try
		{
			MessageWindow target = FindWindow((ActiveWindow*)window);
			return target != null && target.MessageMap.TryGetValue(message, out MessageHandler handler) ? handler(target.Owner, wParam, lParam) : 0;
		}
		finally
		{
			messageDepth--;
		}
	}

	/// <summary>The message loop: outside any send or post, delivers the queued messages in order.</summary>
	private static void DeliverPostedMessages()
	{
		while (messageDepth == 0 && postedMessages != null && postedMessages.Count != 0)
		{
			var posted = postedMessages.Dequeue();
			DispatchMessage(posted.Window, posted.Message, posted.WParam, posted.LParam);
		}
	}

	internal static int IsWindowValid(ActiveWindow* window)
	{
		lock (windows)
		{
			return windows.ContainsKey((int)(nint)window) ? 1 : 0;
		}
	}

	/// <summary>Returns nonzero when the window was disabled before the call.</summary>
	internal static int EnableWindow(ActiveWindow* window, int enable)
	{
		MessageWindow target = FindWindow(window);
		if (target == null)
		{
			return 0;
		}
		bool wasDisabled = !target.Enabled;
		target.Enabled = enable != 0;
		return wasDisabled ? 1 : 0;
	}

	/// <summary>Command 0 (SW_HIDE) hides, any other shows; returns nonzero when the window was visible before.</summary>
	internal static int ShowWindow(ActiveWindow* window, uint command)
	{
		MessageWindow target = FindWindow(window);
		if (target == null)
		{
			return 0;
		}
		bool wasVisible = target.Visible;
		target.Visible = command != 0u;
		return wasVisible ? 1 : 0;
	}

	/// <summary>UpdateWindow: nothing is pending paint, so it succeeds for any valid window.</summary>
	internal static int RefreshWindow(ActiveWindow* window)
	{
		return FindWindow(window) != null ? 1 : 0;
	}
}
