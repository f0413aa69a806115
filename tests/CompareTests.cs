/*
 * Checks the module's compare helpers on raw stack memory cast to its native types: two region
 * positions match only when both ints match, and two text handles match only while both still hold
 * text.
 */
using Xunit;

/// <summary>
/// The module's own compare helpers: equal positions and equal text count as the same, an empty string as empty.
/// </summary>
public sealed class CompareTests
{
	[Fact]
	public unsafe void PositionsOfOneOwnerAreTheSameOnlyWhenEqual()
	{
		// Each position is two ints laid out as a RegionIterator, and both arrays start as the
		// same pair.
		int* left = stackalloc int[] { 1, 5 };
		int* right = stackalloc int[] { 1, 5 };
		Assert.True(Module1.IsSamePosition((RegionIterator*)left, (RegionIterator*)right));
		// Changing only the second int is enough to make the two positions differ.
		right[1] = 6;
		Assert.False(Module1.IsSamePosition((RegionIterator*)left, (RegionIterator*)right));
	}

	[Fact]
	public unsafe void StringsAreTheSameOnlyWithEqualTextAndEmptyOnlyWithoutText()
	{
		// Each zeroed int serves as the storage of one handle, which the next calls fill with
		// text.
		int left = 0, right = 0;
		Module1.InitHandleFromString((RefCountedHandle*)&left, "alpha");
		Module1.InitHandleFromString((RefCountedHandle*)&right, "alpha");
		Assert.True(Module1.IsSameText((RefCountedHandle*)&left, (RefCountedHandle*)&right));
		Assert.Equal(0, Module1.IsBucketEmpty((Bucket*)&left));
		// Once right is destroyed it no longer matches left and reads as an empty bucket, while
		// left still holds text.
		Module1.DestroyHandle((RefCountedHandle*)&right);
		Assert.False(Module1.IsSameText((RefCountedHandle*)&left, (RefCountedHandle*)&right));
		Assert.Equal(1, Module1.IsBucketEmpty((Bucket*)&right));
		Module1.DestroyHandle((RefCountedHandle*)&left);
	}
}
