// Stands in for the C runtime: time/_time64, the wide-string functions (wcslen, wcsdup, wcschr, wcstok and
// the length-given duplicate), free of those strings, and the call of a cleanup function on unwind.
using System;

internal unsafe partial class Module1
{
	/// <summary>wcstok's saved position, where the next call with a null text goes on.</summary>
	[ThreadStatic]
	private static char* tokenPosition;

	/// <summary>time: seconds since 1970-01-01 UTC, also stored through value when it is not null.</summary>
	internal static long QueryTime(long* value)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (value != null)
		{
			*value = now;
		}
		return now;
	}

	/// <summary>time with the result pointer given as a 32-bit value; 0 stores nothing.</summary>
	internal static long GetTime(int value)
	{
		return QueryTime((long*)value);
	}

	/// <summary>wcslen: the number of characters before the terminator.</summary>
	internal static uint GetWideLength(char* text)
	{
		char* end = text;
		while (*end != '\0')
		{
			end++;
		}
		return (uint)(end - text);
	}

	/// <summary>A heap copy of the first length characters of text with a terminator; null when out of memory.</summary>
	internal static char* DuplicateWideString(char* text, uint length)
	{
		char* copy = (char*)Allocate((length + 1u) * 2u);
		if (copy != null)
		{
			Buffer.MemoryCopy(text, copy, length * 2ul, length * 2ul);
			copy[length] = '\0';
		}
		return copy;
	}

	/// <summary>wcsdup: a heap copy of text; null for null text or when out of memory.</summary>
	internal static char* DuplicateWide(char* text)
	{
		return text == null ? null : DuplicateWideString(text, GetWideLength(text));
	}

	/// <summary>Frees a string made by DuplicateWide or DuplicateWideString.</summary>
	internal static void FreeWideString(char* text)
	{
		FreeRaw(text);
	}

	/// <summary>wcschr: the first occurrence of value in text (the terminator counts), or null.</summary>
	internal static char* FindWideCharCore(char* text, char value)
	{
		for (char* current = text; ; current++)
		{
			if (*current == value)
			{
				return current;
			}
			if (*current == '\0')
			{
				return null;
			}
		}
	}

	/// <summary>
	/// wcstok: the next token of text, or of the saved position when text is null, ending it with a
	/// terminator over the delimiter that follows it; null when only delimiters are left.
	/// </summary>
	internal static char* TokenizeWide(char* text, char* delimiters)
	{
		char* current = text != null ? text : tokenPosition;
		if (current == null)
		{
			return null;
		}
		while (*current != '\0' && FindWideCharCore(delimiters, *current) != null)
		{
			current++;
		}
		if (*current == '\0')
		{
			tokenPosition = current;
			return null;
		}
		char* token = current;
		while (*current != '\0' && FindWideCharCore(delimiters, *current) == null)
		{
			current++;
		}
		if (*current != '\0')
		{
			*current++ = '\0';
		}
		tokenPosition = current;
		return token;
	}

	/// <summary>Calls the cleanup function with its argument, as the unwind of a failed construction does.</summary>
	internal static void InvokeCleanup(delegate*<void*, void> cleanup, void* argument)
	{
		cleanup(argument);
	}
}
