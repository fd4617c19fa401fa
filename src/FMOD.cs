/*
 * Wraps a native sound library for playing streams and tracker modules and for setting channel and
 * master volume. Constructing an instance initializes the library at once, so one must exist
 * before handles from FSOUND_Stream or FMUSIC_Module are played. Each public method passes the
 * wrapper's Ptr to the matching native call, and any nonzero sbyte result becomes true. Dispose or
 * the finalizer closes the library.
 */
using System;
using System.Runtime.InteropServices;

public class FMOD : IDisposable
{
	[DllImport("fmodce", SetLastError = true)]
	extern static void FSOUND_Close();
	
	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_Init(int mixrate, int maxsoftwarechannels, uint flags);

	[DllImport("fmodce", SetLastError = true)]
	extern static int FSOUND_Stream_Play(int channel, IntPtr stream);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_Stream_Stop(IntPtr stream);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_Stream_SetLoopCount(IntPtr stream, int count);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FMUSIC_PlaySong(IntPtr music);

	[DllImport("fmodce", SetLastError = true)]
	extern static int FMUSIC_GetTime(IntPtr music);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FMUSIC_StopSong(IntPtr music);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_SetVolume(int channel, int volumn);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_SetSFXMasterVolume(int volumn);

	[DllImport("fmodce", SetLastError = true)]
	extern static sbyte FSOUND_GetError();

    private bool initialized;

    public FMOD()
    {
		init();
    }

	/// <summary>
	/// Mixes at 22050 Hz with 8 software channels and no flags; initialized is set to true whatever
	/// FSOUND_Init returns.
	/// </summary>
	private void init()
	{
		int mixrate = 22050;
		FSOUND_Init(mixrate, 8, 0);//fmod init
		initialized = true;
	}
	
	public int Stream_Play(int channel, FSOUND_Stream stream)
	{
		return FSOUND_Stream_Play(channel, stream.Ptr);
	}
	
	public bool Stream_Stop(FSOUND_Stream stream)
	{
		return FSOUND_Stream_Stop(stream.Ptr)!=0;
	}
	
	public bool Music_Play(FMUSIC_Module music)
	{
		return FMUSIC_PlaySong(music.Ptr)!=0;
	}
	
	/// <summary>
	/// music.Ptr is an IntPtr, so this call resolves to the native overload rather than to this
	/// method, and its int result widens to float.
	/// </summary>
	public float FMUSIC_GetTime(FMUSIC_Module music)
	{
		return FMUSIC_GetTime(music.Ptr);
	}
	
	public bool Music_Stop(FMUSIC_Module music)
	{
		return FMUSIC_StopSong(music.Ptr)!=0;
	}
	
	public bool Stream_SetLoopCount(FSOUND_Stream stream, int count)
	{
		return FSOUND_Stream_SetLoopCount(stream.Ptr, count)!=0;
	}
	
	public bool SetVolume(int channel, int volume)
	{
		return FSOUND_SetVolume(channel, volume)!=0;
	}
	
	public bool SetMasterVolume(int volume)
	{
		return FSOUND_SetSFXMasterVolume(volume)!=0;
	}

	~FMOD()
	{
		Dispose();
	}

	public void Dispose()
	{
		// The flag makes repeated Dispose calls, including the one from the finalizer, close the
		// library only once.
		if (initialized)
		{
			FSOUND_Close();
			initialized = false;
		}
	}
}
