using System;
using System.Diagnostics;

/// <summary>
/// The level and status of the session, as GetSettings reads them and ApplySettings applies them.
/// </summary>
[Serializable]
public class SettingsBlock
{
	public int Level;

	public int Status;
}

/// <summary>
/// A copy of one native object's name and fields.
/// </summary>
[Serializable]
public class ObjectSnapshot
{
	public string Name;

	public int Kind;

	public int Count;

	public int Index;

	public int Flag;

	public int Mode;

	public int RangeStart;

	public int RangeEnd;
}

[Serializable]
public class ObjectOwner
{
}

[Serializable]
public class ManagedBounds
{
	public int Minimum;

	public int Maximum;
}

[Serializable]
public class ManagedBoundsPair
{
	public int Offset;

	public int Length;

	public ManagedBounds Range;
}

/// <summary>
/// The managed target of a native object. Dispose drops both bounds.
/// </summary>
[Serializable]
public class ManagedContext : IDisposable
{
	public string Key;

	public int Mode;

	public int State;

	public ManagedBoundsPair PrimaryBounds;

	public ManagedBoundsPair SecondaryBounds;

	public void Dispose()
	{
		PrimaryBounds = null;
		SecondaryBounds = null;
	}
}

public enum ContextChangeKind
{
	Reset,
	Released
}

public enum ContextEventCode
{
	ListUpdated,
	Flushed
}

/// <summary>
/// Writes one trace line per event, "name: what".
/// </summary>
public static class ContextEventLog
{
	public static void Record(string name, ContextChangeKind kind)
	{
		Trace.WriteLine(name + ": " + kind);
	}

	public static void Record(string name, ContextEventCode code)
	{
		Trace.WriteLine(name + ": " + code);
	}
}
