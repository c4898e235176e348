/*
 * Runs a control's or menu item's script routine when it is clicked, found either by the
 * name-plus-"_click" convention or named at runtime, as CEnhancedCheckBox does: clicks are dropped
 * while the owning form is inactive.
 */
using System;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	class CClickEvent
	{
		b4p b4p;
		IEnhancedControl owner;
		b4p.del0 delClick = null;

		public CClickEvent(b4p b4p, IEnhancedControl owner)
		{
			this.b4p = b4p;
			this.owner = owner;
		}

		/// <summary>
		/// Only "click" is handled; a repeat call replaces the routine, and one handler stays hooked.
		/// </summary>
		public void AddRunTimeEvent(string eventName, string subName)
		{
			if(eventName != "click")
				return;
			delClick = b4p.htSubs[subName] as b4p.del0;
			if(delClick == null)
				throw new Exception("Error assigning event to " + owner.propName.Remove(0,1)  + ".\nCheck the number of arguments of each event sub.");
			if(owner is MenuItem)
			{
				((MenuItem)owner).Click -= new EventHandler(ClickEvent);
				((MenuItem)owner).Click += new EventHandler(ClickEvent);
			}
			else
			{
				((Control)owner).Click -= new EventHandler(ClickEvent);
				((Control)owner).Click += new EventHandler(ClickEvent);
			}
		}

		public void AddEvents()
		{
			if(b4p.htSubs.Contains(owner.propName + "_click"))
				AddRunTimeEvent("click", owner.propName + "_click");
		}

		void ClickEvent(object sender, EventArgs e)
		{
			Form form = (owner is MenuItem) ? ((MenuItem)owner).GetMainMenu().GetForm() : ((Control)owner).FindForm();
			if(form is CEnhancedForm && ((CEnhancedForm)form).activeState == false)
				return;
			b4p.sender = owner.propName;
			delClick();
		}
	}
}
