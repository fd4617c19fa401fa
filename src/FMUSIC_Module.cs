/*
 * Owns one native module handle, loaded either from a file name or from an embedded resource, and
 * frees it on Dispose or finalization. Ptr stays IntPtr.Zero until a load returns a handle and
 * again after disposal, and Dispose checks for that before freeing.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;

public class FMUSIC_Module : IDisposable
{
	[DllImport("fmodce", SetLastError = true)]
	extern static IntPtr FMUSIC_LoadSongEx(IntPtr name_or_data, int offset, int length, uint mode, IntPtr sample, int samplecount);

	[DllImport("fmodce", SetLastError = true)]
	extern static IntPtr FMUSIC_LoadSong(IntPtr name_or_data);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FMUSIC_FreeSong(IntPtr music);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_GetError();

	IntPtr _ptr;

	public IntPtr Ptr
	{
		get { return _ptr; }
	}

	public FMUSIC_Module()
	{
		_ptr = IntPtr.Zero;
	}
	
	~FMUSIC_Module()
	{
		Dispose();
	}
	
	public void Open(string filename)
	{
		Open(filename, 0, 0, 0);
	}
	
	public void Open(string filename, uint mode, int offset, int length)
	{
		// The name is encoded with a trailing zero byte and pinned so the native loader gets a
		// fixed C string; "a.xm" gives 5 bytes.
		byte[] nullTerminatedString = Encoding.Default.GetBytes(filename + '\0');
		GCHandle gch = GCHandle.Alloc(nullTerminatedString,GCHandleType.Pinned);
								
		System.IntPtr array;
		// On a version-1 runtime the address passed on is 4 bytes past the pinned address;
		// otherwise it is used unchanged.
		if (Environment.Version.Major == 1)
			array = (System.IntPtr)((int)gch.AddrOfPinnedObject() + 4);
		else
			array = gch.AddrOfPinnedObject();

		_ptr = FMUSIC_LoadSongEx(array, offset, length, mode, IntPtr.Zero, 0);

		FSOUND_GetError();

		if (gch.IsAllocated)
			gch.Free();
	}
	
	public void OpenStream()
	{
		uint mode = 32768;
		
		// A missing resource leaves stream null, so reading Length throws; otherwise the whole
		// resource is read into memory and its length is passed to the loader.
		Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("renritro.Content.stanz_maschine.xm");
		byte[] data = new byte[stream.Length];
		stream.Read(data, 0, (int)stream.Length);
		
		GCHandle gch = GCHandle.Alloc(data, GCHandleType.Pinned);
		System.IntPtr array;
		if (Environment.Version.Major == 1)
			array = (System.IntPtr)((int)gch.AddrOfPinnedObject() + 4);
		else
			array = gch.AddrOfPinnedObject();
		
		_ptr = FMUSIC_LoadSongEx(array, 0, (int)stream.Length, mode, IntPtr.Zero, 0);
		stream.Close();
		
		if (gch.IsAllocated)
			gch.Free();
	}

	public void Dispose()
	{
		if (_ptr != IntPtr.Zero)
		{
			FMUSIC_FreeSong(_ptr);
			_ptr = IntPtr.Zero;
		}
	}
}
