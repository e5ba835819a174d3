/*
 * Lists the machine's serial ports for the user to pick. OK passes the chosen name to a TDWA100
 * instance and, if it opens, shows it and closes this window; cancel ends the process.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;

namespace manipulator
{
	/// <summary>
	/// Interaction logic for SelectPort.xaml
	/// </summary>
	public partial class SelectPort : Window
	{
		private TDWA100 mDwa100;

		public SelectPort()
		{
			InitializeComponent();
			Ports();
		}

		private void Ports()
		{
			string[] ports = SerialPort.GetPortNames();
			if (ports != null && ports.Length > 0)
				foreach (string pn in ports)
				{
					cBoxPorts.Items.Add(pn);
				}
			// Preselects the first port so OK works immediately.
			if (cBoxPorts.Items.Count > 0)
				cBoxPorts.SelectedIndex = 0;
			mDwa100 = new TDWA100();
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if (cBoxPorts.SelectedIndex < 0)
				return;
			String portname = cBoxPorts.Items[cBoxPorts.SelectedIndex] as String;
			// On failure the dialog stays open so another port can be tried.
			if (mDwa100.open(portname))
			{
				mDwa100.Show();
				this.Close();
			}
		}

		private void btnAnuluj_Click(object sender, RoutedEventArgs e)
		{
			// Exits the whole process, not just this window.
			Environment.Exit(Environment.ExitCode);
		}
	}
}
