using System;
using System.Drawing;
using System.Windows.Forms;

namespace renritro
{
/// <summary>
/// The start: chooses the demo's screen orientation and size, then runs it.
/// </summary>
public class selectform : Form
{
	CheckBox landscape;
	CheckBox half;
	
	public selectform()
	{
		landscape = new CheckBox();
		landscape.Text = "Landscape";
		landscape.Bounds = new Rectangle(10, 10, 150, 24);
		half = new CheckBox();
		half.Text = "Half size";
		half.Bounds = new Rectangle(10, 40, 150, 24);
		Button start = new Button();
		start.Text = "Start";
		start.Bounds = new Rectangle(10, 70, 80, 24);
		start.Click += new EventHandler(start_Click);
		Controls.Add(landscape);
		Controls.Add(half);
		Controls.Add(start);
	}
	
	void start_Click(object sender, EventArgs e)
	{
		Textures demo = new Textures();
		// rot 1 turns the screen to landscape; size divides the display mode.
		if (demo.InitializeGraphics(landscape.Checked ? 1 : 0, half.Checked ? 2 : 1))
		{
			Hide();
			demo.ShowDialog();
			Close();
		}
		else
		{
			MessageBox.Show("The graphics could not be started.");
		}
	}
}
}
