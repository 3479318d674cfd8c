// Stand-in for the Resco MobileForms UIElements controls (a commercial library no registry serves): each is the plain WinForms control.
namespace Resco.UIElements
{
	public class UIButton : System.Windows.Forms.Button
	{
	}

	public class UILabel : System.Windows.Forms.Label
	{
	}

	public class UIPanel : System.Windows.Forms.Panel
	{
	}

	public class UIImage : System.Windows.Forms.PictureBox
	{
	}
}
