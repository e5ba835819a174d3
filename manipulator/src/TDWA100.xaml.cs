/*
 * Drives a DWA100 board from a WPF window: fifteen generated toggle buttons and the buzzer, all-on
 * and all-off buttons send commands. A 500 ms timer polls the board and mirrors its reported state
 * back onto the buttons. Polling starts only after open succeeds and stops when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Renlarex.ML.Products.DWA;

namespace manipulator
{
	/// <summary>
	/// Interaction logic for TDWA100.xaml
	/// </summary>
	public partial class TDWA100 : Window
	{
		private DWA100 dwa = new DWA100();
		private ToggleButton[] outputs = new ToggleButton[15];
		private DispatcherTimer timer = new DispatcherTimer();

		public TDWA100()
		{
			InitializeComponent();
			for (int i = 0; i < outputs.Length; i++)
			{
				outputs[i] = new ToggleButton();
				outputs[i].Content = (i + 1).ToString();
				// Tag holds a boxed byte so output_Click can unbox it with a byte cast, which a
				// boxed int would make throw.
				outputs[i].Tag = (byte)(i + 1);
				outputs[i].Width = 40;
				outputs[i].Margin = new Thickness(2);
				outputs[i].Click += output_Click;
				pOutputs.Children.Add(outputs[i]);
			}
			timer.Interval = TimeSpan.FromMilliseconds(500);
			timer.Tick += timer_Tick;
		}

		public bool open(string portname)
		{
			// On failure the error is shown and the timer never starts, so nothing polls an
			// unopened port.
			try
			{
				dwa.PortNumber = portname;
				dwa.Open();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return false;
			}
			dwa.GetVersion();
			timer.Start();
			return true;
		}

		private void output_Click(object sender, RoutedEventArgs e)
		{
			ToggleButton tb = sender as ToggleButton;
			// The click has already toggled IsChecked, so the new state is sent.
			if (tb.IsChecked == true)
				dwa.On((byte)tb.Tag);
			else
				dwa.Off((byte)tb.Tag);
		}

		private void btnBuzz_Click(object sender, RoutedEventArgs e)
		{
			if (btnBuzz.IsChecked == true)
				dwa.BuzzOn();
			else
				dwa.BuzzOff();
		}

		private void btnAllOn_Click(object sender, RoutedEventArgs e)
		{
			dwa.AllOn();
		}

		private void btnAllOff_Click(object sender, RoutedEventArgs e)
		{
			dwa.AllOff();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// Shows what the board reported on the previous tick.
			dwa.GetStatus();
			for (int i = 0; i < outputs.Length; i++)
				outputs[i].IsChecked = dwa.GetStatus((DWA100.SystemStatus)(1 << i));
			btnBuzz.IsChecked = dwa.GetStatus(DWA100.SystemStatus.BUZ);
			if (dwa.Version != null)
				Title = "DWA100 " + dwa.Version;
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// The timer stops first so no tick polls a closed device.
			timer.Stop();
			dwa.Close();
		}
	}
}
