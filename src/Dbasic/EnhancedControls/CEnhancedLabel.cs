/*
 * A label that scripts address by its stored name and can retitle or enable through the shared
 * interfaces.
 */
using Dbasic;
using System.Windows.Forms;

namespace Dbasic.EnhancedControls
{
	public class CEnhancedLabel:Label, IEnhancedControl, IEnabled, IText		
	{
		public string name;
        b4p b4p = null;
		
		public CEnhancedLabel(b4p b4p)
		{
			this.b4p = b4p;
		}
		
        public string propName
        {
			get { return name; }
        }
		
		/// <summary>
		/// Ignores every runtime event request, so a label never raises script events.
		/// </summary>
		void IEnhancedControl.AddRunTimeEvent(string eventName, string subName)
		{
		}

		bool IEnabled.Enabled
		{
			get{ return base.Enabled; }
			set { base.Enabled = value; }
		}
		
    }
}
