// Stands in for the remaining Win32 and C runtime calls of the module: GetDateFormat (the current date in the
// user's default format), wcsncpy_s, and InterlockedIncrement/InterlockedDecrement.
using System;
using System.Globalization;
using System.Threading;

internal unsafe partial class Module1
{
	/// <summary>
	/// GetDateFormat for the current date with no format given: the current culture's short date. Returns the
	/// characters written with the terminator, the count needed when length is 0, or 0 (error 122).
	/// </summary>
	internal static int FormatCurrentDate(uint locale, uint flags, int date, int format, char* buffer, int length)
	{
		string text = DateTime.Now.ToString("d", CultureInfo.CurrentCulture);
		return length == 0 ? text.Length + 1 : CopyTextOut(text, buffer, length);
	}

	/// <summary>
	/// wcsncpy_s: copies at most count characters of source, stopping at its terminator, and ends the copy with
	/// one. A null argument, or a copy with its terminator longer than destinationSize, is an invalid parameter;
	/// the destination is then emptied when it can be.
	/// </summary>
	internal static void CopyCharsChecked(char* destination, uint destinationSize, char* source, uint count)
	{
		if (destination != null && destinationSize != 0u && source != null)
		{
			uint copied = 0u;
			while (copied < count && copied < destinationSize && source[copied] != '\0')
			{
				destination[copied] = source[copied];
				copied++;
			}
			if (copied < destinationSize)
			{
				destination[copied] = '\0';
				return;
			}
		}
		if (destination != null && destinationSize != 0u)
		{
			destination[0] = '\0';
		}
		ThrowInvalidState();
	}

	/// <summary>InterlockedIncrement: adds one to the 32-bit value and returns the result.</summary>
	internal static int InterlockedIncrement(int* value)
	{
		return Interlocked.Increment(ref *value);
	}

	/// <summary>InterlockedDecrement: subtracts one from the 32-bit value and returns the result.</summary>
	internal static int InterlockedDecrement(int* value)
	{
		return Interlocked.Decrement(ref *value);
	}
}
