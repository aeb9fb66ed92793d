/*
 * A borderless topmost window that shows two lines of status text and a progress bar while startup
 * runs. Each public ITpuStartup method queues its private counterpart with BeginInvoke, so the
 * labels and bar change only on the form's UI thread. BeginInvoke needs the form's window handle,
 * so these methods work only once it exists.
 */
namespace DRAVEVIO.Robotics.Paint.TPU
{
    using System;
    using System.Windows.Forms;
	using DRAVEVIO.Robotics.Paint;
    using DRAVEVIO.Robotics.Paint.TPU.Controls;
    using DRAVEVIO.Robotics.Paint.TPU.Hardware;


	public partial class FrmLog : Form, ITpuStartup {

		private ITpuApplication m_iTpuApplication;

		public FrmLog() {
			InitializeComponent();
		}

		#region ITpuStartup Members

		public void Trace(string message) {
			BeginInvoke(new Handler<string>(_Trace), message);
		}

		public void Trace(string message, string message2) {
			BeginInvoke(new Handler<string, string>(_Trace2), message, message2);
		}

		public void SetProgress(int percentage) {
			BeginInvoke(new Handler<int>(_SetProgress), percentage);
		}

		#endregion

		#region Private Methods
		private void _Trace(string message) {
			lblText.Text = message;
			// Clears the second line so text from an earlier two-message Trace does not linger.
			lblMessage2.Text = string.Empty;
		}

		private void _Trace2(string message, string message2) {
			lblText.Text = message;
			lblMessage2.Text = message2;
		}

		private void _SetProgress(int percentage) {
			// Any negative value, such as -1, hides the bar instead of setting its value.
			if(percentage < 0) {
				progressController.Hide();
			} else {
				progressController.Show();
				progressController.Value = percentage;
			}
			progressController.Invalidate();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Keeps the bar as wide as the client area after each resize.
			progressController.Width = ClientRectangle.Width;
		}

		#endregion

		#region ITpuStartup Members

		public ITpuApplication TpuApplication {
			get {
				return m_iTpuApplication;
			}
			internal set {
				m_iTpuApplication = value;
			}
		}

		#endregion
	}
}
