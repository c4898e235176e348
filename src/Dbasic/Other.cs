/*
 * Helpers that the scripts call: bitmaps from files, objects or the program's resources, and the
 * names and kinds of the program's controls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;

namespace Dbasic
{
	public class Other
	{
		b4p b4p;

		public Other(b4p b4p)
		{
			this.b4p = b4p;
		}

		/// <summary>
		/// A bitmap comes back as it is; a file name, where the program runs, gives the bitmap in it.
		/// </summary>
		public Bitmap GetBitmapFromString(object o)
		{
			if(o is Bitmap)
				return (Bitmap)o;
			return new Bitmap(Path.Combine(Path.GetDirectoryName(typeof(b4p).Assembly.Location),(string)o));
		}

		public Bitmap GetBitmapFromResource(string name)
		{
			return new Bitmap(typeof(b4p).Assembly.GetManifestResourceStream(name));
		}

		/// <summary>
		/// The names of the program's controls and objects, without the leading "_"; the scripts ask for
		/// all of them, with "".
		/// </summary>
		public string[] GetControls(string parent)
		{
			ArrayList names=new ArrayList();
			foreach(DictionaryEntry x in b4p.htControls)
				names.Add(((string)x.Key).Remove(0,1));
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>
		/// The kind of a control as the scripts name it ("Button", "ComboBox", "Image", ...); forms,
		/// menus and library objects give their own kind.
		/// </summary>
		public string ControlType(string name)
		{
			string kind=b4p.htControls["_"+name.ToLower(b4p.cul)].GetType().Name;
			if(kind.StartsWith("CEnhanced"))
				kind=kind.Remove(0,9);
			return kind=="Combo"?"ComboBox":kind;
		}
	}
}
