/*
 * Defines a two-value mode enum, fixed-layout structs that nest into one configuration record, and
 * a view model for the connection window. The view model holds the status text, address text,
 * received text, button captions and button enable flags. Each property setter stores its value
 * and then calls NotifyPropertyChanged with the property's own name, so bound controls refresh.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace Virtual_UART_Client
{
	/// <summary>
	/// RCVMOD_DATA is pinned to 0, so RCVMOD_CFG takes 1.
	/// </summary>
	enum rcvmod {RCVMOD_DATA=0, RCVMOD_CFG};
}

/// <summary>
/// With Pack = 1 the fields sit back to back with no padding: three shorts plus a byte give 7
/// bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct tBBCAL {
	public short slp, tp, th;
	public byte done;
}


/// <summary>
/// Two shorts plus a byte give 5 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct tOFST {
	public short tp, th;
	public byte done;
}


/// <summary>
/// Four shorts plus a byte give 9 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct tTHCAL {
	public short jig, thout, th, tp;
	public byte done;
}


/// <summary>
/// A ushort plus a byte give 3 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct tSN {
	public ushort sno;
	public byte lot;
}


/// <summary>
/// The nested structs are packed in place, so the total is 65 bytes: 1 + 2 + 9*2 + 5 + 7*5 + 3 + 1.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct tCFG {
	public byte tadj_done;
	public short tadj;
	public tTHCAL hi, lo;
	public tOFST ofst;
	public tBBCAL bb35, bb40, bb45, bb50, bb55;
	public tSN sn;
	public byte flag;
}

namespace Virtual_UART_Client
{
	public class ViewModel : INotifyPropertyChanged
	{

		private String _textbox_status;
		private String _textbox_bdaddress;
		private String _textbox_receive_text;
		private String _button_connect_content;
		private String _button_log_content;

		private bool _button_connect_isenabled;
		private bool _button_log_isenabled;
		private bool _button_file_isenabled;
		private bool _button_send_isenabled;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Starts in the not-connected state, with only the connect button enabled.
		/// textbox_receive_text is left null.
		/// </summary>
		public ViewModel()
		{
			textbox_status = "Not connected.";
			textbox_bdaddress = "";

			button_connect_content = "Connect";
			button_log_content = "Log";

			button_connect_isenabled = true;
			button_log_isenabled = false;
			button_file_isenabled = false;
			button_send_isenabled = false;
		}

		/// <summary>
		/// This setter and the ones below raise the event even when the value is unchanged. The
		/// string passed must match the property name exactly, or bound controls will not update.
		/// </summary>
		public String textbox_status
		{
			get { return _textbox_status; }
			set
			{
				_textbox_status = value;
				NotifyPropertyChanged("textbox_status");
			}
		}

		public String textbox_bdaddress
		{
			get { return _textbox_bdaddress; }
			set
			{
				_textbox_bdaddress = value;
				NotifyPropertyChanged("textbox_bdaddress");
			}
		}

		public String textbox_receive_text
		{
			get { return _textbox_receive_text; }
			set
			{
				_textbox_receive_text = value;
				NotifyPropertyChanged("textbox_receive_text");
			}
		}

		public String button_connect_content
		{
			get { return _button_connect_content; }
			set
			{
				_button_connect_content = value;
				NotifyPropertyChanged("button_connect_content");
			}
		}

		public String button_log_content
		{
			get { return _button_log_content; }
			set
			{
				_button_log_content = value;
				NotifyPropertyChanged("button_log_content");
			}
		}

		public bool button_connect_isenabled
		{
			get { return _button_connect_isenabled; }
			set
			{
				_button_connect_isenabled = value;
				NotifyPropertyChanged("button_connect_isenabled");
			}
		}

		public bool button_log_isenabled
		{
			get { return _button_log_isenabled; }
			set
			{
				_button_log_isenabled = value;
				NotifyPropertyChanged("button_log_isenabled");
			}
		}

		public bool button_file_isenabled
		{
			get { return _button_file_isenabled; }
			set
			{
				_button_file_isenabled = value;
				NotifyPropertyChanged("button_file_isenabled");
			}
		}

		public bool button_send_isenabled
		{
			get { return _button_send_isenabled; }
			set
			{
				_button_send_isenabled = value;
				NotifyPropertyChanged("button_send_isenabled");
			}
		}

		/// <summary>
		/// No event is raised while nothing is subscribed.
		/// </summary>
		private void NotifyPropertyChanged(String propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}
	}
}
