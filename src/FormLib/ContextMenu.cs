/*
 * Builds a Windows Forms context menu from plain text items and turns a click on any of them into
 * one Click event. Each added item routes its click to mnu_Click, which records the clicked item's
 * text and position before raising Click, so handlers should read SelectedText and SelectedIndex
 * while the event runs.
 */
using System;
namespace FormLib
{
    public class ContextMenu:IDisposable
    {
        private System.Windows.Forms.ContextMenu cm ;
        private EventHandler _Click;
        public event EventHandler Click
        {
            add
            {
                lock (this)
                {
                    _Click += value;
                }
            }
            remove
            {

                lock (this)
                {
                    _Click -= value;
                }
            }
        }
        private object[] eventObject;
        private string selectedText;
        private int selectedIndex;
        public ContextMenu()
        {
            cm=new System.Windows.Forms.ContextMenu();
            // Handlers get this array as sender, holding the wrapper and the event name, not the
            // wrapper itself; the EventArgs they get is null.
            eventObject = new object[] { this, @"Click" };
        }

        public void AddItem(string Text)
        {
            System.Windows.Forms.MenuItem menuItem = new System.Windows.Forms.MenuItem();
            menuItem.Text = Text;
            menuItem.Click +=new EventHandler( mnu_Click);
            cm.MenuItems.Add(menuItem);
        }
        public void RemoveItem(int Index)
        {
            cm.MenuItems.RemoveAt(Index);
        }
        
        public string SelectedText { get { return selectedText; } }
        public int SelectedIndex { get { return selectedIndex; } }
        public int Count { get { return cm.MenuItems.Count; }}
        private void mnu_Click(object sender,EventArgs e)
        {
            System.Windows.Forms.MenuItem m = (System.Windows.Forms.MenuItem)sender;
            selectedText = m.Text;
            selectedIndex = cm.MenuItems.IndexOf(m);
            if (_Click!=null ) _Click(eventObject, null);
        }
        public System.Windows.Forms.ContextMenu Value
        {
            get { return cm; }
            set { cm = value; }
        }
        #region IDisposable Members

        /// <summary>
        /// Only drops references and does not dispose the underlying menu; AddItem, RemoveItem or
        /// Count called afterwards meet a null menu.
        /// </summary>
        public void Dispose()
        {
            _Click = null;
            cm = null;
        }

        #endregion
    }
}
