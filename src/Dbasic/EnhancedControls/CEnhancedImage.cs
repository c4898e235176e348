/*
 * An image that runs a script routine when clicked. The scripts set its bitmap through MyBitmap
 * and how it is drawn through MyImageMode: "cNormalImage" at its size, "cStretchImage" stretched
 * to the control, in any case.
 */
using Dbasic;
using System.Drawing;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedImage:PictureBox, IEnhancedControl, IImage, IEnabled
	{
		public string name;
		CClickEvent click;

		public CEnhancedImage(b4p b4p)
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

		public Bitmap MyBitmap
		{
			get { return (Bitmap)Image; }
			set { Image = value; }
		}

		public string MyImageMode
		{
			get { return SizeMode == PictureBoxSizeMode.StretchImage ? "cStretchImage" : "cNormalImage"; }
			set { SizeMode = value.ToLower(b4p.cul) == "cstretchimage" ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal; }
		}
	}
}
