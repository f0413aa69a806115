// Stands in for the throw helpers of MFC, ATL and the C++ library: the invalid parameter/iterator report
// (AfxThrowInvalidArgException), std::length_error and std::out_of_range (_Xlength_error, _Xout_of_range),
// AfxThrowMemoryException and AtlThrow. Each throws a .NET exception that carries the code.
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	/// <summary>An invalid parameter or iterator: ArgumentException, whose HResult is E_INVALIDARG.</summary>
	internal static void ThrowInvalidState()
	{
		throw new ArgumentException("Invalid parameter or iterator.");
	}

	/// <summary>A size beyond the largest a container holds.</summary>
	internal static void ThrowLengthError()
	{
		throw new OverflowException("Length error: the size is too large.");
	}

	/// <summary>A position outside a container.</summary>
	internal static void ThrowRangeError()
	{
		throw new ArgumentOutOfRangeException(null, "Range error: the position is out of range.");
	}

	/// <summary>Out of memory: OutOfMemoryException, whose HResult is E_OUTOFMEMORY.</summary>
	internal static void ThrowOutOfMemory()
	{
		throw new OutOfMemoryException();
	}

	/// <summary>A failed HRESULT: COMException with that HResult.</summary>
	internal static void ThrowHResult(int hr)
	{
		throw new COMException("HRESULT 0x" + hr.ToString("X8") + ".", hr);
	}
}
