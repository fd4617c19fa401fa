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

		Assert.Equal(new[] { "prepare 0", "init 0", "render 0 at 0.5", "render 0 at 2.1", "cleanup 0" }, scene.Calls);
	}
}
