// Stands in for MFC's CArchive (the MFC DLL): reading and writing bytes, the count and string-length
// prefixes, and AfxThrowArchiveException. Bit 0 of the word at +24 set means the archive is loading. An
// archive reads from and writes to the System.IO.Stream bound to its address by AttachArchiveStream.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>CArchiveException: the cause (3 is a read past the end) and the error code that came with it.</summary>
internal sealed class ArchiveException : IOException
{
	internal ArchiveException(int cause, int error) : base("Archive error, cause " + cause + ".")
	{
		Cause = cause;
		Error = error;
	}

	internal int Cause { get; }

	internal int Error { get; }
}

internal unsafe partial class Module1
{
	private static readonly Dictionary<IntPtr, Stream> archiveStreams = new Dictionary<IntPtr, Stream>();

	/// <summary>Binds the stream the archive reads and writes; a null stream unbinds it.</summary>
	internal static void AttachArchiveStream(NativeStreamState* archive, Stream stream)
	{
		if (stream == null)
		{
			archiveStreams.Remove((IntPtr)archive);
		}
		else
		{
			archiveStreams[(IntPtr)archive] = stream;
		}
	}

	/// <summary>CArchive::Write: writes count bytes and returns count.</summary>
	internal static uint WriteBytes(NativeStreamState* archive, void* data, uint count)
	{
		Stream stream = archiveStreams[(IntPtr)archive];
		byte[] buffer = new byte[Math.Min(count, 81920u)];
		for (uint done = 0u; done < count; )
		{
			int chunk = (int)Math.Min(count - done, (uint)buffer.Length);
			Marshal.Copy((IntPtr)((byte*)data + done), buffer, 0, chunk);
			stream.Write(buffer, 0, chunk);
			done += (uint)chunk;
		}
		return count;
	}

	/// <summary>CArchive::Read: reads up to count bytes and returns how many there were before the end.</summary>
	internal static uint ReadBytes(NativeStreamState* archive, void* data, uint count)
	{
		Stream stream = archiveStreams[(IntPtr)archive];
		byte[] buffer = new byte[Math.Min(count, 81920u)];
		uint done = 0u;
		while (done < count)
		{
			int read = stream.Read(buffer, 0, (int)Math.Min(count - done, (uint)buffer.Length));
			if (read == 0)
			{
				break;
			}
			Marshal.Copy(buffer, 0, (IntPtr)((byte*)data + done), read);
			done += (uint)read;
		}
		return done;
	}

	/// <summary>CArchive::WriteCount: a count below 0xFFFF in two bytes, a larger one as 0xFFFF and four bytes.</summary>
	internal static void WriteCount(NativeStreamState* archive, uint count)
	{
		ushort word = (ushort)Math.Min(count, 65535u);
		WriteBytes(archive, &word, 2u);
		if (word == 65535)
		{
			WriteBytes(archive, &count, 4u);
		}
	}

	/// <summary>CArchive::ReadCount: reads what WriteCount writes; a short read is archive error 3.</summary>
	internal static uint ReadCount(NativeStreamState* archive)
	{
		ushort word;
		if (ReadBytes(archive, &word, 2u) != 2u)
		{
			ThrowArchiveException(3, 0);
		}
		if (word != 65535)
		{
			return word;
		}
		uint count;
		if (ReadBytes(archive, &count, 4u) != 4u)
		{
			ThrowArchiveException(3, 0);
		}
		return count;
	}

	/// <summary>
	/// CArchive::WriteStringLength: a Unicode string starts with the marker 0xFF, 0xFFFE. The length follows
	/// in one byte when below 0xFF, else as 0xFF and two bytes when below 0xFFFE, else as 0xFF, 0xFFFF and
	/// four bytes.
	/// </summary>
	internal static void WriteStringLength(NativeStreamState* archive, uint length, int unicode)
	{
		byte escape = 255;
		ushort word = 65534;
		if (unicode != 0)
		{
			WriteBytes(archive, &escape, 1u);
			WriteBytes(archive, &word, 2u);
		}
		if (length < 255u)
		{
			byte small = (byte)length;
			WriteBytes(archive, &small, 1u);
			return;
		}
		WriteBytes(archive, &escape, 1u);
		word = (ushort)Math.Min(length, 65535u);
		WriteBytes(archive, &word, 2u);
		if (word == 65535)
		{
			WriteBytes(archive, &length, 4u);
		}
	}

	/// <summary>AfxThrowArchiveException.</summary>
	internal static void ThrowArchiveException(int cause, int error)
	{
		throw new ArchiveException(cause, error);
	}
}
