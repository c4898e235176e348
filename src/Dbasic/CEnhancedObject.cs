/*
 * Finds the program's controls by their script names, and relays the events of library objects
 * (FormLib, Door, System.Hardware, System.HardKeys) to script routines. The libraries raise their
 * events with { object, "EventName" } as sender; the routine that runs is the one named at runtime
 * for that object and event, else "_name_eventname".
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;

namespace Dbasic
{
	public class CEnhancedObject
	{
		/// <summary>
		/// The script name of each library object, by the object.
		/// </summary>
		public Hashtable htShemotAzamim=new Hashtable();
		Hashtable htRunTimeEvents=new Hashtable();
		b4p b4p;

		public CEnhancedObject(b4p b4p)
		{
			this.b4p = b4p;
		}

		public Control GetControlStringOrRef(string name)
		{
			return (Control)b4p.htControls["_"+name.ToLower(b4p.cul)];
		}

		public void AddRunTimeEvent(object o,string name,string eventName,string subName)
		{
			htRunTimeEvents[name+"_"+eventName.ToLower(b4p.cul)]=subName;
			o.GetType().GetEvent(eventName,BindingFlags.IgnoreCase|BindingFlags.Instance|BindingFlags.Public).AddEventHandler(o,new EventHandler(MetapelEruim));
		}

		public void MetapelEruim(object sender, EventArgs e)
		{
			object[] eventObject=(object[])sender;
			string name=(string)htShemotAzamim[eventObject[0]];
			if(name==null)
				return;
			string subName=name+"_"+((string)eventObject[1]).ToLower(b4p.cul);
			if(htRunTimeEvents.Contains(subName))
				subName=(string)htRunTimeEvents[subName];
			if(!b4p.htSubs.Contains(subName))
				return;
			b4p.sender=name;
			((b4p.del0)b4p.htSubs[subName])();
		}
	}
}
