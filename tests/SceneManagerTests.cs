/*
 * Checks pscenemgr's scheduling with a scene that logs each call along with its param, and for
 * Render its time, then compares that log after a series of run calls on a clock the test picks.
 */
using System.Collections.Generic;
using renritro;
using Xunit;

public class SceneManagerTests
{
	class RecordingScene : pscene
	{
		public List<string> Calls = new List<string>();
		public override void PrepareScene(int param) { Calls.Add("prepare " + param); }
		public override void InitScene(int param) { Calls.Add("init " + param); }
		public override void Render(int param) { Calls.Add("render " + param + " at " + time); }
		public override void Cleanup(int param) { Calls.Add("cleanup " + param); }
	}

	[Fact]
	public void A_scene_runs_in_its_window_on_the_callers_clock()
	{
		pscenemgr demo = new pscenemgr(2, 10f);
		RecordingScene scene = new RecordingScene();
		demo.add_scene(scene, 1, 2, 0);
		demo.start(100);

		demo.run(100.5);
		demo.run(101.5);
		demo.run(103.1);
		// By 103.5 the window is over, so the only call logged is cleanup.
		demo.run(103.5);

		Assert.Equal(new[] { "prepare 0", "init 0", "render 0 at 0.5", "render 0 at 2.1", "cleanup 0" }, scene.Calls);
	}

	[Fact]
	public void Relative_entries_start_from_the_previous_start_and_a_reused_scene_keeps_its_preparation()
	{
		pscenemgr demo = new pscenemgr(3, 10f);
		RecordingScene first = new RecordingScene(), second = new RecordingScene();
		demo.add_scene(first, 1, 5, 0);
		int again = demo.add_scene_r(second, 2, 1, 0);
		// The index from add_scene_r schedules the same scene again with param 7; the log shows it
		// is initialised again but prepared only once.
		demo.add_timeline_entry_r(again, 2, 1, 7);
		demo.start(0);

		demo.run(3.5);
		demo.run(4.5);
		demo.run(5.5);

		Assert.Equal(new[] { "prepare 0", "init 0", "render 0 at 0.5", "render 0 at 1.5", "cleanup 0", "init 7", "render 7 at 0.5" },
			second.Calls);
	}

	[Fact]
	public void Nothing_runs_past_the_length_or_after_stop()
	{
		pscenemgr demo = new pscenemgr(1, 10f);
		RecordingScene scene = new RecordingScene();
		demo.add_scene(scene, 0, 20, 0);
		demo.start(0);
		demo.run(10.5);
		Assert.Equal(0, demo.active);

		demo.start(20);
		demo.run(21);
		demo.stop();
		// After stop, run logs nothing, even though 22 is still within the length counted from the
		// new start at 20.
		demo.run(22);

		Assert.Equal(new[] { "prepare 0", "init 0", "render 0 at 1" }, scene.Calls);
	}
}
