/*
 * Drives the demo form Textures through a subclass that presses keys, reads its private device by
 * reflection and finds the scene of a timeline entry. The tests check the timeline's schedule, the
 * key that ends the demo, the back buffer size chosen by orientation and size, and what scene4
 * leaves in the back buffer. Each test starts the form with Start and ends it with a key press in
 * finally. A key press disposes the form and turns the screen back, so neither change carries into
 * the next test.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.WindowsCE.Forms;
using renritro;
using Xunit;

public class DemoTests
{
	// The demo form, with the key press that a user gives it.
	class DemoForm : Textures
	{
		public void PressKey(char key) { OnKeyPress(new KeyPressEventArgs(key)); }
		public Device Device { get { return (Device)typeof(Textures).GetField("device", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this); } }
		/// <summary>
		/// An entry's nr indexes demo.elements, so Scene(3) is the scene that timeline entry 3
		/// runs.
		/// </summary>
		public pscene Scene(int entry) { return (pscene)demo.elements[demo.timeline[entry].nr]; }
	}

	static DemoForm Start(ScreenOrientation setting, int rot, int size)
	{
		SystemSettings.ScreenOrientation = setting;
		DemoForm form = new DemoForm();
		Assert.True(form.InitializeGraphics(rot, size));
		return form;
	}

	[Fact]
	public void The_timeline_runs_each_entry_in_its_window_on_the_music_clock()
	{
		DemoForm form = Start(ScreenOrientation.Angle0, 0, 1);
		try
		{
			// entry, music time, the entry's window start: scene1, scene4 after scene5 (param 1),
			// scene9, scene10
			double[,] steps = { { 0, 10, 0 }, { 5, 85.8, 85.3 }, { 6, 96, 86.3 }, { 14, 200, 197.2 } };
			for (int s = 0; s < 4; s++)
			{
				form.demo.run(steps[s, 1]);
				// Exactly one of the 15 entries may be active at each time: the one named in the
				// step's first column.
				for (int e = 0; e < 15; e++)
					Assert.Equal(e == steps[s, 0] ? 1 : 0, form.demo.timeline[e].active);
			}
			Assert.Equal(1, form.demo.timeline[5].param);
			// Entry 14 started at 197.2 and the clock is at 200, so its scene time is about 2.8.
			Assert.InRange(form.Scene(14).time, 2.7, 2.81);
			// At 204.5 the demo has ended, so the manager itself reports inactive.
			form.demo.run(204.5);
			Assert.Equal(0, form.demo.active);
		}
		finally
		{
			form.PressKey(' ');
		}
	}

	[Fact]
	public void A_key_ends_the_demo_and_turns_the_screen_back()
	{
		DemoForm form = Start(ScreenOrientation.Angle0, 1, 1);
		Assert.Equal(ScreenOrientation.Angle90, SystemSettings.ScreenOrientation);
		form.Show();
		form.PressKey('x');
		Assert.Equal(ScreenOrientation.Angle0, SystemSettings.ScreenOrientation);
		Assert.False(form.Visible);
		Assert.True(form.IsDisposed);
	}

	[Theory]
	[InlineData(ScreenOrientation.Angle0, 1, 2, 320, 240)]
	[InlineData(ScreenOrientation.Angle90, 1, 1, 480, 640)]
	[InlineData(ScreenOrientation.Angle90, 0, 1, 640, 480)]
	public void The_back_buffer_takes_the_display_mode_turned_by_a_changed_orientation_and_divided_by_size(
		ScreenOrientation setting, int rot, int size, int width, int height)
	{
		DemoForm form = Start(setting, rot, size);
		try
		{
			Assert.Equal(width, form.Device.Viewport.Width);
			Assert.Equal(height, form.Device.Viewport.Height);
		}
		finally
		{
			form.PressKey(' ');
		}
	}

	// The colour of the first pixel of each row of the back buffer, in R5G6B5.
	static int[] Rows(Device device)
	{
		int pitch, height = device.Viewport.Height;
		Surface back = device.GetBackBuffer(0, BackBufferType.Mono);
		GraphicsStream pixels = back.LockRectangle(new Rectangle(0, 0, device.Viewport.Width, height), LockFlags.ReadOnly, out pitch);
		byte[] data = new byte[pixels.Length];
		pixels.Read(data, 0, data.Length);
		back.UnlockRectangle();
		int[] rows = new int[height];
		for (int y = 0; y < height; y++)
			rows[y] = BitConverter.ToUInt16(data, y * pitch);
		return rows;
	}

	[Theory]
	[InlineData(0, 0.5f, 48, 239, 0xAD55)]
	[InlineData(1, 0.1f, 48, 95, 0)]
	[InlineData(2, 1f, 48, 383, 0xFFFF)]
	[InlineData(3, 0.3f, 0, 143, 0)]
	public void Scene4_clears_a_band_by_param_and_time_and_restores_the_viewport(int param, float time, int first, int last, int colour)
	{
		DemoForm form = Start(ScreenOrientation.Angle0, 1, 1);
		try
		{
			Device device = form.Device;
			pscene scene4 = form.Scene(3);
			// Red becomes 0xF800 in R5G6B5, so every row that the scene does not clear still reads
			// 0xF800.
			device.Clear(ClearFlags.Target, Color.Red, 1f, 0);
			scene4.InitScene(param);
			scene4.time = time;
			scene4.Render(param);
			int[] rows = Rows(device);
			for (int y = 0; y < rows.Length; y++)
				Assert.Equal(y >= first && y <= last ? colour : 0xF800, rows[y]);
			// After Render the viewport again covers the full 480 rows from the top.
			Assert.Equal(480, device.Viewport.Height);
			Assert.Equal(0, device.Viewport.Y);
		}
		finally
		{
			form.PressKey(' ');
		}
	}
}
