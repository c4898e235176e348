/*
 * A text box that runs a script routine when clicked; the scripts set multiline.
 */
using Dbasic;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedTextBox:TextBox, IEnhancedControl, IText, IEnabled
	{
		public string name;
		CClickEvent click;

		public CEnhancedTextBox(b4p b4p)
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

		public bool multiline
		{
			get { return Multiline; }
			set { Multiline = value; }
		}
	}
}
