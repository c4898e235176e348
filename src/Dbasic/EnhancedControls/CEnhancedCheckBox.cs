/*
 * A check box that runs a script routine when clicked, found either by the name-plus-"_click"
 * convention or named at runtime. Both paths take the delegate from the shared routine table and
 * hook one handler, which finds the owning form and drops clicks while that form is inactive.
 */
using Dbasic;
using System.Windows.Forms;
using System;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedCheckBox:CheckBox, IEnhancedControl, IText, IEnabled, IChecked		
	{
		public string name;
		b4p b4p;
		b4p.del0 delClick = null;

		public CEnhancedCheckBox(b4p b4p)
		{
			this.b4p = b4p;
		}

        public string propName
        {
			get { return name; }
        }

		/// <summary>
		/// Only "click" is handled; a repeat call replaces the routine, and one handler stays hooked.
		/// </summary>
		public void AddRunTimeEvent(string eventName, string subName)
		{
			try
            {
				switch(eventName)
				{
					case "click":
						delClick =(b4p.del0) b4p.htSubs[subName];
						this.Click -= new EventHandler(ClickEvent);
						this.Click += new EventHandler(ClickEvent);
						break;
				}
			}
			catch 
			{
				// An entry of another delegate type fails the cast and ends up here; the message
				// drops the name's first character.
				throw new Exception("Error assigning event to " + name.Remove(0,1)  + ".\nCheck the number of arguments of each event sub.");
			}
		}

		void ClickEvent(object sender, EventArgs e)
		{
			if(this.Parent is Form)
			{
				if(this.Parent is CEnhancedForm && ((CEnhancedForm)this.Parent).activeState == false)
					return;
			}
			else
			{
				Control c=this;
				// Climbs through nested containers until it reaches the one whose parent is a
				// form.
				while(!(c.Parent is Form))
				{
					c = c.Parent;
				}
				if(c.Parent is CEnhancedForm && ((CEnhancedForm)c.Parent).activeState == false)
					return;
			}

			b4p.sender=name;
			delClick();
		}

		public void AddEvents()
		{
			try
			{
				if(b4p.htSubs.Contains(name + "_click"))
				{
					delClick = 
						(b4p.del0) b4p.htSubs[name + "_click"];
					this.Click -= new EventHandler(ClickEvent);
					this.Click += new EventHandler(ClickEvent);
				}
			}
			catch {throw new Exception("Error assigning event to " + name.Remove(0,1)  + ".\nCheck the number of arguments of each event sub.");}
		}

		bool IEnabled.Enabled
		{
			get{ return base.Enabled; }
			set { base.Enabled = value; }
		}

		bool IChecked.Checked
		{
			get{ return base.Checked; }
			set { base.Checked = value; }
		}
	}
}
