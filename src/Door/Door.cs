/*
 * Lets a caller that works with strings and plain objects drive .NET objects by reflection. Object
 * holds one target instance and its Type, obtained by type name, from a control or from a
 * hashtable, and reads or writes its properties and invokes its methods by name. String inputs are
 * converted to the needed property or parameter type by _Helper.YazeEreh, and property results
 * pass through _Helper.KabelEreh, which turns enum values into their names. ObjectArray builds
 * argument arrays for the object[] overloads. Event hooks a named event on any object and
 * re-raises it as NewEvent, keeping the event args in Data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Globalization;

namespace Door {
	/// <summary>
	/// Inside namespace Door the name Object means this class, while the keyword object still means
	/// System.Object. Value, CreateNew, FromControl or FromLibrary must set o and ot before any
	/// property or method call.
	/// </summary>
	public class Object {
		private object o;
		private Type ot;

		/// <summary>
		/// Each constructor call sets these static fields to ", " plus an assembly full name.
		/// Appended to a type name, such as "System.Windows.Forms.Button" + System_Windows_Forms,
		/// they form an assembly-qualified name that Type.GetType in CreateNew can resolve.
		/// </summary>
		public static string System_Data;
		public static string System_Windows_Forms;
		public static string System_Windows_Forms_Datagrid;
		public static string System_Drawing;
		public static string System_NS;
		public double DLLVersion { get { return 1.0; } }

		public Object(bool InitializeDataGrid) {
			System_NS = ", " + typeof(System.Uri).Assembly.FullName;
			System_Data = ", " + typeof(System.Data.AcceptRejectRule).Assembly.FullName;
			System_Drawing = ", " + typeof(ContentAlignment).Assembly.FullName;
			System_Windows_Forms = ", " + typeof(BorderStyle).Assembly.FullName;
			// The DataGrid assembly name is filled only when asked for; otherwise the field keeps
			// whatever value it had.
			if (InitializeDataGrid) {
				System.Windows.Forms.DataGridTableStyle dg = new System.Windows.Forms.DataGridTableStyle();
				System_Windows_Forms_Datagrid = ", " + dg.GetType().Assembly.FullName;
			}
		}

		public object Value {
			get { return o; }
			set {
				o = value;
				// Value must not be null, because ot is taken from the runtime type of what is
				// assigned.
				ot = o.GetType();
			}
		}
		public void CreateNew(string Type) {
			// throwOnError true makes an unresolvable name throw instead of returning null.
			ot = System.Type.GetType(Type, true);
			ConstructorInfo c = ot.GetConstructor(new Type[0]);
			// Without a parameterless constructor the target stays null, although ot is still set
			// to the type.
			if (c == null) o = null;
			else o = c.Invoke(null);
		}
		public void CreateNew(string Type, object[] Args) {
			ot = System.Type.GetType(Type, true);
			Type[] Params = new Type[Args.Length];
			// The constructor is chosen by the exact runtime types of the arguments, so none may
			// be null.
			for (int i = 0; i < Args.Length; i++)
				Params[i] = Args[i].GetType();
			ConstructorInfo c = ot.GetConstructor(Params);
			o = c.Invoke(Args);
		}
		public void FromControl(Control Control) {
			ot = Control.GetType();
			o = Control;
		}
		/// <summary>
		/// Looks up the lowercased name, so "Form1" becomes "form1". On a hit it follows the
		/// entry's "control" field and then that value's "Object" field. Otherwise it takes the
		/// entry keyed "_form1". The named field, instance or static of any visibility, is then
		/// read from that object and becomes the target.
		/// </summary>
		public void FromLibrary(string ObjectName, string FieldName, Hashtable B4PObject2) {
			ObjectName = ObjectName.ToLower();
			object Control = B4PObject2[ObjectName];
			if (Control != null) {
				Control = Control.GetType().GetField("control").GetValue(Control);
				Control = Control.GetType().GetField("Object").GetValue(Control);
			}
			else {
				Control = B4PObject2["_" + ObjectName];
			}
			Control = Control.GetType().GetField(FieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(Control);
			o = Control;
			ot = Control.GetType();
		}
		public object GetProperty(string Property) {
			return GetProperty(Property, 0);
		}

		/// <summary>
		/// Index is passed only when the getter takes exactly one parameter, so it is ignored for
		/// plain properties.
		/// </summary>
		public object GetProperty(string Property, int Index) {
			Type t = ot;
			PropertyInfo p = null;
			try {
				p = t.GetProperty(Property, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
			}
			catch (AmbiguousMatchException) {
				PropertyInfo[] pc = t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
				foreach (PropertyInfo pi2 in pc) {
					if (pi2.Name == Property) {
						p = pi2;
						break;
					}
				}
			}
			MethodInfo Getter = p.GetGetMethod();
			if (Getter.GetParameters().GetLength(0) == 1)
				return _Helper.KabelEreh(p.GetValue(o, new object[] { Index }));
			else
				return _Helper.KabelEreh(p.GetValue(o, null));
		}

		public void SetProperty(string Property, string Value) {
			// Forwarding as object sends the string through YazeEreh for conversion to the
			// property's type.
			SetProperty(Property, Value as object);
		}
		public void SetProperty(string Property, object Value) {
			Type t = ot;
			// A derived type that redeclares the property has two of that name: the first is taken, as the getter takes it.
			PropertyInfo p = Array.Find(t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public), pi => pi.Name == Property);
			Type pt = p.PropertyType;
			object val2 = _Helper.YazeEreh(Value, pt);
			p.SetValue(o, val2, null);
		}

		public void SetProperty(string Property, string Value, int Index) {
			SetProperty(Property, Value as object, Index);
		}
		/// <summary>
		/// Index is passed as the single index argument of an indexed property.
		/// </summary>
		public void SetProperty(string Property, object Value, int Index) {
			Type t = ot;
			PropertyInfo p = Array.Find(t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public), pi => pi.Name == Property);
			Type pt = p.PropertyType;
			object val2 = _Helper.YazeEreh(Value, pt);
			p.SetValue(o, val2, new object[] { Index });
		}

		public object RunMethod(string Method) {
			return RunMethod(Method, null);
		}

		/// <summary>
		/// Type1 names the argument's type, for example "System.Int32" with Arg1 "5" gives the int
		/// 5, and that type then selects the overload.
		/// </summary>
		public object RunMethod(string Method, string Arg1, string Type1) {
			object[] args = new object[] { _Helper.YazeEreh(Arg1, Type.GetType(Type1, true)) };
			return RunMethod(Method, args);
		}
		public object RunMethod(string Method, string Arg1, string Type1, string Arg2, string Type2) {
			object[] args = new object[] { _Helper.YazeEreh(Arg1, Type.GetType(Type1, true)), _Helper.YazeEreh(Arg2, Type.GetType(Type2, true)) };
			return RunMethod(Method, args);
		}

		/// <summary>
		/// The method is matched by the exact runtime types of Args, and null Args selects the
		/// parameterless overload. A null result, including from a void method, comes back as "",
		/// so callers never receive null.
		/// </summary>
		public object RunMethod(string Method, object[] Args) {
			object result;
			if (Args != null) {
				Type[] ArgTypes = new Type[Args.Length];
				for (int i = 0; i < Args.Length; i++)
					ArgTypes[i] = Args[i].GetType();
				MethodInfo m = ot.GetMethod(Method, ArgTypes);
				result = m.Invoke(o, Args);
			}
			else
				result = ot.GetMethod(Method, new Type[] { }).Invoke(o, null);
			if (result == null) return "";
			else return result;
		}
	}
	/// <summary>
	/// Holds a fixed-size argument array for RunMethod(string, object[]) and CreateNew. SetValue
	/// converts a string by the type name given.
	/// </summary>
	public class ObjectArray {
		private object[] o;

		public ObjectArray(int Size) {
			o = new object[Size];
		}
		public void SetValue(int Index, string Value, string Type) {
			o[Index] = _Helper.YazeEreh(Value, System.Type.GetType(Type, true));
		}
		public void SetObject(int Index, object Object) {
			o[Index] = Object;
		}
		public object Get(int Index) {
			return o[Index];
		}
		public object[] Value {
			get { return o; }
			set { o = value; }
		}

	}
	/// <summary>
	/// Supports events whose handler type is one of the six delegates registered in the
	/// constructor; any other type fails the dictionary lookup with KeyNotFoundException.
	/// </summary>
	public class Event : IDisposable {
		private object[] eventObject;
		private event EventHandler eventSignalled;
		/// <summary>
		/// The add and remove accessors are synchronized so subscribers can be changed from more
		/// than one thread.
		/// </summary>
		public event EventHandler NewEvent {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				eventSignalled += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				eventSignalled -= value;
			}
		}
		private object args = null;
		private Action detach;

		public Event(object Object, string Event) {
			// Subscribers receive this two-element array as sender and null as args, so they read
			// the source's event args from Data.
			eventObject = new object[] { this, "NewEvent" };
			// IgnoreCase lets "click" match an event named Click.
			EventInfo e = Object.GetType().GetEvent(Event, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
			Dictionary<Type, Delegate> Delegates = new Dictionary<Type, Delegate>(16);
			// Every delegate wraps the same eventHandler(object, object), which binds through
			// parameter contravariance to each handler signature.
			Delegates.Add(typeof(CancelEventHandler), new CancelEventHandler(eventHandler));
			Delegates.Add(typeof(EventHandler), new EventHandler(eventHandler));
			Delegates.Add(typeof(KeyEventHandler), new KeyEventHandler(eventHandler));
			Delegates.Add(typeof(KeyPressEventHandler), new KeyPressEventHandler(eventHandler));
			Delegates.Add(typeof(MouseEventHandler), new MouseEventHandler(eventHandler));
			Delegates.Add(typeof(PaintEventHandler), new PaintEventHandler(eventHandler));
			Delegate handler = Delegates[e.EventHandlerType];
			e.AddEventHandler(Object, handler);
			// The closure keeps the exact delegate that was added, so Dispose removes that one
			// handler.
			detach = () => e.RemoveEventHandler(Object, handler);
		}

		public object Data {
			get { return args; }
		}
		private void eventHandler(object sender, object e) {
			// Args are stored before subscribers run, so Data holds the current event's args and
			// is overwritten by each new event.
			args = e;
			if (eventSignalled != null) eventSignalled(eventObject, null);
		}

		public void Dispose() {
			// Unhooks from the source and drops all NewEvent subscribers.
			detach();
			eventSignalled = null;
		}
	}
	public static class _Helper {
		/// <summary>
		/// Fixed en-US culture with user overrides off, so "1.5" and "True" parse the same on any
		/// machine.
		/// </summary>
		static CultureInfo cul = new CultureInfo("en-US", false);

		public static object KabelEreh(object o) {
			if (o == null) return null;
			Type t = o.GetType();
			// Enum values become their names, for example ContentAlignment.MiddleCenter becomes
			// "MiddleCenter".
			if (t.IsEnum) {
				return o.ToString();
			}
			return o;
		}

		/// <summary>
		/// Converts only strings, and any other value, or a string whose target type is not
		/// handled, is returned unchanged. A char takes the first character, so an empty string
		/// throws. Enum parsing ignores case. Primitives are parsed as double and then converted,
		/// so "3.7" gives an Int32 of 4 and "2.5" gives 2, because Convert rounds to the nearest
		/// even number.
		/// </summary>
		public static object YazeEreh(object o, Type t) {
			if (o is string) {
				// System.String
				if (t == typeof(string))
					return o;
				if (t == typeof(char)) {
					return ((string)o)[0];
				}
				if (t.IsEnum) {
					return Enum.Parse(t, (string)o, true);
				}
				if (t == typeof(bool))
					return bool.Parse(((string)o).ToLower(cul));
				if (t.IsPrimitive) {
					return Convert.ChangeType(double.Parse((string)o, cul), t, cul);
				}
			}
			return o;
		}

	}
}
