/*
 * Exercises the FMOD wrapper with a temporary file. A module is opened and played while its clock
 * advances, and a stream is played on a free channel. Missing or bad files, channels and volumes
 * are refused.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

// The sound library and the forms are one per process: the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SoundTests
{
	[Fact]
	public void A_module_plays_on_its_clock_and_a_stream_on_a_channel()
	{
		string song = Path.GetTempFileName();
		File.WriteAllText(song, "Extended Module: blank");
		FMOD fmod = new FMOD();
		try
		{
			FMUSIC_Module module = new FMUSIC_Module();
			module.Open(song);
			Assert.True(fmod.Music_Play(module));
			float start = fmod.FMUSIC_GetTime(module);
			Thread.Sleep(100);
			// After a 100 ms sleep the module clock must have moved by at least 100 and at most
			// 1000.
			Assert.InRange(fmod.FMUSIC_GetTime(module) - start, 100, 1000);

			FSOUND_Stream stream = new FSOUND_Stream();
			stream.Open(song);
			int channel = fmod.Stream_Play(-1, stream);
			Assert.InRange(channel, 0, 7);
			Assert.True(fmod.Stream_Stop(stream));
			// Stopping the stream frees its channel, so asking for any channel (-1) gives the same
			// one again.
			Assert.Equal(channel, fmod.Stream_Play(-1, stream));

			File.WriteAllText(song, "RIFFExtended Module: blank");
			FMUSIC_Module part = new FMUSIC_Module();
			part.Open(song, 0, 4, 0);
			Assert.NotEqual(IntPtr.Zero, part.Ptr);
		}
		finally
		{
			fmod.Dispose();
			File.Delete(song);
		}
	}

	[Fact]
	public void What_is_missing_or_out_of_range_is_refused()
	{
		string notASong = Path.GetTempFileName();
		File.WriteAllText(notASong, "RIFF");
		FMOD fmod = new FMOD();
		try
		{
			FMUSIC_Module missing = new FMUSIC_Module(), wrong = new FMUSIC_Module();
			missing.Open("no such song.xm");
			wrong.Open(notASong);
			Assert.Equal(IntPtr.Zero, missing.Ptr);
			Assert.Equal(IntPtr.Zero, wrong.Ptr);
			Assert.False(fmod.Music_Play(missing));

			FSOUND_Stream stream = new FSOUND_Stream();
			stream.Open(notASong);
			// Channels run from 0 to 7, so a request for 8 is refused with -1.
			Assert.Equal(-1, fmod.Stream_Play(8, stream));
			// Volume 300 and channel 8 are out of range, while channel 7 at volume 255 is
			// accepted.
			Assert.False(fmod.SetVolume(0, 300));
			Assert.False(fmod.SetVolume(8, 100));
			Assert.True(fmod.SetVolume(7, 255));
			Assert.False(fmod.SetMasterVolume(-1));
		}
		finally
		{
			fmod.Dispose();
			File.Delete(notASong);
		}
	}
}
