/*
 * Small capability interfaces that let the runtime set text, images, enabled or checked state, or
 * close streams, without knowing the concrete types.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Dbasic
{
	public interface IText
	{
		string Text
		{
			get;set;
		}
	}

	public interface IImage
	{
		Bitmap  MyBitmap
		{
			get;set;
		}
	}

	public interface IStream
	{
		void Close();
	}

	public interface IEnabled
	{
		bool Enabled
		{
			get;set;
		}
	}

	public interface IChecked
	{
		bool Checked
		{
			get;set;
		}
	}
}
