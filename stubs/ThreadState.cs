// Stands in for MFC's per-thread state (AfxGetThreadState and the thread data it keeps) and its clean-up
// when a thread ends (AfxTermThread): one zero-filled heap block per thread. The module reads 32-bit
// pointers at +4, +8, +12 and +64 of it.

internal unsafe partial class Module1
{
	private const uint ThreadDataSize = 68u;

	[System.ThreadStatic]
	private static byte* threadData;

	/// <summary>The calling thread's block, made on first use.</summary>
	internal static void* GetThreadData()
	{
		if (threadData == null)
		{
			threadData = (byte*)Allocate(ThreadDataSize);
		}
		return threadData;
	}

	/// <summary>1 when the calling thread has its block, else 0.</summary>
	internal static int HasThreadData()
	{
		return threadData != null ? 1 : 0;
	}

	/// <summary>
	/// Frees the calling thread's block. The instance names the module whose data goes; the stand-in keeps
	/// one block for all modules, so any instance frees it.
	/// </summary>
	internal static void ClearThreadStorage(int instance)
	{
		FreeRaw(threadData);
		threadData = null;
	}
}
