// Stands in for MFC's CString (CStringT in the MFC/ATL DLLs). The 4-byte field holds a 32-bit pointer to
// the characters of a heap block; the 8 bytes before the first character hold the length (at -8) and the
// capacity in characters, terminator not counted (at -4). A field of 0 is the empty string.
using System;

internal unsafe partial class Module1
{
	private static char* emptyText;

	/// <summary>The text every empty string gives: one terminator from the heap, made on first use.</summary>
	private static char* GetEmptyText()
	{
		if (emptyText == null)
		{
			char* text = (char*)Allocate(2u);
			*text = '\0';
			emptyText = text;
		}
		return emptyText;
	}

	/// <summary>Constructor: the empty string.</summary>
	internal static void InitHandle(RefCountedHandle* handle)
	{
		*(int*)handle = 0;
	}

	/// <summary>Destructor: frees the text block; the field is left empty.</summary>
	internal static void DestroyHandle(RefCountedHandle* handle)
	{
		int text = *(int*)handle;
		if (text != 0)
		{
			FreeRaw((byte*)text - 8);
		}
		*(int*)handle = 0;
	}

	/// <summary>operator=: the target gets its own copy of the source's text.</summary>
	internal static void AssignHandle(RefCountedHandle* target, RefCountedHandle* source)
	{
		SetStorageChars((StringStorage*)target, GetStorageText((StringStorage*)source), GetStorageLength((StringStorage*)source));
	}

	/// <summary>operator= from characters up to the terminator; null gives the empty string.</summary>
	internal static void AssignChars(RefCountedHandle* handle, char* text)
	{
		int length = 0;
		if (text != null)
		{
			while (text[length] != '\0')
			{
				length++;
			}
		}
		SetStorageChars((StringStorage*)handle, text, length);
	}

	/// <summary>A string made from a managed string (null gives the empty string); returns the handle.</summary>
	internal static RefCountedHandle* InitHandleFromString(RefCountedHandle* handle, string text)
	{
		InitHandle(handle);
		fixed (char* chars = text)
		{
			SetStorageChars((StringStorage*)handle, chars, text == null ? 0 : text.Length);
		}
		return handle;
	}

	private static void SetStorageChars(StringStorage* storage, char* text, int length)
	{
		if (length == 0)
		{
			EmptyStorage(storage);
			return;
		}
		char* buffer = PrepareStringBuffer(storage, length);
		Buffer.MemoryCopy(text, buffer, length * 2L, length * 2L);
		ReleaseStringBuffer(storage, length);
	}

	/// <summary>The characters, terminated; never null.</summary>
	internal static char* GetStorageText(StringStorage* storage)
	{
		int text = *(int*)storage;
		return text != 0 ? (char*)text : GetEmptyText();
	}

	internal static int GetStorageLength(StringStorage* storage)
	{
		int text = *(int*)storage;
		return text != 0 ? *(int*)(text - 8) : 0;
	}

	internal static bool IsStorageEmpty(StringStorage* storage) => GetStorageLength(storage) == 0;

	/// <summary>Empty: frees the text; the field becomes the empty string.</summary>
	internal static void EmptyStorage(StringStorage* storage) => DestroyHandle((RefCountedHandle*)storage);

	/// <summary>
	/// GetBuffer: a writable buffer with room for at least minLength characters and a terminator, holding the
	/// current text. A larger block replaces the old one when it is too small.
	/// </summary>
	internal static char* PrepareStringBuffer(StringStorage* storage, int minLength)
	{
		int text = *(int*)storage;
		if (text != 0 && *(int*)(text - 4) >= minLength)
		{
			return (char*)text;
		}
		int length = GetStorageLength(storage);
		int capacity = Math.Max(minLength, length);
		byte* block = (byte*)Allocate((uint)(capacity * 2 + 10));
		*(int*)block = length;
		*(int*)(block + 4) = capacity;
		char* chars = (char*)(block + 8);
		Buffer.MemoryCopy(GetStorageText(storage), chars, capacity * 2L + 2, length * 2L + 2);
		DestroyHandle((RefCountedHandle*)storage);
		*(int*)storage = (int)chars;
		return chars;
	}

	/// <summary>ReleaseBuffer: the length becomes newLength (-1: up to the first terminator) and the text ends there.</summary>
	internal static void ReleaseStringBuffer(StringStorage* storage, int newLength)
	{
		char* text = (char*)*(int*)storage;
		if (newLength == -1)
		{
			newLength = 0;
			while (text[newLength] != '\0')
			{
				newLength++;
			}
		}
		*(int*)((byte*)text - 8) = newLength;
		text[newLength] = '\0';
	}

	/// <summary>GetBufferSetLength: a buffer of length characters, with the length set to it.</summary>
	internal static char* LockStringBuffer(StringStorage* storage, int length)
	{
		char* buffer = PrepareStringBuffer(storage, length);
		ReleaseStringBuffer(storage, length);
		return buffer;
	}

	/// <summary>Compare with text, as wcscmp: 0 when equal, negative when the string sorts first.</summary>
	internal static int CompareText(RefCountedHandle* handle, char* text)
	{
		char* chars = GetStorageText((StringStorage*)handle);
		while (*chars == *text && *chars != '\0')
		{
			chars++;
			text++;
		}
		return *chars - *text;
	}

	internal static bool HandlesEqual(RefCountedHandle* left, RefCountedHandle* right)
	{
		return CompareText(left, GetStorageText((StringStorage*)right)) == 0;
	}
}
