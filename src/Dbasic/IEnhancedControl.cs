/*
 * Lets the runtime read a control's script name and bind events by routine name.
 */
namespace Dbasic
{
	public interface IEnhancedControl
	{
		string propName {get;}
		void AddRunTimeEvent(string eventName,string subName);
	}
}
