/*
 * A menu item that runs a script routine when clicked, put on a form's menu bar by AddToObject.
 */
using Dbasic;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedMenu:MenuItem, IEnhancedControl, IText, IEnabled, IChecked
	{
		public string name;
		b4p b4p;
		CClickEvent click;

		public CEnhancedMenu(b4p b4p)
		{
			this.b4p = b4p;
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

		/// <summary>
		/// Puts the item on the menu bar of the form stored in htControls under formKey.
		/// </summary>
		public void AddToObject(string formKey)
		{
			Form form = (Form)b4p.htControls[formKey];
			if(form.Menu == null)
				form.Menu = new MainMenu();
			form.Menu.MenuItems.Add(this);
		}
	}
}
