/*
 * Exercises the module through SessionHost: the constructor opens a session, each query hands back
 * a tracked NativeProxy, and Dispose closes the session unless the test already did. A TraceLog
 * listener collects the lines written through Trace, so tests can assert on notices such as
 * "alpha: Released". Some helpers read native objects directly at fixed byte offsets, so they
 * depend on that memory layout. Objects are created by name on first query, take the current level
 * as their kind, and report fallback values once detached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the module the way a host does: through SessionHost and the proxies its queries hand back.
/// </summary>
public sealed class SessionTests : IDisposable
{
	private readonly SessionHost host = new SessionHost();
	private readonly TraceLog log = new TraceLog();

	public SessionTests()
	{
		// The listener is added per test and removed in Dispose, so each test sees only its own
		// lines.
		Trace.Listeners.Add(log);
		host.Open();
	}

	public unsafe void Dispose()
	{
		// Some tests close the host themselves, and checking the static session keeps Dispose from
		// closing it a second time.
		if (SessionHost.NativeSession != null)
		{
			host.Close();
		}
		Trace.Listeners.Remove(log);
	}

	/// <summary>
	/// Asserts that the query matched exactly one object and returns the proxy it placed first in
	/// the results.
	/// </summary>
	private NativeProxy QueryOne(string name)
	{
		ArrayList results = new ArrayList();
		Assert.Equal(1, host.Query(name, results));
		return (NativeProxy)results[0];
	}

	private static unsafe int[] Items(NativeProxy proxy)
	{
		// Reads the item array pointer stored at byte offset 96 of the native object, then copies
		// GetCount ints from it.
		int* items = (int*)*(int*)((byte*)proxy.NativePointer + 96);
		int[] copy = new int[proxy.GetCount()];
		for (int i = 0; i < copy.Length; i++)
		{
			copy[i] = items[i];
		}
		return copy;
	}

	/// <summary>
	/// Each field gets a distinct value, so a copy can be checked field by field.
	/// </summary>
	private static ManagedContext Context(string key)
	{
		return new ManagedContext
		{
			Key = key, Mode = 2, State = 3,
			PrimaryBounds = new ManagedBoundsPair { Offset = 4, Length = 5, Range = new ManagedBounds { Minimum = 1, Maximum = 9 } },
			SecondaryBounds = new ManagedBoundsPair { Offset = 6, Length = 7, Range = new ManagedBounds { Minimum = 2, Maximum = 8 } },
		};
	}

	[Fact]
	public void QueryBeforeOpenFindsNothing()
	{
		// After the fixture's host is closed there is no session, so a fresh SessionHost finds 0
		// matches.
		host.Close();
		Assert.Equal(0, new SessionHost().Query("alpha", new ArrayList()));
	}

	[Fact]
	public unsafe void CloseReleasesEveryObjectAndDetachesItsProxy()
	{
		NativeProxy alpha = QueryOne("alpha");
		NativeProxy beta = QueryOne("beta");
		host.Close();
		Assert.True(SessionHost.NativeSession == null);
		// Proxies taken before Close are detached and report kind -1.
		Assert.Equal(-1, alpha.GetKind());
		Assert.Equal(-1, beta.GetKind());
		Assert.Empty(host.GetTrackedObjects());
		Assert.Contains("alpha: Released", log.Lines);
		Assert.Contains("beta: Released", log.Lines);
		Assert.Equal(0, host.Query("alpha", new ArrayList()));
	}

	[Fact]
	public void QueryCreatesAnObjectOnceAndThenHandsBackItsTrackedProxy()
	{
		host.SetLevel(2);
		NativeProxy first = QueryOne("alpha");
		Assert.IsType<fka>(first);
		Assert.Equal(2, first.GetKind());
		// A second query by the same name returns the same proxy instance and creates no new
		// object.
		Assert.Same(first, QueryOne("alpha"));
		Assert.Same(first, Assert.Single(host.GetTrackedObjects()));
	}

	[Fact]
	public void QueryMatchesWholeNamesWithCase()
	{
		NativeProxy alpha = QueryOne("alpha");
		Assert.NotSame(alpha, QueryOne("Alpha"));
		Assert.NotSame(alpha, QueryOne("alph"));
		Assert.NotSame(alpha, QueryOne("alphabet"));
		// Matching is exact and case-sensitive, so alpha, Alpha, alph and alphabet are four
		// separate objects.
		Assert.Equal(4, host.GetPrimaryCount());
	}

	/// <summary>
	/// The level becomes the new object's kind; kinds 2, 4, 5 and 8 yield their own proxy classes
	/// and kind 3 yields the base NativeProxy.
	/// </summary>
	[Theory]
	[InlineData(2, typeof(fka))]
	[InlineData(4, typeof(anb))]
	[InlineData(5, typeof(b4a))]
	[InlineData(8, typeof(e4l))]
	[InlineData(3, typeof(NativeProxy))]
	public unsafe void TheProxyClassFollowsTheKind(int level, Type expected)
	{
		host.SetLevel(level);
		NativeProxy proxy = QueryOne("alpha");
		Assert.IsType(expected, proxy);
		SessionHost.Untrack(proxy.NativePointer);
		Assert.Equal(-1, proxy.GetKind());
	}

	[Fact]
	public void CountsObjectsCreatedAndMatchesHandedOut()
	{
		host.SetLevel(2);
		QueryOne("alpha");
		QueryOne("alpha");
		host.SetLevel(5);
		Assert.IsType<b4a>(QueryOne("beta"));
		// The primary count covers objects created (alpha and beta, 2), and the secondary count
		// covers matches handed out (three queries, 3).
		Assert.Equal(2, host.GetPrimaryCount());
		Assert.Equal(3, host.GetSecondaryCount());
	}

	[Fact]
	public void QueryByIndexGivesTheKindOrMinusOneOutsideTheList()
	{
		host.SetLevel(2);
		QueryOne("alpha");
		host.SetLevel(5);
		QueryOne("beta");
		// Indexes follow creation order; 2 and -1 fall outside the two-object list and give -1.
		Assert.Equal(2, host.QueryByIndex(0));
		Assert.Equal(5, host.QueryByIndex(1));
		Assert.Equal(-1, host.QueryByIndex(2));
		Assert.Equal(-1, host.QueryByIndex(-1));
	}

	[Fact]
	public unsafe void OptionValueAndShutdownSetTheStatus()
	{
		host.SetOptionValue(9);
		Assert.Equal(9, host.GetStatus());
		// Reads the window pointer at byte offset 32 of the native session, then sends it message
		// 16, after which the status reads 1.
		Module1.SendMessage(*(ActiveWindow**)((byte*)SessionHost.NativeSession + 32), 16u, 0u, 0);
		Assert.Equal(1, host.GetStatus());
	}

	[Fact]
	public void SettingsCarryLevelAndStatus()
	{
		host.ApplySettings(new SettingsBlock { Level = 4, Status = 3 });
		SettingsBlock settings = host.GetSettings();
		Assert.Equal(4, settings.Level);
		Assert.Equal(3, settings.Status);
		host.SetLevel(6);
		Assert.Equal(6, host.GetSettings().Level);
		// A level set through SetLevel shows in the settings and becomes the kind of the next
		// object created.
		Assert.Equal(6, QueryOne("alpha").GetKind());
	}

	[Fact]
	public unsafe void UntrackDetachesOneProxyAndClearTrackingKeepsPointers()
	{
		NativeProxy alpha = QueryOne("alpha");
		NativeProxy beta = QueryOne("beta");
		SessionHost.Untrack(alpha.NativePointer);
		// Untracking the same pointer twice does not throw, and alpha stays detached.
		SessionHost.Untrack(alpha.NativePointer);
		Assert.Equal(-1, alpha.GetKind());
		Assert.Same(beta, Assert.Single(host.GetTrackedObjects()));
		// ClearTracking empties the tracked list, but beta stays attached and still reports its
		// kind 0 rather than -1.
		SessionHost.ClearTracking();
		Assert.Empty(host.GetTrackedObjects());
		Assert.Equal(0, beta.GetKind());
	}

	[Fact]
	public void SnapshotShowsTheObjectsFields()
	{
		host.SetLevel(4);
		NativeProxy proxy = QueryOne("alpha");
		proxy.Merge(new ArrayList { 1, 4, 9 }, new ArrayList { 2, 3 });
		proxy.SetRange(1, 4);
		proxy.SetIndexValue(2);
		proxy.SetMode(7);
		proxy.SetFlag(1);
		ObjectSnapshot snapshot = proxy.Snapshot();
		Assert.Equal("alpha", snapshot.Name);
		Assert.Equal(4, snapshot.Kind);
		// Count 5 comes from merging three items with two.
		Assert.Equal(5, snapshot.Count);
		Assert.Equal(2, snapshot.Index);
		Assert.Equal(1, snapshot.Flag);
		Assert.Equal(7, snapshot.Mode);
		Assert.Equal(1, snapshot.RangeStart);
		Assert.Equal(4, snapshot.RangeEnd);
	}

	[Fact]
	public void MergeJoinsTwoAscendingListsAndSizesTheBuffer()
	{
		NativeProxy proxy = QueryOne("alpha");
		Assert.Equal(5, proxy.Merge(new ArrayList { 1, 4, 9 }, new ArrayList { 2, 3 }));
		Assert.Equal(new[] { 1, 2, 3, 4, 9 }, Items(proxy));
		Assert.Equal(5, proxy.GetCount());
		// Size is the item count times four bytes: 5 × 4 = 20.
		Assert.Equal(20uL, proxy.GetSize());
	}

	[Fact]
	public void MergeKeepsDuplicatesAndTakesEmptyLists()
	{
		NativeProxy proxy = QueryOne("alpha");
		// Duplicates within and across lists are all kept, and each Merge replaces the items of
		// the one before.
		Assert.Equal(5, proxy.Merge(new ArrayList { 2, 2, 5 }, new ArrayList { 2, 5 }));
		Assert.Equal(new[] { 2, 2, 2, 5, 5 }, Items(proxy));
		Assert.Equal(2, proxy.Merge(new ArrayList(), new ArrayList { 3, 7 }));
		Assert.Equal(new[] { 3, 7 }, Items(proxy));
		Assert.Equal(0, proxy.Merge(new ArrayList(), new ArrayList()));
		Assert.Equal(0uL, proxy.GetSize());
	}

	[Fact]
	public void RangeIndexAndValidate()
	{
		NativeProxy proxy = QueryOne("alpha");
		proxy.Merge(new ArrayList { 1, 4, 9 }, new ArrayList { 2, 3 });
		proxy.SetRange(1, 4);
		proxy.SetIndexValue(2);
		Assert.Equal(2, proxy.GetIndex());
		// Length is end minus start: 4 − 1 = 3.
		Assert.Equal(3, proxy.GetLength());
		// Here 1 ≤ 2 < 4 ≤ 5 holds; after index 4 is set, the index equals the end and the check
		// fails.
		Assert.Equal(1, proxy.Validate());
		proxy.SetIndexValue(4);
		Assert.Equal(0, proxy.Validate());
	}

	/// <summary>
	/// With count 5, an index equal to end fails, as does an index below start, a negative start,
	/// an end of 6, and the empty range 2 to 2.
	/// </summary>
	[Theory]
	[InlineData(0, 0, 5, 1)]
	[InlineData(0, 4, 5, 1)]
	[InlineData(0, 5, 5, 0)]
	[InlineData(1, 0, 5, 0)]
	[InlineData(-1, 0, 5, 0)]
	[InlineData(0, 0, 6, 0)]
	[InlineData(2, 2, 2, 0)]
	public void ValidateNeedsStartAtMostIndexBelowEndAtMostCount(int start, int index, int end, int expected)
	{
		NativeProxy proxy = QueryOne("alpha");
		proxy.Merge(new ArrayList { 1, 2, 3 }, new ArrayList { 4, 5 });
		proxy.SetRange(start, end);
		proxy.SetIndexValue(index);
		Assert.Equal(expected, proxy.Validate());
	}

	[Fact]
	public void TargetIsCopiedIntoASeparateContext()
	{
		NativeProxy proxy = QueryOne("alpha");
		ManagedContext context = Context("key");
		proxy.SetTarget(context);
		ManagedContext target = proxy.GetTarget();
		// The stored target is a separate copy, down to its bounds objects.
		Assert.NotSame(context, target);
		Assert.NotSame(context.PrimaryBounds, target.PrimaryBounds);
		Assert.Equal("key", target.Key);
		Assert.Equal(2, target.Mode);
		Assert.Equal(3, target.State);
		Assert.Equal(5, target.PrimaryBounds.Length);
		Assert.Equal(9, target.PrimaryBounds.Range.Maximum);
		Assert.Equal(6, target.SecondaryBounds.Offset);
		Assert.Equal(2, target.SecondaryBounds.Range.Minimum);
	}

	[Fact]
	public void TargetAndNamesRefuseIncompleteInputAndNullClearsTheTarget()
	{
		NativeProxy proxy = QueryOne("alpha");
		proxy.SetTarget(Context("key"));
		proxy.SetTarget(null);
		Assert.Null(proxy.GetTarget());
		ManagedContext partial = Context("key");
		partial.SecondaryBounds = null;
		// A context missing SecondaryBounds throws NullReferenceException, as do null names, and
		// neither call logs ListUpdated.
		Assert.Throws<NullReferenceException>(() => proxy.SetTarget(partial));
		Assert.Throws<NullReferenceException>(() => proxy.SetNames(null));
		Assert.DoesNotContain("alpha: ListUpdated", log.Lines);
	}

	[Fact]
	public void NamesAreCopiedAndLogged()
	{
		NativeProxy proxy = QueryOne("alpha");
		string[] names = { "x", "y" };
		proxy.SetNames(names);
		// Changing the caller's array after SetNames leaves the stored names as they were.
		names[0] = "z";
		Assert.Equal(new[] { "x", "y" }, proxy.GetNames());
		Assert.Contains("alpha: ListUpdated", log.Lines);
	}

	[Fact]
	public void FlushNotifiesOnlyAfterBegin()
	{
		NativeProxy proxy = QueryOne("alpha");
		// A flush before Begin logs nothing, and after Begin two flushes log "alpha: Flushed" only
		// once.
		proxy.Flush();
		Assert.DoesNotContain("alpha: Flushed", log.Lines);
		proxy.Begin();
		proxy.Flush();
		proxy.Flush();
		Assert.Single(log.Lines, "alpha: Flushed");
	}

	[Fact]
	public void ResetEmptiesTheObjectAndItsTarget()
	{
		NativeProxy proxy = QueryOne("alpha");
		proxy.Merge(new ArrayList { 1, 4, 9 }, new ArrayList { 2, 3 });
		proxy.SetIndexValue(3);
		proxy.SetTarget(Context("key"));
		proxy.Reset();
		Assert.Equal(0, proxy.GetCount());
		Assert.Equal(0, proxy.GetIndex());
		Assert.Contains("alpha: Reset", log.Lines);
		// After Reset the target is still returned, but with its key and both bounds null.
		ManagedContext target = proxy.GetTarget();
		Assert.Null(target.Key);
		Assert.Null(target.PrimaryBounds);
		Assert.Null(target.SecondaryBounds);
	}

	[Fact]
	public void ADetachedProxyTakesItsFallbacks()
	{
		NativeProxy proxy = QueryOne("alpha");
		proxy.SetNames(new[] { "x" });
		// Once closed, setters and Begin and Flush run without throwing, while getters return -1,
		// 0, null or an empty snapshot and a Merge yields nothing.
		host.Close();
		proxy.SetMode(3);
		proxy.Begin();
		proxy.Flush();
		Assert.Equal(-1, proxy.GetKind());
		Assert.Equal(0, proxy.GetCount());
		Assert.Null(proxy.GetNames());
		Assert.Null(proxy.GetTarget().Key);
		Assert.Null(proxy.Snapshot().Name);
		Assert.Equal(0uL, proxy.GetSize());
		Assert.Equal(0, proxy.Merge(new ArrayList { 1 }, new ArrayList()));
		Assert.Equal(0, proxy.Validate());
	}

	/// <summary>
	/// Only WriteLine records a line and Write is dropped, so assertions match whole lines.
	/// </summary>
	private sealed class TraceLog : TraceListener
	{
		public readonly List<string> Lines = new List<string>();

		public override void Write(string message)
		{
		}

		public override void WriteLine(string message)
		{
			Lines.Add(message);
		}
	}
}
