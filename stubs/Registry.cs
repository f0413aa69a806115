// Stands in for the Win32 registry (RegOpenKeyEx, RegCloseKey, RegSetValueEx, RegDeleteKey, RegDeleteValue,
// RegQueryInfoKey, RegNotifyChangeKeyValue), handed on to Mono's Microsoft.Win32.Registry. HKEYs are small
// integers; the predefined roots keep their Win32 values (0x80000000 HKEY_CLASSES_ROOT ... 0x80000005
// HKEY_CURRENT_CONFIG). A change watch is an event set when a value or key under the watched key changes
// through these calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

internal unsafe partial class Module1
{
	private sealed class OpenRegistryKeyEntry
	{
		internal uint Root;
		internal string Path;
		internal RegistryKey Key;

		/// <summary>The key's full name, such as HKEY_CURRENT_USER\Software\Name.</summary>
		internal string FullPath => JoinRegistryPath(GetRegistryRoot(Root).Name, Path);
	}

	private sealed class RegistryWatch
	{
		internal uint Key;
		internal string FullPath;
		internal bool Subtree;
		internal uint Filter;
		internal nint Event;
	}

	private static readonly Dictionary<uint, OpenRegistryKeyEntry> registryKeys = new Dictionary<uint, OpenRegistryKeyEntry>();

	private static readonly List<RegistryWatch> registryWatches = new List<RegistryWatch>();

	private static uint lastRegistryKey;

	private static bool IsRegistryRoot(uint key)
	{
		return key >= 0x80000000u && key <= 0x80000005u;
	}

	private static RegistryKey GetRegistryRoot(uint key)
	{
		switch (key)
		{
			case 0x80000000u: return Registry.ClassesRoot;
			case 0x80000001u: return Registry.CurrentUser;
			case 0x80000002u: return Registry.LocalMachine;
			case 0x80000003u: return Registry.Users;
			case 0x80000004u: return Registry.PerformanceData;
			default: return Registry.CurrentConfig;
		}
	}

	/// <summary>The open key behind an HKEY (a predefined root or a handle from OpenRegistryKey), or null.</summary>
	private static OpenRegistryKeyEntry FindRegistryKey(RegistryKeyHandle* key)
	{
		uint handle = (uint)(nint)key;
		if (IsRegistryRoot(handle))
		{
			return new OpenRegistryKeyEntry { Root = handle, Path = "", Key = GetRegistryRoot(handle) };
		}
		lock (registryKeys)
		{
			registryKeys.TryGetValue(handle, out OpenRegistryKeyEntry found);
			return found;
		}
	}

	private static string JoinRegistryPath(string path, string name)
	{
		return path.Length == 0 ? name : name.Length == 0 ? path : path + "\\" + name;
	}

	/// <summary>
	/// RegOpenKeyEx: opens subKey (the key itself again when null or empty; a root stays the root) and stores
	/// the HKEY as 32 bits.
	/// </summary>
	internal static int OpenRegistryKey(RegistryKeyHandle* key, char* subKey, uint options, uint access, RegistryKeyHandle** result)
	{
		OpenRegistryKeyEntry parent = FindRegistryKey(key);
		if (parent == null)
		{
			return 6;
		}
		string path = JoinRegistryPath(parent.Path, subKey == null ? "" : new string(subKey));
		if (path.Length == 0)
		{
			*(int*)result = (int)parent.Root;
			return 0;
		}
		RegistryKey opened;
		try
		{
			// KEY_SET_VALUE (2) or KEY_CREATE_SUB_KEY (4) asks for a writable key.
			opened = GetRegistryRoot(parent.Root).OpenSubKey(path, (access & 6u) != 0u);
		}
		catch (Exception e) when (e is System.Security.SecurityException || e is UnauthorizedAccessException)
		{
			return 5;
		}
		if (opened == null)
		{
			return 2;
		}
		lock (registryKeys)
		{
			registryKeys.Add(++lastRegistryKey, new OpenRegistryKeyEntry { Root = parent.Root, Path = path, Key = opened });
			*(int*)result = (int)lastRegistryKey;
		}
		return 0;
	}

	/// <summary>RegCloseKey: closes the key and drops its watches; closing a predefined root does nothing.</summary>
	internal static int CloseRegistryKey(uint key)
	{
		if (IsRegistryRoot(key))
		{
			return 0;
		}
		OpenRegistryKeyEntry found;
		lock (registryKeys)
		{
			if (!registryKeys.TryGetValue(key, out found))
			{
				return 6;
			}
			registryKeys.Remove(key);
		}
		lock (registryWatches)
		{
			registryWatches.RemoveAll(watch => watch.Key == key);
		}
		found.Key.Close();
		return 0;
	}

	/// <summary>RegSetValueEx for REG_SZ (1; data is UTF-16 with its terminator) and REG_BINARY (3).</summary>
	internal static int SetRegistryValue(RegistryKeyHandle* key, char* name, uint reserved, uint type, byte* data, uint size)
	{
		OpenRegistryKeyEntry found = FindRegistryKey(key);
		if (found == null)
		{
			return 6;
		}
		if (type != 1u && type != 3u)
		{
			return 87;
		}
		string valueName = name == null ? "" : new string(name);
		if (type == 1u)
		{
			string text = new string((char*)data, 0, (int)(size / 2u)).TrimEnd('\0');
			return ChangeRegistry(found, 4u, () => found.Key.SetValue(valueName, text, RegistryValueKind.String));
		}
		byte[] bytes = new byte[size];
		System.Runtime.InteropServices.Marshal.Copy((IntPtr)data, bytes, 0, (int)size);
		return ChangeRegistry(found, 4u, () => found.Key.SetValue(valueName, bytes, RegistryValueKind.Binary));
	}

	/// <summary>RegDeleteValue: 2 when there is no value of that name.</summary>
	internal static int DeleteRegistryValue(RegistryKeyHandle* key, char* name)
	{
		OpenRegistryKeyEntry found = FindRegistryKey(key);
		if (found == null)
		{
			return 6;
		}
		string valueName = name == null ? "" : new string(name);
		if (found.Key.GetValue(valueName) == null)
		{
			return 2;
		}
		return ChangeRegistry(found, 4u, () => found.Key.DeleteValue(valueName));
	}

	/// <summary>RegDeleteKey: deletes the subkey name, which must have no subkeys of its own (else 5); 2 when it does not exist.</summary>
	internal static int DeleteRegistryKey(RegistryKeyHandle* key, char* name)
	{
		OpenRegistryKeyEntry found = FindRegistryKey(key);
		if (found == null)
		{
			return 6;
		}
		string subKey = new string(name);
		using (RegistryKey existing = found.Key.OpenSubKey(subKey))
		{
			if (existing == null)
			{
				return 2;
			}
			if (existing.SubKeyCount != 0)
			{
				return 5;
			}
		}
		return ChangeRegistry(found, 1u, () => found.Key.DeleteSubKey(subKey));
	}

	/// <summary>
	/// Runs a change of the key and sets the events of the watches it matches: a watch on that key, or on a
	/// key above it with subtree set, whose filter has the change's bit (1 name, 4 value). A watch fires once.
	/// Returns 0, or 5 when the key cannot be written.
	/// </summary>
	private static int ChangeRegistry(OpenRegistryKeyEntry entry, uint change, Action apply)
	{
		try
		{
			apply();
		}
		catch (UnauthorizedAccessException)
		{
			return 5;
		}
		string changed = entry.FullPath;
		List<RegistryWatch> fired;
		lock (registryWatches)
		{
			fired = registryWatches.Where(watch => (watch.Filter & change) != 0u && (string.Equals(changed, watch.FullPath, StringComparison.OrdinalIgnoreCase) || watch.Subtree && changed.StartsWith(watch.FullPath + "\\", StringComparison.OrdinalIgnoreCase))).ToList();
			registryWatches.RemoveAll(fired.Contains);
		}
		foreach (RegistryWatch watch in fired)
		{
			SetNativeEvent(watch.Event);
		}
		return 0;
	}

	/// <summary>
	/// RegNotifyChangeKeyValue (asynchronous): the event is set at the next change of the key, or of any key
	/// under it when subtree is nonzero, that the filter asks for (1 name, 4 value).
	/// </summary>
	internal static int WatchRegistryKey(RegistryKeyHandle* key, int subtree, uint filter, void* eventHandle, int asynchronous)
	{
		OpenRegistryKeyEntry found = FindRegistryKey(key);
		if (found == null)
		{
			return 6;
		}
		if (eventHandle == null || IsHandleOpen((uint)(nint)eventHandle) == 0)
		{
			return 87;
		}
		lock (registryWatches)
		{
			registryWatches.Add(new RegistryWatch { Key = (uint)(nint)key, FullPath = found.FullPath, Subtree = subtree != 0, Filter = filter, Event = (nint)eventHandle });
		}
		return 0;
	}

	/// <summary>
	/// RegQueryInfoKey: counts and longest lengths (in characters for names, bytes for data) of the subkeys and
	/// values. Keys have no class (an empty string) and no security descriptor; the last write time is 0.
	/// </summary>
	internal static int QueryRegistryKeyInfo(RegistryKeyHandle* key, char* className, uint* classLength, uint* reserved, uint* subKeyCount, uint* maxSubKeyLength, uint* maxClassLength, uint* valueCount, uint* maxValueNameLength, uint* maxValueLength, uint* securityDescriptorLength, NativeFileTime* lastWriteTime)
	{
		OpenRegistryKeyEntry found = FindRegistryKey(key);
		if (found == null)
		{
			return 6;
		}
		if (className != null)
		{
			if (*classLength == 0u)
			{
				return 234;
			}
			*className = '\0';
		}
		if (classLength != null)
		{
			*classLength = 0u;
		}
		string[] subKeys = found.Key.GetSubKeyNames();
		string[] values = found.Key.GetValueNames();
		if (subKeyCount != null)
		{
			*subKeyCount = (uint)subKeys.Length;
		}
		if (maxSubKeyLength != null)
		{
			*maxSubKeyLength = (uint)subKeys.Select(name => name.Length).DefaultIfEmpty().Max();
		}
		if (maxClassLength != null)
		{
			*maxClassLength = 0u;
		}
		if (valueCount != null)
		{
			*valueCount = (uint)values.Length;
		}
		if (maxValueNameLength != null)
		{
			*maxValueNameLength = (uint)values.Select(name => name.Length).DefaultIfEmpty().Max();
		}
		if (maxValueLength != null)
		{
			*maxValueLength = (uint)values.Select(name => RegistryDataSize(found.Key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames))).DefaultIfEmpty().Max();
		}
		if (securityDescriptorLength != null)
		{
			*securityDescriptorLength = 0u;
		}
		if (lastWriteTime != null)
		{
			*(long*)lastWriteTime = 0L;
		}
		return 0;
	}

	/// <summary>The size in bytes a value's data has in the registry (strings as UTF-16 with terminators).</summary>
	private static int RegistryDataSize(object value)
	{
		switch (value)
		{
			case string text:
				return (text.Length + 1) * 2;
			case string[] lines:
				return (lines.Sum(line => line.Length + 1) + 1) * 2;
			case byte[] bytes:
				return bytes.Length;
			case long _:
				return 8;
			default:
				return 4;
		}
	}
}
