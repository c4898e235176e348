/*
 * A number box with up and down arrows that runs a script routine when clicked.
 */
using Dbasic;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedNumUpDown:NumericUpDown, IEnhancedControl, IEnabled
	{
		public string name;
		CClickEvent click;

		public CEnhancedNumUpDown(b4p b4p)
		{
			click = new CClickEvent(b4p, this);
		}

		public string propName
		{
			get { return name; }
		}

		public void AddRunTimeEvent(string eventName, string subName)
		{
			click.AddRunTimeEvent(eventName, subName);
		}

		public void AddEvents()
		{
			click.AddEvents();
		}
	}
}
