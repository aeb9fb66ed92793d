namespace DRAVEVIO.Robotics.Paint.TPU {
    using DRAVEVIO.Robotics.Paint.TPU.Controls;

    partial class FrmLog {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private TpuPictureBox pbStatus;
		private TpuLabel lblText;
		private TpuProgressBar progressController;
		private TpuListView tpuListView1;
		private TpuListView tpuListView2;
		private TpuListView tpuListView3;
		private TpuLabel lblMessage2;


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmLog));
			this.pbStatus = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuPictureBox();
			this.lblText = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.progressController = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuProgressBar();
			this.tpuListView1 = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView();
			this.tpuListView2 = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView();
			this.tpuListView3 = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView();
			this.lblMessage2 = new DRAVEVIO.Robotics.Paint.TPU.Controls.TpuLabel();
			this.SuspendLayout();
			// 
			// pbStatus
			// 
			this.pbStatus.BackColor = System.Drawing.Color.WhiteSmoke;
			this.pbStatus.DoubleBuffered = false;
			this.pbStatus.Image = ((System.Drawing.Image)(resources.GetObject("Keyboard128")));
			this.pbStatus.Location = new System.Drawing.Point(95, 33);
			this.pbStatus.Name = "pbStatus";
			this.pbStatus.Size = new System.Drawing.Size(128, 128);
			this.pbStatus.TabIndex = 2;
			this.pbStatus.Transparent = false;
			// 
			// lblText
			// 
			this.lblText.Alignment = System.Drawing.StringAlignment.Center;
			this.lblText.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblText.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblText.DoubleBuffered = false;
			this.lblText.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lblText.Location = new System.Drawing.Point(3, 167);
			this.lblText.Name = "lblText";
			this.lblText.Size = new System.Drawing.Size(312, 24);
			this.lblText.TabIndex = 3;
			this.lblText.Text = "-";
			this.lblText.Transparent = false;
			// 
			// progressController
			// 
			this.progressController.Location = new System.Drawing.Point(0, 216);
			this.progressController.Name = "progressController";
			this.progressController.Size = new System.Drawing.Size(320, 24);
			// 
			// tpuListView1
			// 
			this.tpuListView1.DoubleBuffered = true;
			this.tpuListView1.Location = new System.Drawing.Point(0, 0);
			this.tpuListView1.Name = "tpuListView1";
			this.tpuListView1.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
			this.tpuListView1.Size = new System.Drawing.Size(200, 200);
			this.tpuListView1.Spacing = 2;
			this.tpuListView1.TabIndex = 0;
			this.tpuListView1.Transparent = false;
			this.tpuListView1.ViewMode = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView.ViewModes.List;
			// 
			// tpuListView2
			// 
			this.tpuListView2.DoubleBuffered = true;
			this.tpuListView2.Location = new System.Drawing.Point(0, 0);
			this.tpuListView2.Name = "tpuListView2";
			this.tpuListView2.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
			this.tpuListView2.Size = new System.Drawing.Size(200, 200);
			this.tpuListView2.Spacing = 2;
			this.tpuListView2.TabIndex = 0;
			this.tpuListView2.Transparent = false;
			this.tpuListView2.ViewMode = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView.ViewModes.List;
			// 
			// tpuListView3
			// 
			this.tpuListView3.DoubleBuffered = true;
			this.tpuListView3.Location = new System.Drawing.Point(0, 0);
			this.tpuListView3.Name = "tpuListView3";
			this.tpuListView3.ScrollBars = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuScrollableControlBase.enumScrollBars.None;
			this.tpuListView3.Size = new System.Drawing.Size(200, 200);
			this.tpuListView3.Spacing = 2;
			this.tpuListView3.TabIndex = 0;
			this.tpuListView3.Transparent = false;
			this.tpuListView3.ViewMode = DRAVEVIO.Robotics.Paint.TPU.Controls.TpuListView.ViewModes.List;
			// 
			// lblMessage2
			// 
			this.lblMessage2.Alignment = System.Drawing.StringAlignment.Center;
			this.lblMessage2.BackColor = System.Drawing.Color.WhiteSmoke;
			this.lblMessage2.BorderFrame = DRAVEVIO.Robotics.Paint.TPU.Controls.BorderFrame.None;
			this.lblMessage2.DoubleBuffered = false;
			this.lblMessage2.LineAlignment = System.Drawing.StringAlignment.Center;
			this.lblMessage2.Location = new System.Drawing.Point(3, 188);
			this.lblMessage2.Name = "lblMessage2";
			this.lblMessage2.Size = new System.Drawing.Size(312, 24);
			this.lblMessage2.TabIndex = 4;
			this.lblMessage2.Transparent = false;
			// 
			// FrmLog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.ControlBox = false;
			this.Controls.Add(this.lblMessage2);
			this.Controls.Add(this.progressController);
			this.Controls.Add(this.pbStatus);
			this.Controls.Add(this.lblText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmLog";
			this.Text = "FrmLog";
			this.TopMost = true;
			this.ResumeLayout(false);

		}

		#endregion

	}
}
