// Stands in for the Win32 kernel and locale calls: events (CreateEvent, ResetEvent, WaitForSingleObject,
// CloseHandle) as small-integer handles, critical sections (EnterCriticalSection, LeaveCriticalSection,
// DeleteCriticalSection), GetLastError, FormatMessage, MultiByteToWideChar, ConvertDefaultLocale and
// GetLocaleInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

internal unsafe partial class Module1
{
	private static readonly Dictionary<int, EventWaitHandle> nativeEvents = new Dictionary<int, EventWaitHandle>();

	private static int lastEventHandle;

	/// <summary>The Monitor object of each critical section, by its address.</summary>
	private static readonly Dictionary<nint, object> nativeLocks = new Dictionary<nint, object>();

	[ThreadStatic]
	private static uint lastNativeError;

	internal static uint GetLastNativeError()
	{
		return lastNativeError;
	}

	private static EventWaitHandle FindNativeEvent(nint handle)
	{
		lock (nativeEvents)
		{
			nativeEvents.TryGetValue((int)handle, out EventWaitHandle found);
			if (found == null)
			{
				lastNativeError = 6;
			}
			return found;
		}
	}

	/// <summary>CreateEvent: an unnamed event; returns its handle (1, 2, ...; never reused).</summary>
	internal static void* CreateNativeEvent(void* attributes, int manualReset, int initialState, char* name)
	{
		EventWaitHandle created = new EventWaitHandle(initialState != 0, manualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset);
		lock (nativeEvents)
		{
			nativeEvents.Add(++lastEventHandle, created);
			return (void*)lastEventHandle;
		}
	}

	internal static int ResetNativeEvent(void* handle)
	{
		EventWaitHandle found = FindNativeEvent((nint)handle);
		return found != null && found.Reset() ? 1 : 0;
	}

	/// <summary>Sets the event; used by the registry watch.</summary>
	private static void SetNativeEvent(nint handle)
	{
		FindNativeEvent(handle)?.Set();
	}

	internal static int CloseNativeHandle(void* handle)
	{
		EventWaitHandle found;
		lock (nativeEvents)
		{
			if (nativeEvents.TryGetValue((int)(nint)handle, out found))
			{
				nativeEvents.Remove((int)(nint)handle);
			}
		}
		if (found == null)
		{
			lastNativeError = 6;
			return 0;
		}
		found.Close();
		return 1;
	}

	/// <summary>WaitForSingleObject: 0 when signaled, 258 on timeout, 0xFFFFFFFF for an invalid handle.</summary>
	internal static uint WaitForObject(uint handle, uint milliseconds)
	{
		EventWaitHandle found = FindNativeEvent((nint)handle);
		if (found == null)
		{
			return uint.MaxValue;
		}
		return found.WaitOne(milliseconds == uint.MaxValue ? -1 : (int)Math.Min(milliseconds, int.MaxValue)) ? 0u : 258u;
	}

	/// <summary>1 when handle is an open event handle, else 0.</summary>
	internal static int IsHandleOpen(uint handle)
	{
		lock (nativeEvents)
		{
			return nativeEvents.ContainsKey((int)handle) ? 1 : 0;
		}
	}

	private static object GetLockObject(NativeLock* nativeLock)
	{
		lock (nativeLocks)
		{
			if (!nativeLocks.TryGetValue((nint)nativeLock, out object found))
			{
				found = new object();
				nativeLocks.Add((nint)nativeLock, found);
			}
			return found;
		}
	}

	/// <summary>EnterCriticalSection; the same thread may enter again.</summary>
	internal static void AcquireLock(NativeLock* nativeLock)
	{
		Monitor.Enter(GetLockObject(nativeLock));
	}

	internal static void ReleaseLock(NativeLock* nativeLock)
	{
		Monitor.Exit(GetLockObject(nativeLock));
	}

	internal static void DestroyLock(NativeLock* nativeLock)
	{
		lock (nativeLocks)
		{
			nativeLocks.Remove((nint)nativeLock);
		}
	}

	/// <summary>
	/// FormatMessage for a system message: writes its text and a terminator into buffer and returns the
	/// number of characters written without the terminator; 0 (error 122) when buffer is too small.
	/// </summary>
	internal static uint FormatNativeMessage(uint flags, void* source, uint messageId, uint languageId, char* buffer, uint size, sbyte** arguments)
	{
		string text = new System.ComponentModel.Win32Exception((int)messageId).Message;
		return CopyTextOut(text, buffer, (int)size) != 0 ? (uint)text.Length : 0u;
	}

	/// <summary>Writes text and a terminator into buffer; returns the characters written with it, or 0 (error 122).</summary>
	private static int CopyTextOut(string text, char* buffer, int size)
	{
		if (text.Length + 1 > size)
		{
			lastNativeError = 122;
			return 0;
		}
		for (int i = 0; i < text.Length; i++)
		{
			buffer[i] = text[i];
		}
		buffer[text.Length] = '\0';
		return text.Length + 1;
	}

	/// <summary>
	/// MultiByteToWideChar for the ANSI code page, taken as Latin-1: each byte becomes one character.
	/// Returns the characters written, the count needed when bufferLength is 0, or 0 (error 122).
	/// </summary>
	internal static int ConvertToWide(uint codePage, uint flags, sbyte* bytes, int length, char* buffer, int bufferLength)
	{
		if (bufferLength == 0)
		{
			return length;
		}
		if (length > bufferLength)
		{
			lastNativeError = 122;
			return 0;
		}
		for (int i = 0; i < length; i++)
		{
			buffer[i] = (char)(byte)bytes[i];
		}
		return length;
	}

	/// <summary>ConvertDefaultLocale: the LCID of the current culture for 0, otherwise the given LCID.</summary>
	internal static NativeCultureInfo* GetDefaultCulture(uint locale)
	{
		return (NativeCultureInfo*)(locale != 0u ? locale : (uint)CultureInfo.CurrentCulture.LCID);
	}

	/// <summary>
	/// GetLocaleInfo for an LCID: type 4748 gives the culture's name (such as "en-US"). Returns the characters
	/// written with the terminator; 0 with error 87 for an unknown LCID, 1004 for another type, 122 when the
	/// buffer is too small.
	/// </summary>
	internal static int GetCultureInfo(NativeCultureInfo* locale, uint type, char* data, int length)
	{
		CultureInfo culture;
		try
		{
			culture = CultureInfo.GetCultureInfo((int)(nint)locale);
		}
		catch (CultureNotFoundException)
		{
			lastNativeError = 87;
			return 0;
		}
		if (type != 4748u)
		{
			lastNativeError = 1004;
			return 0;
		}
		return length == 0 ? culture.Name.Length + 1 : CopyTextOut(culture.Name, data, length);
	}
}
