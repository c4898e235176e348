/*
 * Builds and runs a small Windows Forms program that downloads rendered solar-system images from a
 * remote web service and shows them in a scrollable panel. The constructor builds every form and
 * control in initialize, sets globals, then runs _app_start. _app_start scales the layout to the
 * screen, fills the target and viewpoint lists, derives the time-zone offset and shows the main
 * form. The GO menu turns the settings form's choices into a query string, and _getsimimage1
 * downloads and decodes the image. Controls are shared by name through htControls and named subs
 * through htSubs, while several handlers share string-typed state such as var_fg, var_dt and
 * var_stretch.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using Dbasic.EnhancedControls;
using System.Reflection;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;
using System.Net;
using System.Data.Common;
using System.Globalization;

namespace Dbasic
{
	/// <summary>
	/// Holds all program state as fields. Numeric values such as the scale factor and offsets are
	/// kept as strings and parsed again with cul at each use, and an empty string is read as 0.
	/// </summary>
	public class b4p
	{
		/// <summary>
		/// mainForm is skipped when CloseProgram closes forms, and ShowError closes it when the
		/// user chooses to stop; shownForm is what the constructor passes to Application.Run.
		/// </summary>
		public CEnhancedForm mainForm=null;
		public CEnhancedForm shownForm=null;
		public Color transColor=Color.Violet;
		public SolidBrush foreBrush=new SolidBrush(Color.Violet);
		/// <summary>
		/// Fixed en-US culture with user overrides off, used for every parse and format so the
		/// decimal separator is always '.', whatever the device settings. The offsets and tick
		/// counts kept as strings rely on this to read back what was written.
		/// </summary>
		public static CultureInfo cul=new CultureInfo("en-US",false);
		public System.Collections.CaseInsensitiveComparer caseNotCompare;
		public System.Collections.Comparer caseCompare;
		public CCompareNumbers numbersCompare;
		public CEnhancedObject CEnhancedObject=null;
		/// <summary>
		/// Once set, ShowError returns at once without showing a dialog.
		/// </summary>
		public bool quitFlag=false;
		/// <summary>
		/// Maps sub names such as "_mnugo_click" to delegates and is filled in initialize.
		/// </summary>
		public Hashtable htSubs=new Hashtable();
		/// <summary>
		/// Maps each control or library object by its lower-case underscore name. Objects that are
		/// created again are removed before being added, because Hashtable.Add throws on a
		/// duplicate key.
		/// </summary>
		public Hashtable htControls=new Hashtable();
		public System.Text.ASCIIEncoding ae = new System.Text.ASCIIEncoding();
		public string sender="";
		/// <summary>
		/// Every value must implement IStream; CloseProgram closes each one and clears the table.
		/// </summary>
		public Hashtable htStreams=new Hashtable();
		Other Other;
		public string dateFormat;
		public string timeFormat;
		public string b4pdir;
		string[] var_args;
		// "true" on ppc; else "false"
		string cPPC;
		public Thread tdRunning;
		System.Random rnd=new Random();
		/// <summary>
		/// Set by _getsimimage1 just before it retries after a failed download.
		/// </summary>
		public Exception lastError;
		string[] localVars=null;

		CEnhancedForm _frmabout=null;
		CEnhancedLabel _lababout=null;
		CEnhancedImage _image4=null;
		CEnhancedForm _frmset=null;
		CEnhancedCheckBox _chkutc=null;
		CEnhancedButton _buttnow=null;
		CEnhancedCheckBox _chkbright=null;
		CEnhancedCheckBox _chkcrafts=null;
		CEnhancedCheckBox _chkorbits=null;
		CEnhancedCombo _cmbpercent=null;
		CEnhancedCombo _cmbfov=null;
		CEnhancedTextBox _txtzt=null;
		CEnhancedNumUpDown _numdst=null;
		CEnhancedImage _imgset=null;
		CEnhancedLabel _label4=null;
		CEnhancedLabel _label3=null;
		CEnhancedLabel _label2=null;
		CEnhancedRadioBtn _radpercent=null;
		CEnhancedRadioBtn _radfov=null;
		CEnhancedCheckBox _chkback=null;
		CEnhancedMenu _mnudone=null;
		CEnhancedMenu _mnuabout=null;
		CEnhancedForm _frmmain=null;
		CEnhancedCombo _cmbto=null;
		CEnhancedCombo _cmbfrom=null;
		CEnhancedPanel _pansim=null;
		CEnhancedImage _imgsim=null;
		CEnhancedMenu _mnuset=null;
		CEnhancedMenu _mnugo=null;
		/// <summary>
		/// Used together with _args in _getsimimage1. _args holds the response stream as the single
		/// constructor argument, and _obj builds the Bitmap from it; both objects are created at
		/// the end of _app_start.
		/// </summary>
		Door.Object _obj=null;
		FormLib.FormLib _formlib1=null;
		HTTP.WebResponse _response=null;
		Door.Object _pnl1obj=null;
		ControlsExDevice.DateTimePicker _dtpick=null;
		BinaryFile.BinaryFile _writer=null;
		FormLib.ContextMenu _context1=null;
		System.Hardware _hard=null;
		BinaryFile.BinaryFile _reader=null;
		Door.ObjectArray _args=null;
		HTTP.WebRequest _request=null;
		Registry.Registry _reg=null;

		/// <summary>
		/// Array of control names; only _changetovga replaces the empty array set in _globals.
		/// </summary>
		object var_controls=null;
		/// <summary>
		/// Parallel to the _cmbto items: slot i holds the id sent as tbody for item i. _globals
		/// sizes it at 50 slots and _loadtargets fills 47 of them.
		/// </summary>
		object var_todata=null;
		/// <summary>
		/// Parallel to the _cmbfrom items: slot i holds the id sent as vbody. It has 50 slots, of
		/// which 48 are filled.
		/// </summary>
		object var_fmdata=null;
		/// <summary>
		/// Total offset from UTC in ticks as a string: (time-zone hours + DST hours) *
		/// TimeSpan.TicksPerHour. For a zone of +09.00 and DST 0 it is "324000000000".
		/// </summary>
		string var_dt="";
		/// <summary>
		/// Holds "true" or "false" and is toggled by _imgsim_click.
		/// </summary>
		string var_stretch="";
		/// <summary>
		/// Screen scale factor as a string: screen width / 240, rounded. It is "1" on a
		/// 240-pixel-wide screen and "2" at 480.
		/// </summary>
		string var_fg="";
		string var_honyaku="";
		string var_dst="";
		/// <summary>
		/// Time-zone hours in the form "+09.00", taken from _gettimezone or from the TZ text box.
		/// </summary>
		string var_zt="";
		/// <summary>
		/// Subkey under the current-user hive where _frmmain_close writes the program path.
		/// </summary>
		string var_regkey="";
		/// <summary>
		/// Retry marker for _getsimimage1. It is normally 0; the catch block sets it to 1, so the
		/// recursive call shows the offline message instead of retrying again.
		/// </summary>
		int err_getsimimage1=0;

		/// <summary>
		/// Signatures for named subs by argument count. Every sub returns a string, usually "".
		/// </summary>
		public delegate string del0();
		public delegate string del1(string a);
		public delegate string del2(string a,string b);
		public delegate string del3(string a,string b,string c);

		/// <summary>
		/// All the work, including the message loop, runs inside the constructor; theApp is not
		/// used afterwards.
		/// </summary>
		static void Main(string[] args)
		{
			b4p theApp;
			theApp=new b4p(args);
		}
		/// <summary>
		/// Hooks subName to eventName on the object registered as name. Controls that implement
		/// IEnhancedControl attach the handler themselves; any other object goes through
		/// CEnhancedObject together with its name.
		/// </summary>
		void AddRuntimeEvent(string name,string eventName,string subName)
		{
			if(htControls[name] is IEnhancedControl)
				((IEnhancedControl)htControls[name]).AddRunTimeEvent(eventName,subName);
			else
				CEnhancedObject.AddRunTimeEvent(htControls[name],name,eventName,subName);
		}
		/// <summary>
		/// The order matters: initialize creates the controls, _globals sets var_fg, and _app_start
		/// reads var_fg to scale the layout and place the date picker. Any exception that escapes
		/// these steps is shown in one error box, and the constructor returns without running a
		/// form.
		/// </summary>
		public b4p(string[] args)
		{
			try
			{
				var_args=args;
				CEnhancedObject=new CEnhancedObject(this);
				Other=new Other(this);
				dateFormat="MM/dd/yyyy";
				timeFormat="HH:mm";
				tdRunning=Thread.CurrentThread;
				// CodeBase is a URI, and GetDirectoryName gives back a string starting with a
				// "file:\" prefix, which the next lines strip. If the string does not start that
				// way, b4pdir keeps its prefix and cPPC stays "true".
				b4pdir=System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
				// Defaults to the device case. It is cleared only when the prefix check below
				// matches on a platform other than Windows CE.
				cPPC="true";
				if(b4pdir.StartsWith("file:\\"))
				{
					b4pdir=b4pdir.Remove(0,6);
					// check for windows ce
					if(System.Environment.OSVersion.Platform != PlatformID.WinCE)
					{
						cPPC="false";
					}
				}
				initialize();
				_globals();
				_app_start();
				// The message loop starts only if an earlier step set shownForm; otherwise the
				// constructor returns and the program ends.
				if(shownForm!=null) 
					Application.Run(shownForm);
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error loading program.\n"+ex.Message,"Basic4ppc",MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Sets the starting global values. It must run before _app_start, which depends on var_fg
		/// and on the two 50-slot id arrays.
		/// </summary>
		string _globals()
		{
			try
			{
				// Rounds width/240 to the nearest whole number. A 240-wide screen gives
				// floor(1.5)=1, a 480-wide screen gives floor(2.5)=2, and a 320-wide screen gives
				// floor(1.83)=1.
				var_fg=System.Math.Floor(((double)Screen.PrimaryScreen.Bounds.Width)/240+0.5).ToString(cul);
				var_stretch="false";
				var_controls=new string[0];
				var_todata=new string[50];
				var_fmdata=new string[50];
				var_honyaku="<translator-app-id>";
				var_regkey="Software\\ZalroVia\\Uchuhiko";
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_globals"); return "";}
		}
		/// <summary>
		/// Re-reads the offset, then converts the picker value so the same instant is shown in the
		/// other zone. Checking UTC subtracts var_dt ticks, and unchecking adds them back; with
		/// +09.00 and no DST, 12:00 local becomes 03:00 UTC.
		/// </summary>
		string _chkutc_click()
		{
			try
			{
				_setoffset();
				if(_chkutc.Checked)
				{
					_dtpick.Value=_dtpick.Value-((var_dt=="")?0:double.Parse(var_dt,cul));
				}
				else
				{
					_dtpick.Value=_dtpick.Value+((var_dt=="")?0:double.Parse(var_dt,cul));
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_chkutc_click"); return "";}
		}
		/// <summary>
		/// Reads the local UTC offset from DateTime.Now formatted with zzz, such as "+09:00" or
		/// "-05:00". It strips a leading plus so TimeSpan.Parse accepts the text, then formats the
		/// total hours with a sign and two decimals: "+09.00", "-05.00", or "+05.50" for a
		/// half-hour zone. The result is also stored in var_zt.
		/// </summary>
		string _gettimezone()
		{
			try
			{
				// Borrows the shared timeFormat field for the format string and leaves it as
				// HH:mm:ss afterwards; the HH:mm value set by the constructor is not restored.
				timeFormat="zzz";
				var_zt=TimeSpan.Parse(DateTime.Now.ToString(timeFormat,cul).TrimStart('+'),cul).TotalHours.ToString("+00.00;-00.00",cul);
				timeFormat="HH:mm:ss";
				return var_zt;
			}
			catch(Exception ex)
			{ShowError(ex,"_gettimezone"); return "";}
		}
		/// <summary>
		/// Recomputes var_zt, var_dst and var_dt from the TZ text box and the DST spinner. Each
		/// handler that converts between local time and UTC calls this first, so edits on the
		/// settings form take effect. A TZ entry that does not parse with cul throws and is
		/// reported through ShowError, leaving var_dt unchanged.
		/// </summary>
		string _setoffset()
		{
			try
			{
				var_zt=_txtzt.Text;
				var_dst=_numdst.Value.ToString(cul);
				// For example, TZ "-05.00" with DST 1 gives (-5 + 1) * 36000000000 = -144000000000
				// ticks.
				var_dt=((((var_zt=="")?0:double.Parse(var_zt,cul))+((var_dst=="")?0:double.Parse(var_dst,cul)))*TimeSpan.TicksPerHour).ToString(cul);
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_setoffset"); return "";}
		}
		/// <summary>
		/// Item indexes follow the order of the AddItem calls in _setcontextmenu. Index 0 shows
		/// image info, index 1 is the "-" separator and does nothing, and index 2 opens the
		/// settings form.
		/// </summary>
		string _context1_click()
		{
			try
			{
				switch (_context1.SelectedIndex.ToString(cul))
				{
					case "0":
						_getimageinfo();
						break;
					case "1":
						break;
					case "2":
						_frmset.show();
						break;
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_context1_click"); return "";}
		}
		/// <summary>
		/// Builds the about text, choosing the platform line from cPPC and adding the runtime's
		/// .NET version from _hard. It then draws an embedded image on the about form and shows the
		/// form.
		/// </summary>
		string _mnuabout_click()
		{
			string var_t="" ;
			try
			{
				if(cPPC == "true")
				{
					var_t="Uchuhiko for the Pocket PC\r\n";
				}
				else
				{
					var_t="Uchuhiko for Windows\r\n";
				}
				var_t+="Ver 0.51 (provided as-is)\r\n";
				var_t+="Sam Sample, Example Is.\r\n";
				var_t+="www.maker.example/\r\n";
				var_t+="contact@maker.example\r\n\r\n";
				var_t+="Basic4PPC Ver 6.30\r\n";
				var_t+=(".NET Ver "+_hard.NetVersion+"\r\n\r\n");
				var_t+="JPL Solar System Simulator\r\n";
				var_t+="Courtesy NASA/JPL Caltech\r\n";
				var_t+="Pat Example\r\n";
				// Each of the four layout numbers is multiplied by var_fg, so at a scale factor of
				// 2 they become 30, 120, 94 and 184.
				_frmabout.drawImage(_frmabout.graphics,Other.GetBitmapFromString("jpl.gif"),(int)(15*((var_fg=="")?0:double.Parse(var_fg,cul))),(int)(60*((var_fg=="")?0:double.Parse(var_fg,cul))),(int)(47*((var_fg=="")?0:double.Parse(var_fg,cul))),(int)(92*((var_fg=="")?0:double.Parse(var_fg,cul))));
				_lababout.Text=var_t;
				_frmabout.show();
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_mnuabout_click"); return "";}
		}
		/// <summary>
		/// Doubles Left, Top, Width and Height of each control whose type is in the list; forms,
		/// menus and other types are left alone. The factor is always 2, and _app_start calls this
		/// only when var_fg is above 1. A second call would double the controls again.
		/// </summary>
		string _changetovga()
		{
			string var_name;
			string var_x;
			try
			{
				var_controls=Other.GetControls("");
				var_x="0";
				// Last index of the names array. For an empty array it is -1, and the loop does
				// not run.
				double var_x_l=((System.Array)var_controls).GetLength(0)-1;
				double var_x_c=double.Parse(var_x,cul);
				while(var_x_c<=var_x_l)
				{
					var_name=((string[])var_controls)[(int)((var_x=="")?0:double.Parse(var_x,cul))];
					switch (Other.ControlType((var_name==null)?"":var_name))
					{
						case "ListBox":
						case "NumUpDown":
						case "Button":
						case "TextBox":
						case "Label":
						case "ComboBox":
						case "Panel":
						case "RadioBtn":
						case "Table":
						case "ImageButton":
						case "CheckBox":
						case "Image":
							// Controls are registered in htControls under "_" plus the lower-cased
							// name, so the name from GetControls is converted the same way before
							// the lookup.
							Control var_hControl=(Control)htControls["_"+((var_name==null)?"":var_name).ToLower(cul)];
							var_hControl.Left=2*var_hControl.Left;
							var_hControl.Top=2*var_hControl.Top;
							var_hControl.Height=2*var_hControl.Height;
							var_hControl.Width=2*var_hControl.Width;
							break;
					}
					var_x_c=var_x_c+1;
					var_x=var_x_c.ToString(cul);
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_changetovga"); return "";}
		}
		/// <summary>
		/// Creates a FormLib helper bound to the settings form and a three-item context menu, and
		/// registers both by name. It sends the menu's Click to CEnhancedObject.MetapelEruim and
		/// attaches the menu to the simulation image. Each object is removed from htControls before
		/// being added, so a repeated call replaces it instead of throwing.
		/// </summary>
		string _setcontextmenu()
		{
			try
			{
				htControls.Remove("_formlib1");
				_formlib1=new FormLib.FormLib((Form)CEnhancedObject.GetControlStringOrRef("frmSet"),this);
				htControls.Add("_formlib1",_formlib1);
				// htShemotAzamim maps each object back to its registered name; the Contains check
				// keeps a repeated call from adding a duplicate key.
				if(!CEnhancedObject.htShemotAzamim.Contains(_formlib1)) 
					CEnhancedObject.htShemotAzamim.Add(_formlib1,"_formlib1");
				htControls.Remove("_context1");
				_context1=new FormLib.ContextMenu();
				htControls.Add("_context1",_context1);
				if(!CEnhancedObject.htShemotAzamim.Contains(_context1)) 
					CEnhancedObject.htShemotAzamim.Add(_context1,"_context1");
				_context1.Click+=new EventHandler(CEnhancedObject.MetapelEruim);
				_context1.AddItem("Image Info");
				_context1.AddItem("-");
				_context1.AddItem("Settings");
				_formlib1.AddContextMenu(CEnhancedObject.GetControlStringOrRef("imgSim"),_context1.Value);
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_setcontextmenu"); return "";}
		}
		/// <summary>
		/// Builds the image query from both combos and the settings form, then passes it to
		/// _getsimimage1. The request is refused when the target and viewpoint ids are equal, for
		/// example when Earth (399) is chosen in both lists.
		/// </summary>
		string _mnugo_click()
		{
			string var_slt="";
			string var_dsc="";
			try
			{
				_setoffset();
				// The combo index picks the matching slot in the id array, and a null slot reads
				// as "".
				string var_tt=(((string[])var_todata)[_cmbto.SelectedIndex]==null)?"":((string[])var_todata)[_cmbto.SelectedIndex];
				string var_tf=(((string[])var_fmdata)[_cmbfrom.SelectedIndex]==null)?"":((string[])var_fmdata)[_cmbfrom.SelectedIndex];
				// CompareEqual also treats "" and "0" as equal.
				if(CompareEqual(var_tt,var_tf)==true)
				{
					MessageBox.Show("Please select a different viewing site or target."," Uchuhiko",MessageBoxButtons.OK,MessageBoxIcon.Information);
					return "";
				}
				// The query time is always in UTC. A picker value already in UTC is used as it is;
				// otherwise var_dt is subtracted, so at +09.00 a local 12:00 becomes 03:00.
				if(_chkutc.Checked)
				{
					var_slt=_dtpick.Value.ToString(cul);
				}
				else
				{
					var_slt=(_dtpick.Value-((var_dt=="")?0:double.Parse(var_dt,cul))).ToString(cul);
				}
				var_dsc="http://space.jpl.nasa.gov/cgi-bin/wspace?";
				// Each date part comes from parsing var_slt again as ticks and building a DateTime
				// from it. The parts are sent without padding, so 3 May at 03:05 gives month=5,
				// day=3, hour=3 and minute=5.
				var_dsc+=("tbody="+((string[])var_todata)[_cmbto.SelectedIndex]+"&vbody="+((string[])var_fmdata)[_cmbfrom.SelectedIndex]+"&month="+new DateTime((long)((var_slt=="")?0:double.Parse(var_slt,cul))).Month.ToString(cul)+"&day="+new DateTime((long)((var_slt=="")?0:double.Parse(var_slt,cul))).Day.ToString(cul)+"&year="+new DateTime((long)((var_slt=="")?0:double.Parse(var_slt,cul))).Year.ToString(cul)+"&hour="+new DateTime((long)((var_slt=="")?0:double.Parse(var_slt,cul))).Hour.ToString(cul)+"&minute="+new DateTime((long)((var_slt=="")?0:double.Parse(var_slt,cul))).Minute.ToString(cul));
				// Both list values are always sent; fovmul below is 1 when the FOV option is
				// selected and -1 when the size-percent option is.
				var_dsc+=("&rfov="+_cmbfov.Items[_cmbfov.SelectedIndex].ToString()+"&bfov="+_cmbpercent.Items[_cmbpercent.SelectedIndex].ToString());
				if(_radfov.Checked)
				{
					var_dsc+="&fovmul=1";
				}
				else
				{
					var_dsc+="&fovmul=-1";
				}
				// Optional flags are appended only when their boxes are checked; unchecked options
				// are left out of the query.
				if(_chkorbits.Checked)
				{
					var_dsc+="&porbs=1";
				}
				if(_chkbright.Checked)
				{
					var_dsc+="&brite=1";
				}
				if(_chkcrafts.Checked)
				{
					var_dsc+="&showsc=1";
				}
				_getsimimage1(var_dsc);
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_mnugo_click"); return "";}
		}
		string _mnuset_click()
		{
			try
			{
				_frmset.show();
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_mnuset_click"); return "";}
		}
		/// <summary>
		/// Fills both combos and their parallel id arrays together. Item i of each combo and slot i
		/// of its array must stay aligned, so a new entry goes into both and must fit within the 50
		/// slots from _globals. The viewpoint list begins with two extra entries, so the same body
		/// sits one index higher there: The Sun is target 1 but viewpoint 2.
		/// </summary>
		string _loadtargets()
		{
			try
			{
				_cmbto.Items.Add("The Solar System");
				((string[])var_todata)[0]="1000";
				_cmbto.Items.Add("The Sun");
				((string[])var_todata)[1]="10";
				_cmbto.Items.Add("Mercury");
				((string[])var_todata)[2]="199";
				_cmbto.Items.Add("Venus");
				((string[])var_todata)[3]="299";
				_cmbto.Items.Add("Earth");
				((string[])var_todata)[4]="399";
				_cmbto.Items.Add("...The Moon");
				((string[])var_todata)[5]="301";
				_cmbto.Items.Add("Mars");
				((string[])var_todata)[6]="499";
				_cmbto.Items.Add("...Phobos");
				((string[])var_todata)[7]="401";
				_cmbto.Items.Add("...Deimos");
				((string[])var_todata)[8]="402";
				_cmbto.Items.Add("Jupiter");
				((string[])var_todata)[9]="599";
				_cmbto.Items.Add("...Io");
				((string[])var_todata)[10]="501";
				_cmbto.Items.Add("...Europa");
				((string[])var_todata)[11]="502";
				_cmbto.Items.Add("...Ganymede");
				((string[])var_todata)[12]="503";
				_cmbto.Items.Add("...Callisto");
				((string[])var_todata)[13]="504";
				_cmbto.Items.Add("Saturn");
				((string[])var_todata)[14]="699";
				_cmbto.Items.Add("...Mimas");
				((string[])var_todata)[15]="601";
				_cmbto.Items.Add("...Enceladus");
				((string[])var_todata)[16]="602";
				_cmbto.Items.Add("...Tethys");
				((string[])var_todata)[17]="603";
				_cmbto.Items.Add("...Dione");
				((string[])var_todata)[18]="604";
				_cmbto.Items.Add("...Rhea");
				((string[])var_todata)[19]="605";
				_cmbto.Items.Add("...Titan");
				((string[])var_todata)[20]="606";
				_cmbto.Items.Add("...Hyperion");
				((string[])var_todata)[21]="607";
				_cmbto.Items.Add("...Iapetus");
				((string[])var_todata)[22]="608";
				_cmbto.Items.Add("...Phoebe");
				((string[])var_todata)[23]="609";
				_cmbto.Items.Add("Uranus");
				((string[])var_todata)[24]="799";
				_cmbto.Items.Add("...Ariel");
				((string[])var_todata)[25]="701";
				_cmbto.Items.Add("...Umbriel");
				((string[])var_todata)[26]="702";
				_cmbto.Items.Add("...Titania");
				((string[])var_todata)[27]="703";
				_cmbto.Items.Add("...Oberon");
				((string[])var_todata)[28]="704";
				_cmbto.Items.Add("...Miranda");
				((string[])var_todata)[29]="705";
				_cmbto.Items.Add("Neptune");
				((string[])var_todata)[30]="899";
				_cmbto.Items.Add("...Triton");
				((string[])var_todata)[31]="801";
				_cmbto.Items.Add("...Nereid");
				((string[])var_todata)[32]="802";
				_cmbto.Items.Add("Pluto");
				((string[])var_todata)[33]="999";
				_cmbto.Items.Add("...Charon");
				((string[])var_todata)[34]="901";
				_cmbto.Items.Add("Cassini spacecraft");
				((string[])var_todata)[35]="-82";
				_cmbto.Items.Add("Voyager 1 spacecraft");
				((string[])var_todata)[36]="-31";
				_cmbto.Items.Add("Voyager 2 spacecraft");
				((string[])var_todata)[37]="-32";
				_cmbto.Items.Add("Pioneer 10 spacecraft");
				((string[])var_todata)[38]="-23";
				_cmbto.Items.Add("Pioneer 11 spacecraft");
				((string[])var_todata)[39]="-24";
				_cmbto.Items.Add("Spitzer (SIRTF) spacecraft");
				((string[])var_todata)[40]="-79";
				_cmbto.Items.Add("Rosetta spacecraft");
				((string[])var_todata)[41]="-226";
				_cmbto.Items.Add("Ulysses spacecraft");
				((string[])var_todata)[42]="-55";
				_cmbto.Items.Add("Deep Impact spacecraft");
				((string[])var_todata)[43]="-70";
				_cmbto.Items.Add("New Horizons spacecraft");
				((string[])var_todata)[44]="-98";
				_cmbto.Items.Add("Messenger spacecraft");
				((string[])var_todata)[45]="-236";
				_cmbto.Items.Add("Phoenix spacecraft");
				((string[])var_todata)[46]="-84";
				// Viewpoint entries start here; indexes 0 and 1 have no counterpart in the target
				// list.
				_cmbfrom.Items.Add("above");
				((string[])var_fmdata)[0]="1001";
				_cmbfrom.Items.Add("below");
				((string[])var_fmdata)[1]="1002";
				_cmbfrom.Items.Add("The Sun");
				((string[])var_fmdata)[2]="10";
				_cmbfrom.Items.Add("Mercury");
				((string[])var_fmdata)[3]="199";
				_cmbfrom.Items.Add("Venus");
				((string[])var_fmdata)[4]="299";
				_cmbfrom.Items.Add("Earth");
				((string[])var_fmdata)[5]="399";
				_cmbfrom.Items.Add("...The Moon");
				((string[])var_fmdata)[6]="301";
				_cmbfrom.Items.Add("Mars");
				((string[])var_fmdata)[7]="499";
				_cmbfrom.Items.Add("...Phobos");
				((string[])var_fmdata)[8]="401";
				_cmbfrom.Items.Add("...Deimos");
				((string[])var_fmdata)[9]="402";
				_cmbfrom.Items.Add("Jupiter");
				((string[])var_fmdata)[10]="599";
				_cmbfrom.Items.Add("...Io");
				((string[])var_fmdata)[11]="501";
				_cmbfrom.Items.Add("...Europa");
				((string[])var_fmdata)[12]="502";
				_cmbfrom.Items.Add("...Ganymede");
				((string[])var_fmdata)[13]="503";
				_cmbfrom.Items.Add("...Callisto");
				((string[])var_fmdata)[14]="504";
				_cmbfrom.Items.Add("Saturn");
				((string[])var_fmdata)[15]="699";
				_cmbfrom.Items.Add("...Mimas");
				((string[])var_fmdata)[16]="601";
				_cmbfrom.Items.Add("...Enceladus");
				((string[])var_fmdata)[17]="602";
				_cmbfrom.Items.Add("...Tethys");
				((string[])var_fmdata)[18]="603";
				_cmbfrom.Items.Add("...Dione");
				((string[])var_fmdata)[19]="604";
				_cmbfrom.Items.Add("...Rhea");
				((string[])var_fmdata)[20]="605";
				_cmbfrom.Items.Add("...Titan");
				((string[])var_fmdata)[21]="606";
				_cmbfrom.Items.Add("...Hyperion");
				((string[])var_fmdata)[22]="607";
				_cmbfrom.Items.Add("...Iapetus");
				((string[])var_fmdata)[23]="608";
				_cmbfrom.Items.Add("...Phoebe");
				((string[])var_fmdata)[24]="609";
				_cmbfrom.Items.Add("Uranus");
				((string[])var_fmdata)[25]="799";
				_cmbfrom.Items.Add("...Ariel");
				((string[])var_fmdata)[26]="701";
				_cmbfrom.Items.Add("...Umbriel");
				((string[])var_fmdata)[27]="702";
				_cmbfrom.Items.Add("...Titania");
				((string[])var_fmdata)[28]="703";
				_cmbfrom.Items.Add("...Oberon");
				((string[])var_fmdata)[29]="704";
				_cmbfrom.Items.Add("...Miranda");
				((string[])var_fmdata)[30]="705";
				_cmbfrom.Items.Add("Neptune");
				((string[])var_fmdata)[31]="899";
				_cmbfrom.Items.Add("...Triton");
				((string[])var_fmdata)[32]="801";
				_cmbfrom.Items.Add("...Nereid");
				((string[])var_fmdata)[33]="802";
				_cmbfrom.Items.Add("Pluto");
				((string[])var_fmdata)[34]="999";
				_cmbfrom.Items.Add("...Charon");
				((string[])var_fmdata)[35]="901";
				_cmbfrom.Items.Add("Cassini spacecraft");
				((string[])var_fmdata)[36]="-82";
				_cmbfrom.Items.Add("Voyager 1 spacecraft");
				((string[])var_fmdata)[37]="-31";
				_cmbfrom.Items.Add("Voyager 2 spacecraft");
				((string[])var_fmdata)[38]="-32";
				_cmbfrom.Items.Add("Pioneer 10 spacecraft");
				((string[])var_fmdata)[39]="-23";
				_cmbfrom.Items.Add("Pioneer 11 spacecraft");
				((string[])var_fmdata)[40]="-24";
				_cmbfrom.Items.Add("Spitzer (SIRTF) spacecraft");
				((string[])var_fmdata)[41]="-79";
				_cmbfrom.Items.Add("Rosetta spacecraft");
				((string[])var_fmdata)[42]="-226";
				_cmbfrom.Items.Add("Ulysses spacecraft");
				((string[])var_fmdata)[43]="-55";
				_cmbfrom.Items.Add("Deep Impact spacecraft");
				((string[])var_fmdata)[44]="-70";
				_cmbfrom.Items.Add("New Horizons spacecraft");
				((string[])var_fmdata)[45]="-98";
				_cmbfrom.Items.Add("Messenger spacecraft");
				((string[])var_fmdata)[46]="-236";
				_cmbfrom.Items.Add("Phoenix spacecraft");
				((string[])var_fmdata)[47]="-84";
				// Index 0 in both lists gives ids 1000 and 1001, which differ, so the first GO is
				// not refused.
				_cmbto.SelectedIndex=0;
				_cmbfrom.SelectedIndex=0;
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_loadtargets"); return "";}
		}
		string _mnudone_click()
		{
			try
			{
				_frmset.close();
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_mnudone_click"); return "";}
		}
		/// <summary>
		/// Asks for confirmation; answering No sets cancelClose on the main form and returns.
		/// Otherwise it restores the normal backlight, forces a garbage collection and records the
		/// executable's path under var_regkey, in the current-user root set in _app_start.
		/// </summary>
		string _frmmain_close()
		{
			try
			{
				if(MessageBox.Show("Sure to close Uchuhiko?"," Confirmation",MessageBoxButtons.YesNo,MessageBoxIcon.Question)==DialogResult.No)
				{
					_frmmain.cancelClose=true;
					return "";
				}
				_hard.BackLightNormal();
				_hard.GCCollect();
				_reg.CreateSubKey("",var_regkey);
				// The stored value is b4pdir plus the executable name, so it depends on the prefix
				// stripping done in the constructor.
				_reg.SetStringValue(var_regkey,"Path",b4pdir+"\\uchuhiko.exe");
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_frmmain_close"); return "";}
		}
		/// <summary>
		/// Summarises the current selections in a message box. The leading "..." marks on moon
		/// entries are removed, and only the active size mode (FOV or percent) is listed.
		/// </summary>
		string _getimageinfo()
		{
			string var_i="";
			try
			{
				// Overwrites the shared dateFormat and timeFormat fields, and they stay changed
				// after the call.
				dateFormat="MMM dd, yyyy";
				timeFormat="HH:mm (tt)";
				var_i="Viewing:\r\n";
				var_i+=(_cmbto.Items[_cmbto.SelectedIndex].ToString().Replace("...","")+" from "+_cmbfrom.Items[_cmbfrom.SelectedIndex].ToString().Replace("...","")+"\r\n");
				if(_radfov.Checked)
				{
					var_i+=("Field of view: "+_cmbfov.Items[_cmbfov.SelectedIndex].ToString()+"°\r\n");
				}
				else
				{
					var_i+=("Body size: "+_cmbpercent.Items[_cmbpercent.SelectedIndex].ToString()+"% of image width\r\n");
				}
				// Fixed text that matches the 800 x 450 size _app_start gives the image.
				var_i+="Image size: 800 x 450 px\r\n\r\n";
				var_i+="Selected date & time:\r\n";
				// Shows the picker value as stored, with no offset applied; the line after it
				// states whether that value is UTC or local.
				var_i+=(new DateTime((long)_dtpick.Value).ToString(dateFormat,cul)+" "+new DateTime((long)_dtpick.Value).ToString(timeFormat,cul)+"\r\n");
				if(_chkutc.Checked)
				{
					var_i+="(Universal Time GMT)\r\n";
				}
				else
				{
					var_i+="(Local Time)\r\n";
				}
				MessageBox.Show(var_i," Image Information",MessageBoxButtons.OK,MessageBoxIcon.Information);
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_getimageinfo"); return "";}
		}
		/// <summary>
		/// Start-up sequence that runs after initialize and _globals. It creates the hardware and
		/// registry helpers, makes the simulation panel scroll, and scales the layout when var_fg
		/// is above 1. It then creates the date picker on the settings form, fills the lists,
		/// derives the offset and default choices, and shows the main form. Last, it adds the
		/// context menu and the objects used to decode downloaded images.
		/// </summary>
		string _app_start()
		{
			try
			{
				htControls.Remove("_hard");
				_hard=new System.Hardware();
				htControls.Add("_hard",_hard);
				if(!CEnhancedObject.htShemotAzamim.Contains(_hard)) 
					CEnhancedObject.htShemotAzamim.Add(_hard,"_hard");
				htControls.Remove("_reg");
				_reg=new Registry.Registry();
				htControls.Add("_reg",_reg);
				if(!CEnhancedObject.htShemotAzamim.Contains(_reg)) 
					CEnhancedObject.htShemotAzamim.Add(_reg,"_reg");
				// Every registry call through _reg, including the one in _frmmain_close, uses the
				// current-user root set here.
				_reg.RootKey(Registry.Registry.rtCurrentUser);
				htControls.Remove("_pnl1obj");
				_pnl1obj=new Door.Object(false);
				htControls.Add("_pnl1obj",_pnl1obj);
				if(!CEnhancedObject.htShemotAzamim.Contains(_pnl1obj)) 
					CEnhancedObject.htShemotAzamim.Add(_pnl1obj,"_pnl1obj");
				_pnl1obj.FromControl(CEnhancedObject.GetControlStringOrRef("panSim"));
				// AutoScroll lets the 800 x 450 image be scrolled inside the 240-wide panel.
				_pnl1obj.SetProperty("AutoScroll","true");
				// _changetovga runs before the date picker exists; the picker is placed instead
				// with coordinates already multiplied by var_fg.
				if(((var_fg=="")?0:double.Parse(var_fg,cul)) > 1)
				{
					_changetovga();
				}
				htControls.Remove("_dtpick");
				// At scale 2 the picker's base values 15, 65 and 135 become 30, 130 and 270.
				_dtpick=new ControlsExDevice.DateTimePicker((Form)CEnhancedObject.GetControlStringOrRef("frmSet"),(int)(15*((var_fg=="")?0:double.Parse(var_fg,cul))),(int)(65*((var_fg=="")?0:double.Parse(var_fg,cul))),(int)(135*((var_fg=="")?0:double.Parse(var_fg,cul))));
				htControls.Add("_dtpick",_dtpick);
				if(!CEnhancedObject.htShemotAzamim.Contains(_dtpick)) 
					CEnhancedObject.htShemotAzamim.Add(_dtpick,"_dtpick");
				_dtpick.Height=(int)(_dtpick.Height*((var_fg=="")?0:double.Parse(var_fg,cul)));
				_dtpick.Format=(int)DateTimePickerFormat.Custom;
				_dtpick.CustomFormat="MMM dd, yyyy HH:mm";
				_loadtargets();
				// _gettimezone also sets var_zt, which the offset below reads, so the text box and
				// var_zt start out equal.
				_txtzt.Text=_gettimezone();
				var_dst=_numdst.Value.ToString(cul);
				// Uses the same formula as _setoffset, but reads var_zt directly instead of the
				// text box.
				var_dt=((((var_zt=="")?0:double.Parse(var_zt,cul))+((var_dst=="")?0:double.Parse(var_dst,cul)))*TimeSpan.TicksPerHour).ToString(cul);
				// Index 3 of the FOV list is "60", and index 7 of the percent list is "30".
				_cmbfov.SelectedIndex=3;
				_cmbpercent.SelectedIndex=7;
				// Starts in full-size mode with var_stretch "false", matching the non-stretched
				// branch of _imgsim_click.
				_imgsim.Width=800;
				_imgsim.Height=450;
				_frmmain.show();
				_setcontextmenu();
				htControls.Remove("_obj");
				_obj=new Door.Object(false);
				htControls.Add("_obj",_obj);
				if(!CEnhancedObject.htShemotAzamim.Contains(_obj)) 
					CEnhancedObject.htShemotAzamim.Add(_obj,"_obj");
				htControls.Remove("_args");
				// A one-slot argument array; _getsimimage1 puts the response stream in slot 0 on
				// each download.
				_args=new Door.ObjectArray(1);
				htControls.Add("_args",_args);
				if(!CEnhancedObject.htShemotAzamim.Contains(_args)) 
					CEnhancedObject.htShemotAzamim.Add(_args,"_args");
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_app_start"); return "";}
		}
		/// <summary>
		/// Sets the picker to the current moment in the zone the UTC box selects: local ticks as
		/// they are, or local ticks minus var_dt for UTC.
		/// </summary>
		string _buttnow_click()
		{
			try
			{
				_setoffset();
				if(_chkutc.Checked)
				{
					_dtpick.Value=DateTime.Now.Ticks-((var_dt=="")?0:double.Parse(var_dt,cul));
				}
				else
				{
					_dtpick.Value=DateTime.Now.Ticks;
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_buttnow_click"); return "";}
		}
		/// <summary>
		/// Downloads the image at var_u, decodes it into a Bitmap and shows it in the simulation
		/// image, with a wait cursor while it works. If anything fails after the request phase
		/// starts, the catch block closes the response, records the exception and calls this method
		/// once with err_getsimimage1 set to 1. That call resets the marker, restores the cursor
		/// and shows the offline message without retrying.
		/// </summary>
		string _getsimimage1(string var_u)
		{
			// x records how far the method got: 0 until the request phase starts, then 1. The
			// catch block retries only when x is above 0.
			int x=0;
			try
			{
				// Reached only on the recursive call from the catch block.
				if(err_getsimimage1>0)
				{
					if(err_getsimimage1==1)
					{
						err_getsimimage1 = 0;
						System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
						MessageBox.Show("Device is offline or service or desired image not currently available."," Uchuhiko",MessageBoxButtons.OK,MessageBoxIcon.Information);
						return "";
					}
				}
				x=1;
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.WaitCursor;
				htControls.Remove("_request");
				_request=new HTTP.WebRequest(var_u);
				htControls.Add("_request",_request);
				if(!CEnhancedObject.htShemotAzamim.Contains(_request)) 
					CEnhancedObject.htShemotAzamim.Add(_request,"_request");
				htControls.Remove("_response");
				_response=new HTTP.WebResponse();
				htControls.Add("_response",_response);
				if(!CEnhancedObject.htShemotAzamim.Contains(_response)) 
					CEnhancedObject.htShemotAzamim.Add(_response,"_response");
				// Turns the stream into a Bitmap: the stream becomes the only constructor
				// argument, _obj creates a System.Drawing.Bitmap from it, and the result goes to
				// the image control.
				_response.Value=_request.GetResponse() ;
				_args.SetObject(0,_response.GetStream());
				_obj.CreateNew("System.Drawing.Bitmap"+Door.Object.System_Drawing,_args.Value);
				_imgsim.MyBitmap=Other.GetBitmapFromString(_obj.Value);
				// Closed only after the Bitmap has been built from its stream.
				_response.Close();
				System.Windows.Forms.Cursor.Current=System.Windows.Forms.Cursors.Default;
				return "";
			}
			catch(Exception ex)
			{
				if(x>0)
				{
					if(_response!=null) _response.Close();
					lastError = ex;
					err_getsimimage1 = x;
					localVars=new string[0] ;
					return _getsimimage1(var_u);
				}
				ShowError(ex,"_getsimimage1"); return "";}
		}
		/// <summary>
		/// Forces the backlight on while the box is checked and returns it to normal when
		/// unchecked; _frmmain_close also returns it to normal.
		/// </summary>
		string _chkback_click()
		{
			try
			{
				if(_chkback.Checked)
				{
					_hard.BackLightOn();
				}
				else
				{
					_hard.BackLightNormal();
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_chkback_click"); return "";}
		}
		/// <summary>
		/// Toggles between fitting the whole image in the panel and showing it at full size. The
		/// fitted size of 240 x 135 times var_fg keeps the shape of the 800 x 450 image, since
		/// 800/450 = 240/135. Full size puts the image back at 800 x 450 in a panel 250 times
		/// var_fg tall, which scrolls.
		/// </summary>
		string _imgsim_click()
		{
			try
			{
				// Flips the string: "true" becomes "false", and any other value becomes "true".
				var_stretch=(!(var_stretch.ToLower(cul)=="true")).ToString(cul).ToLower(cul);
				if(var_stretch.ToLower(cul)=="true")
				{
					_pansim.Height=(int)(135*((var_fg=="")?0:double.Parse(var_fg,cul)));
					_imgsim.Width=(int)(240*((var_fg=="")?0:double.Parse(var_fg,cul)));
					_imgsim.Height=_pansim.Height;
					_imgsim.MyImageMode="cstretchimage";
				}
				else
				{
					_pansim.Height=(int)(250*((var_fg=="")?0:double.Parse(var_fg,cul)));
					_imgsim.Width=800;
					_imgsim.Height=450;
					_imgsim.MyImageMode="cnormalimage";
				}
				return "";
			}
			catch(Exception ex)
			{ShowError(ex,"_imgsim_click"); return "";}
		}
		/// <summary>
		/// Registers every named sub in htSubs, then builds the three forms and their controls in
		/// base coordinates for a 240-pixel-wide screen. Each control is added to its parent and to
		/// htControls under its underscore name. Each key is added only once, so a second call
		/// would throw on the duplicate keys.
		/// </summary>
		void initialize()
		{
			htSubs.Add("_imgsim_click",new del0(_imgsim_click));
			htSubs.Add("_chkback_click",new del0(_chkback_click));
			htSubs.Add("_getsimimage1",new del1(_getsimimage1));
			htSubs.Add("_buttnow_click",new del0(_buttnow_click));
			htSubs.Add("_app_start",new del0(_app_start));
			htSubs.Add("_getimageinfo",new del0(_getimageinfo));
			htSubs.Add("_frmmain_close",new del0(_frmmain_close));
			htSubs.Add("_mnudone_click",new del0(_mnudone_click));
			htSubs.Add("_loadtargets",new del0(_loadtargets));
			htSubs.Add("_mnuset_click",new del0(_mnuset_click));
			htSubs.Add("_mnugo_click",new del0(_mnugo_click));
			htSubs.Add("_setcontextmenu",new del0(_setcontextmenu));
			htSubs.Add("_changetovga",new del0(_changetovga));
			htSubs.Add("_mnuabout_click",new del0(_mnuabout_click));
			htSubs.Add("_context1_click",new del0(_context1_click));
			htSubs.Add("_gettimezone",new del0(_gettimezone));
			htSubs.Add("_setoffset",new del0(_setoffset));
			htSubs.Add("_chkutc_click",new del0(_chkutc_click));
			htSubs.Add("_globals",new del0(_globals));

			_frmabout=new CEnhancedForm(this);
			_frmabout.name="_frmabout";
			_frmabout.Text="Uchuhiko";
			_frmabout.BackColor=Color.FromArgb(-2302756);
			_frmabout.graphics.FillRectangle(new SolidBrush(_frmabout.BackColor),0,0,_frmabout.Width,_frmabout.Height);
			_frmabout.AddEvents();
			htControls.Add("_frmabout",_frmabout);

			_lababout=new CEnhancedLabel(this);
			_lababout.name="_lababout";
			_lababout.Left=60;
			_lababout.Top=60;
			_lababout.Width=180;
			_lababout.Height=210;
			_lababout.Text="";
			_lababout.BackColor=Color.FromArgb(-2302756);
			_lababout.ForeColor=Color.FromArgb(-16777216);
			_lababout.Enabled=true;
			_lababout.Visible=true;
			_lababout.Font=new Font(_lababout.Font.Name,9f,_lababout.Font.Style);
			_frmabout.Controls.Add(_lababout);
			htControls.Add("_lababout",_lababout);

			_image4=new CEnhancedImage(this);
			_image4.name="_image4";
			_image4.Left=0;
			_image4.Top=0;
			_image4.Width=240;
			_image4.Height=40;
			_image4.BackColor=Color.FromArgb(-657956);
			_image4.Enabled=true;
			_image4.Visible=true;
			_image4.MyImageMode="cStretchImage";
			_image4.MyBitmap=Other.GetBitmapFromResource("b4p.banner.jpg");
			_image4.AddEvents();
			_frmabout.Controls.Add(_image4);
			htControls.Add("_image4",_image4);

			_frmset=new CEnhancedForm(this);
			_frmset.name="_frmset";
			_frmset.Text="Uchuhiko";
			_frmset.BackColor=Color.FromArgb(-2302756);
			_frmset.graphics.FillRectangle(new SolidBrush(_frmset.BackColor),0,0,_frmset.Width,_frmset.Height);
			_frmset.AddEvents();
			htControls.Add("_frmset",_frmset);

			_chkutc=new CEnhancedCheckBox(this);
			_chkutc.name="_chkutc";
			_chkutc.Left=160;
			_chkutc.Top=45;
			_chkutc.Width=70;
			_chkutc.Height=20;
			_chkutc.Text="UTC";
			_chkutc.BackColor=Color.FromArgb(-2302756);
			_chkutc.ForeColor=Color.FromArgb(-16777216);
			_chkutc.Enabled=true;
			_chkutc.Visible=true;
			_chkutc.Checked=false;
			_chkutc.Font=new Font(_chkutc.Font.Name,9f,_chkutc.Font.Style);
			_chkutc.AddEvents();
			_frmset.Controls.Add(_chkutc);
			htControls.Add("_chkutc",_chkutc);

			_buttnow=new CEnhancedButton(this);
			_buttnow.name="_buttnow";
			_buttnow.Left=160;
			_buttnow.Top=65;
			_buttnow.Width=60;
			_buttnow.Height=20;
			_buttnow.Text="Now";
			_buttnow.BackColor=Color.FromArgb(-2830136);
			_buttnow.ForeColor=Color.FromArgb(-16777216);
			_buttnow.Enabled=true;
			_buttnow.Visible=true;
			_buttnow.Font=new Font(_buttnow.Font.Name,8f,_buttnow.Font.Style);
			_buttnow.AddEvents();
			_frmset.Controls.Add(_buttnow);
			htControls.Add("_buttnow",_buttnow);

			_chkbright=new CEnhancedCheckBox(this);
			_chkbright.name="_chkbright";
			_chkbright.Left=15;
			_chkbright.Top=195;
			_chkbright.Width=150;
			_chkbright.Height=25;
			_chkbright.Text="Brighten image up";
			_chkbright.BackColor=Color.FromArgb(-2302756);
			_chkbright.ForeColor=Color.FromArgb(-16777216);
			_chkbright.Enabled=true;
			_chkbright.Visible=true;
			_chkbright.Checked=true;
			_chkbright.Font=new Font(_chkbright.Font.Name,9f,_chkbright.Font.Style);
			_chkbright.AddEvents();
			_frmset.Controls.Add(_chkbright);
			htControls.Add("_chkbright",_chkbright);

			_chkcrafts=new CEnhancedCheckBox(this);
			_chkcrafts.name="_chkcrafts";
			_chkcrafts.Left=105;
			_chkcrafts.Top=175;
			_chkcrafts.Width=125;
			_chkcrafts.Height=25;
			_chkcrafts.Text="Show spacecrafts";
			_chkcrafts.BackColor=Color.FromArgb(-2302756);
			_chkcrafts.ForeColor=Color.FromArgb(-16777216);
			_chkcrafts.Enabled=true;
			_chkcrafts.Visible=true;
			_chkcrafts.Checked=false;
			_chkcrafts.Font=new Font(_chkcrafts.Font.Name,9f,_chkcrafts.Font.Style);
			_chkcrafts.AddEvents();
			_frmset.Controls.Add(_chkcrafts);
			htControls.Add("_chkcrafts",_chkcrafts);

			_chkorbits=new CEnhancedCheckBox(this);
			_chkorbits.name="_chkorbits";
			_chkorbits.Left=15;
			_chkorbits.Top=175;
			_chkorbits.Width=95;
			_chkorbits.Height=25;
			_chkorbits.Text="Show orbits";
			_chkorbits.BackColor=Color.FromArgb(-2302756);
			_chkorbits.ForeColor=Color.FromArgb(-16777216);
			_chkorbits.Enabled=true;
			_chkorbits.Visible=true;
			_chkorbits.Checked=false;
			_chkorbits.Font=new Font(_chkorbits.Font.Name,9f,_chkorbits.Font.Style);
			_chkorbits.AddEvents();
			_frmset.Controls.Add(_chkorbits);
			htControls.Add("_chkorbits",_chkorbits);

			_cmbpercent=new CEnhancedCombo(this);
			_cmbpercent.name="_cmbpercent";
			_cmbpercent.Left=160;
			_cmbpercent.Top=150;
			_cmbpercent.Width=60;
			_cmbpercent.Height=22;
			_cmbpercent.Text="";
			_cmbpercent.BackColor=Color.FromArgb(-1);
			_cmbpercent.ForeColor=Color.FromArgb(-16777216);
			_cmbpercent.Enabled=true;
			_cmbpercent.Visible=true;
			_cmbpercent.Font=new Font(_cmbpercent.Font.Name,9f,_cmbpercent.Font.Style);
			_cmbpercent.Items.Add("100");
			_cmbpercent.Items.Add("90");
			_cmbpercent.Items.Add("80");
			_cmbpercent.Items.Add("70");
			_cmbpercent.Items.Add("60");
			_cmbpercent.Items.Add("50");
			_cmbpercent.Items.Add("40");
			_cmbpercent.Items.Add("30");
			_cmbpercent.Items.Add("20");
			_cmbpercent.Items.Add("10");
			_cmbpercent.Items.Add("5");
			_cmbpercent.Items.Add("2");
			_cmbpercent.Items.Add("1");
			_frmset.Controls.Add(_cmbpercent);
			htControls.Add("_cmbpercent",_cmbpercent);
			_cmbpercent.AddEvents();

			_cmbfov=new CEnhancedCombo(this);
			_cmbfov.name="_cmbfov";
			_cmbfov.Left=160;
			_cmbfov.Top=125;
			_cmbfov.Width=60;
			_cmbfov.Height=22;
			_cmbfov.Text="";
			_cmbfov.BackColor=Color.FromArgb(-1);
			_cmbfov.ForeColor=Color.FromArgb(-16777216);
			_cmbfov.Enabled=true;
			_cmbfov.Visible=true;
			_cmbfov.Font=new Font(_cmbfov.Font.Name,9f,_cmbfov.Font.Style);
			_cmbfov.Items.Add("150");
			_cmbfov.Items.Add("120");
			_cmbfov.Items.Add("90");
			_cmbfov.Items.Add("60");
			_cmbfov.Items.Add("45");
			_cmbfov.Items.Add("30");
			_cmbfov.Items.Add("20");
			_cmbfov.Items.Add("10");
			_cmbfov.Items.Add("5");
			_cmbfov.Items.Add("2");
			_cmbfov.Items.Add("1");
			_cmbfov.Items.Add("0.5");
			_cmbfov.Items.Add("0.2");
			_cmbfov.Items.Add("0.1");
			_cmbfov.Items.Add("0.05");
			_cmbfov.Items.Add("0.02");
			_cmbfov.Items.Add("0.01");
			_cmbfov.Items.Add("0.005");
			_cmbfov.Items.Add("0.002");
			_cmbfov.Items.Add("0.001");
			_cmbfov.Items.Add("0.0005");
			_cmbfov.Items.Add("0.0002");
			_cmbfov.Items.Add("0.0001");
			_frmset.Controls.Add(_cmbfov);
			htControls.Add("_cmbfov",_cmbfov);
			_cmbfov.AddEvents();

			_txtzt=new CEnhancedTextBox(this);
			_txtzt.name="_txtzt";
			_txtzt.Left=40;
			_txtzt.Top=95;
			_txtzt.Width=60;
			_txtzt.Height=22;
			_txtzt.Text="";
			_txtzt.BackColor=Color.FromArgb(-1);
			_txtzt.ForeColor=Color.FromArgb(-16777216);
			_txtzt.Enabled=true;
			_txtzt.Visible=true;
			_txtzt.Font=new Font(_txtzt.Font.Name,9f,_txtzt.Font.Style);
			_txtzt.multiline=false;
			_txtzt.AddEvents();
			_frmset.Controls.Add(_txtzt);
			htControls.Add("_txtzt",_txtzt);

			_numdst=new CEnhancedNumUpDown(this);
			_numdst.name="_numdst";
			_numdst.Left=160;
			_numdst.Top=95;
			_numdst.Width=60;
			// The DST spinner's maximum is 1, so at most one hour is added to the offset.
			_numdst.Maximum=1;
			_numdst.Value=0;
			_numdst.BackColor=Color.FromArgb(-1);
			_numdst.Enabled=true;
			_numdst.Visible=true;
			_numdst.AddEvents();
			_frmset.Controls.Add(_numdst);
			htControls.Add("_numdst",_numdst);

			_imgset=new CEnhancedImage(this);
			_imgset.name="_imgset";
			_imgset.Left=0;
			_imgset.Top=0;
			_imgset.Width=240;
			_imgset.Height=40;
			_imgset.BackColor=Color.FromArgb(-657956);
			_imgset.Enabled=true;
			_imgset.Visible=true;
			_imgset.MyImageMode="cStretchImage";
			_imgset.MyBitmap=Other.GetBitmapFromResource("b4p.banner.jpg");
			_imgset.AddEvents();
			_frmset.Controls.Add(_imgset);
			htControls.Add("_imgset",_imgset);

			_label4=new CEnhancedLabel(this);
			_label4.name="_label4";
			_label4.Left=130;
			_label4.Top=95;
			_label4.Width=30;
			_label4.Height=20;
			_label4.Text="DST";
			_label4.BackColor=Color.FromArgb(-2302756);
			_label4.ForeColor=Color.FromArgb(-16777216);
			_label4.Enabled=true;
			_label4.Visible=true;
			_label4.Font=new Font(_label4.Font.Name,9f,_label4.Font.Style);
			_frmset.Controls.Add(_label4);
			htControls.Add("_label4",_label4);

			_label3=new CEnhancedLabel(this);
			_label3.name="_label3";
			_label3.Left=15;
			_label3.Top=95;
			_label3.Width=30;
			_label3.Height=20;
			_label3.Text="TZ";
			_label3.BackColor=Color.FromArgb(-2302756);
			_label3.ForeColor=Color.FromArgb(-16777216);
			_label3.Enabled=true;
			_label3.Visible=true;
			_label3.Font=new Font(_label3.Font.Name,9f,_label3.Font.Style);
			_frmset.Controls.Add(_label3);
			htControls.Add("_label3",_label3);

			_label2=new CEnhancedLabel(this);
			_label2.name="_label2";
			_label2.Left=15;
			_label2.Top=47;
			_label2.Width=155;
			_label2.Height=16;
			_label2.Text="Date and time";
			_label2.BackColor=Color.FromArgb(-2302756);
			_label2.ForeColor=Color.FromArgb(-16777216);
			_label2.Enabled=true;
			_label2.Visible=true;
			_label2.Font=new Font(_label2.Font.Name,9f,_label2.Font.Style);
			_frmset.Controls.Add(_label2);
			htControls.Add("_label2",_label2);

			_radpercent=new CEnhancedRadioBtn(this);
			_radpercent.name="_radpercent";
			_radpercent.Left=15;
			_radpercent.Top=150;
			_radpercent.Width=140;
			_radpercent.Height=20;
			_radpercent.Text="Size in % of image";
			_radpercent.BackColor=Color.FromArgb(-2302756);
			_radpercent.ForeColor=Color.FromArgb(-16777216);
			_radpercent.Enabled=true;
			_radpercent.Visible=true;
			_radpercent.Checked=false;
			_radpercent.Font=new Font(_radpercent.Font.Name,9f,_radpercent.Font.Style);
			_radpercent.AddEvents();
			_frmset.Controls.Add(_radpercent);
			htControls.Add("_radpercent",_radpercent);

			_radfov=new CEnhancedRadioBtn(this);
			_radfov.name="_radfov";
			_radfov.Left=15;
			_radfov.Top=125;
			_radfov.Width=140;
			_radfov.Height=20;
			_radfov.Text="Horizontal FOV (deg)";
			_radfov.BackColor=Color.FromArgb(-2302756);
			_radfov.ForeColor=Color.FromArgb(-16777216);
			_radfov.Enabled=true;
			_radfov.Visible=true;
			_radfov.Checked=true;
			_radfov.Font=new Font(_radfov.Font.Name,9f,_radfov.Font.Style);
			_radfov.AddEvents();
			_frmset.Controls.Add(_radfov);
			htControls.Add("_radfov",_radfov);

			_chkback=new CEnhancedCheckBox(this);
			_chkback.name="_chkback";
			_chkback.Left=15;
			_chkback.Top=230;
			_chkback.Width=135;
			_chkback.Height=25;
			_chkback.Text="Force backlight ON";
			_chkback.BackColor=Color.FromArgb(-2302756);
			_chkback.ForeColor=Color.FromArgb(-16777216);
			_chkback.Enabled=true;
			_chkback.Visible=true;
			_chkback.Checked=false;
			_chkback.Font=new Font(_chkback.Font.Name,9f,_chkback.Font.Style);
			_chkback.AddEvents();
			_frmset.Controls.Add(_chkback);
			htControls.Add("_chkback",_chkback);

			// Menu items are attached by form name, and the named form has already been added to
			// htControls above.
			_mnudone=new CEnhancedMenu(this);
			_mnudone.name="_mnudone";
			_mnudone.Text="Done";
			_mnudone.Enabled=true;
			_mnudone.Checked=false;
			_mnudone.AddToObject("_frmset");
			_mnudone.AddEvents();
			htControls.Add("_mnudone",_mnudone);

			_mnuabout=new CEnhancedMenu(this);
			_mnuabout.name="_mnuabout";
			_mnuabout.Text="About";
			_mnuabout.Enabled=true;
			_mnuabout.Checked=false;
			_mnuabout.AddToObject("_frmset");
			_mnuabout.AddEvents();
			htControls.Add("_mnuabout",_mnuabout);

			_frmmain=new CEnhancedForm(this);
			_frmmain.name="_frmmain";
			_frmmain.Text="Uchuhiko";
			_frmmain.BackColor=Color.FromArgb(-16777216);
			_frmmain.graphics.FillRectangle(new SolidBrush(_frmmain.BackColor),0,0,_frmmain.Width,_frmmain.Height);
			_frmmain.AddEvents();
			htControls.Add("_frmmain",_frmmain);

			_cmbto=new CEnhancedCombo(this);
			_cmbto.name="_cmbto";
			_cmbto.Left=0;
			_cmbto.Top=248;
			_cmbto.Width=120;
			_cmbto.Height=22;
			_cmbto.Text="";
			_cmbto.BackColor=Color.FromArgb(-8355712);
			_cmbto.ForeColor=Color.FromArgb(-1);
			_cmbto.Enabled=true;
			_cmbto.Visible=true;
			_cmbto.Font=new Font(_cmbto.Font.Name,9f,_cmbto.Font.Style);
			_frmmain.Controls.Add(_cmbto);
			htControls.Add("_cmbto",_cmbto);
			_cmbto.AddEvents();

			_cmbfrom=new CEnhancedCombo(this);
			_cmbfrom.name="_cmbfrom";
			_cmbfrom.Left=120;
			_cmbfrom.Top=248;
			_cmbfrom.Width=120;
			_cmbfrom.Height=22;
			_cmbfrom.Text="";
			_cmbfrom.BackColor=Color.FromArgb(-8355712);
			_cmbfrom.ForeColor=Color.FromArgb(-1);
			_cmbfrom.Enabled=true;
			_cmbfrom.Visible=true;
			_cmbfrom.Font=new Font(_cmbfrom.Font.Name,9f,_cmbfrom.Font.Style);
			_frmmain.Controls.Add(_cmbfrom);
			htControls.Add("_cmbfrom",_cmbfrom);
			_cmbfrom.AddEvents();

			_pansim=new CEnhancedPanel(this);
			_pansim.name="_pansim";
			_pansim.Left=0;
			_pansim.Top=0;
			_pansim.Width=240;
			_pansim.Height=250;
			_pansim.BackColor=Color.FromArgb(-16777216);
			_pansim.Enabled=true;
			_pansim.Visible=true;
			_pansim.AddEvents();
			_frmmain.Controls.Add(_pansim);
			htControls.Add("_pansim",_pansim);

			// The image sits inside _pansim, so the panel's scrolling and the height changes in
			// _imgsim_click decide what is visible.
			_imgsim=new CEnhancedImage(this);
			_imgsim.name="_imgsim";
			_imgsim.Left=0;
			_imgsim.Top=0;
			_imgsim.Width=240;
			_imgsim.Height=250;
			_imgsim.BackColor=Color.FromArgb(-16777216);
			_imgsim.Enabled=true;
			_imgsim.Visible=true;
			_imgsim.MyImageMode="cNormalImage";
			_imgsim.AddEvents();
			_pansim.Controls.Add(_imgsim);
			htControls.Add("_imgsim",_imgsim);

			_mnuset=new CEnhancedMenu(this);
			_mnuset.name="_mnuset";
			_mnuset.Text="Set";
			_mnuset.Enabled=true;
			_mnuset.Checked=false;
			_mnuset.AddToObject("_frmmain");
			_mnuset.AddEvents();
			htControls.Add("_mnuset",_mnuset);

			_mnugo=new CEnhancedMenu(this);
			_mnugo.name="_mnugo";
			_mnugo.Text="GO";
			_mnugo.Enabled=true;
			_mnugo.Checked=false;
			_mnugo.AddToObject("_frmmain");
			_mnugo.AddEvents();
			htControls.Add("_mnugo",_mnugo);
		}
		/// <summary>
		/// Shuts the program down. It sets quitFlag so ShowError stays silent, clears the name map
		/// and closes every stream. It then closes every form except mainForm, stops timers and
		/// disposes each disposable object, ignoring errors from Dispose. Last, it clears the
		/// tables and forces a collection.
		/// </summary>
		public void CloseProgram()
		{
			quitFlag=true;
			shownForm=null;
			if(CEnhancedObject.htShemotAzamim!=null) CEnhancedObject.htShemotAzamim.Clear();
			foreach(DictionaryEntry x in htStreams)
			{
				((IStream)x.Value).Close();
			}
			htStreams.Clear();
			foreach(DictionaryEntry x in htControls)
			{
				object o=x.Value;
				if(o is CEnhancedForm && o!=mainForm)
					((CEnhancedForm)o).Close();
				else if(o is System.Windows.Forms.Timer)
				{
					((System.Windows.Forms.Timer)o).Enabled=false;
				}
				try
				{
					if(o!=null && o is IDisposable) ((IDisposable)o).Dispose();
				}
				catch{}
			}
			htControls.Clear();
			GC.Collect();
			Cursor.Current=Cursors.Default;
		}
		/// <summary>
		/// Equality in which an empty string and "0" count as the same value, in either order.
		/// Otherwise it is an ordinal string comparison, so "1" and "1.0" differ.
		/// </summary>
		public bool CompareEqual(string rSide,string lSide)
		{
			if((lSide=="" && rSide=="0") || (lSide=="0" && rSide=="")) return true;
			else return lSide==rSide;
		}
		/// <summary>
		/// Reports an exception from a named sub and asks whether to continue. Enabled timers are
		/// paused during the dialog and restarted on Yes, while No sets quitFlag and closes
		/// mainForm if it is set. Returns true when the program is quitting, including when
		/// quitFlag was already set, and false when it continues.
		/// </summary>
		public bool ShowError(System.Exception ex,string subName)
		{
			Cursor.Current=Cursors.Default;
			if(quitFlag)
				return true;
			ArrayList arl=new ArrayList();
			foreach(DictionaryEntry a in htControls)
			{
				object control=a.Value;
				if(control is System.Windows.Forms.Timer && ((System.Windows.Forms.Timer)control).Enabled)
				{
					((System.Windows.Forms.Timer)control).Enabled=false;
					arl.Add(control);
				}
			}
			if(MessageBox.Show("An error occurred on sub "+subName+".\r\n\r\n"+ ex.Message+"\r\nContinue?","Basic4ppc",MessageBoxButtons.YesNo,MessageBoxIcon.Error,MessageBoxDefaultButton.Button1)==DialogResult.No)
			{
				quitFlag=true;
				if(mainForm!=null)
					mainForm.Close();
				return true;
			}
			else
			{
				// Only the timers that were running before the dialog are restarted.
				foreach(System.Windows.Forms.Timer t in arl)
				{
					t.Enabled=true;
				}
				return false;}
		}
	}
}
