/*
 * Owns one native stream handle opened from a file name and closes it on Dispose or finalization;
 * Ptr stays IntPtr.Zero until opened and after closing, so the close runs at most once.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

public class FSOUND_Stream : IDisposable
{
	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_Stream_Close(IntPtr ptr);

	[DllImport("fmodce", SetLastError = true)]
	extern static IntPtr FSOUND_Stream_Open(IntPtr name_or_data, uint mode, int offset, int length);

	IntPtr _ptr;

	public IntPtr Ptr
	{
		get { return _ptr; }
	}

	public FSOUND_Stream()
	{
		_ptr = IntPtr.Zero;
	}

	~FSOUND_Stream()
	{
		Dispose();
	}

	public void Open(string filename)
	{
		Open(filename, 0, 0, 0);
	}

	public void Open(string filename, uint mode, int offset, int length)
	{
		// Same encoding and pinning as the module loader: a zero-terminated name, pinned only
		// until FSOUND_Stream_Open returns.
		byte[] nullTerminatedString = Encoding.Default.GetBytes(filename + '\0');
		GCHandle gch = GCHandle.Alloc(nullTerminatedString,GCHandleType.Pinned);

		System.IntPtr array;
		if (Environment.Version.Major == 1)
			array = (System.IntPtr)((int)gch.AddrOfPinnedObject() + 4);
		else
			array = gch.AddrOfPinnedObject();
			
		_ptr = FSOUND_Stream_Open(array, mode, offset, length);
			
		if (gch.IsAllocated)
			gch.Free();
	}

	public void Dispose()
	{
		if (_ptr != IntPtr.Zero)
		{
			FSOUND_Stream_Close(_ptr);
			_ptr = IntPtr.Zero;
		}
	}
}
