using System;
using System.Collections;
using System.Diagnostics;

/// <summary>
/// Does the host program's part: creates the host object by type name, opens a session, sets the level from the
/// first argument, queries each further argument and prints what comes back, then closes.
/// </summary>
internal static class Program
{
	private static int Main(string[] args)
	{
		int level;
		if (args.Length == 0 || !int.TryParse(args[0], out level))
		{
			Console.WriteLine("usage: Example LEVEL [NAME ...]: LEVEL must be a whole number");
			return 1;
		}
		Trace.Listeners.Add(new ConsoleTraceListener());
		ISessionHost host = (ISessionHost)AppDomain.CurrentDomain.CreateInstanceAndUnwrap("SessionHost", "SessionHost");
		host.Open();
		host.SetLevel(level);
		for (int i = 1; i < args.Length; i++)
		{
			ArrayList results = new ArrayList();
			int count = host.Query(args[i], results);
			Console.WriteLine("Query {0}: {1}", args[i], count);
			foreach (IObjectProxy proxy in results)
			{
				ObjectSnapshot snapshot = proxy.Snapshot();
				Console.WriteLine("  {0} kind {1}: name {2}, count {3}, index {4}, flag {5}, mode {6}, range {7}..{8}",
					proxy.GetType().Name, proxy.GetKind(), snapshot.Name, snapshot.Count, snapshot.Index, snapshot.Flag,
					snapshot.Mode, snapshot.RangeStart, snapshot.RangeEnd);
			}
		}
		Console.WriteLine("Objects created: {0}, matches handed out: {1}, status: {2}", host.GetPrimaryCount(),
			host.GetSecondaryCount(), host.GetStatus());
		host.Close();
		return 0;
	}
}
