/*
 * A form that fills the screen, as forms do on the device, with a background image that scripts draw
 * on through graphics. The first form shown becomes the program's main form, which b4p hands to
 * Application.Run; later ones come up over it, and close() hides them so that they open again. The
 * script's name+"_close" routine runs while the form is closing and keeps it open by setting
 * cancelClose. When the main form has closed, the program ends through b4p.CloseProgram.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dbasic
{
	public class CEnhancedForm:Form
	{
		public string name;
		public Graphics graphics;
		public bool cancelClose=false;
		public bool activeState=false;
		b4p b4p;
		b4p.del0 delClose=null;

		public CEnhancedForm(b4p b4p)
		{
			this.b4p = b4p;
			StartPosition=FormStartPosition.Manual;
			Bounds=Screen.PrimaryScreen.WorkingArea;
			BackgroundImage=new Bitmap(Width,Height);
			graphics=Graphics.FromImage(BackgroundImage);
			Activated+=new EventHandler(FormActivated);
			Deactivate+=new EventHandler(FormDeactivate);
			FormClosing+=new FormClosingEventHandler(ClosingEvent);
			FormClosed+=new FormClosedEventHandler(ClosedEvent);
		}

		public void show()
		{
			if(b4p.mainForm==null)
			{
				b4p.mainForm=this;
				b4p.shownForm=this;
				return;
			}
			Show();
			Activate();
		}

		public void close()
		{
			if(this==b4p.mainForm)
				Close();
			else
				Hide();
		}

		public void AddEvents()
		{
			try
			{
				if(b4p.htSubs.Contains(name + "_close"))
					delClose = (b4p.del0) b4p.htSubs[name + "_close"];
			}
			catch {throw new Exception("Error assigning event to " + name.Remove(0,1)  + ".\nCheck the number of arguments of each event sub.");}
		}

		public void drawImage(Graphics g,Bitmap bitmap,int left,int top,int right,int bottom)
		{
			g.DrawImage(bitmap,Rectangle.FromLTRB(left,top,right,bottom));
			Invalidate();
		}

		void FormActivated(object sender, EventArgs e)
		{
			activeState=true;
		}

		void FormDeactivate(object sender, EventArgs e)
		{
			activeState=false;
		}

		void ClosingEvent(object sender, FormClosingEventArgs e)
		{
			cancelClose=false;
			if(delClose!=null)
			{
				b4p.sender=name;
				delClose();
			}
			// A form other than the main one is hidden, to be shown again, until the program ends.
			if(this!=b4p.mainForm && !b4p.quitFlag && !cancelClose)
			{
				cancelClose=true;
				Hide();
			}
			e.Cancel=cancelClose;
		}

		void ClosedEvent(object sender, FormClosedEventArgs e)
		{
			if(this==b4p.mainForm)
				b4p.CloseProgram();
		}
	}
}
