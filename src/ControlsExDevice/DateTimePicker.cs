/*
 * A date and time picker put on a form at a given place. The scripts read and write its value as a
 * number of DateTime ticks, and its format as a DateTimePickerFormat value (8: custom).
 */
using System;
using System.Windows.Forms;

namespace ControlsExDevice
{
    public class DateTimePicker
    {
        private System.Windows.Forms.DateTimePicker dtp;

        public DateTimePicker(Form FormName, int Left, int Top, int Width)
        {
            dtp = new System.Windows.Forms.DateTimePicker();
            dtp.Left = Left;
            dtp.Top = Top;
            dtp.Width = Width;
            FormName.Controls.Add(dtp);
        }

        public int Height
        {
            get { return dtp.Height; }
            set { dtp.Height = value; }
        }
        public int Format
        {
            get { return (int)dtp.Format; }
            set { dtp.Format = (DateTimePickerFormat)value; }
        }
        public string CustomFormat
        {
            get { return dtp.CustomFormat; }
            set { dtp.CustomFormat = value; }
        }
        public double Value
        {
            get { return dtp.Value.Ticks; }
            set { dtp.Value = new DateTime((long)value); }
        }
    }
}
