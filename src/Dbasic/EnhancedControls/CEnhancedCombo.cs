/*
 * A drop-down list, as on the device, that runs a script routine when clicked.
 */
using Dbasic;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedCombo:ComboBox, IEnhancedControl, IText, IEnabled
	{
		public string name;
		CClickEvent click;

		public CEnhancedCombo(b4p b4p)
		{
			click = new CClickEvent(b4p, this);
			DropDownStyle = ComboBoxStyle.DropDownList;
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
