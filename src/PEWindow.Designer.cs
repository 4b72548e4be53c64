namespace BriteNia.PronunciationEditor
{
	partial class PEWindow
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PEWindow));
			this.speechtext = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.Voices = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// speechtext
			// 
			this.speechtext.AllowDrop = true;
			this.speechtext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.speechtext.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
			this.speechtext.Location = new System.Drawing.Point(12, 12);
			this.speechtext.Multiline = true;
			this.speechtext.Name = "speechtext";
			this.speechtext.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.speechtext.Size = new System.Drawing.Size(776, 319);
			this.speechtext.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.button1.Location = new System.Drawing.Point(12, 364);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(249, 74);
			this.button1.TabIndex = 1;
			this.button1.Text = "Play";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button2
			// 
			this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button2.Location = new System.Drawing.Point(524, 364);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(264, 74);
			this.button2.TabIndex = 2;
			this.button2.Text = "Save to WAV file";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// button3
			// 
			this.button3.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.button3.Location = new System.Drawing.Point(267, 364);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(251, 74);
			this.button3.TabIndex = 3;
			this.button3.Text = "Stop";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// Voices
			// 
			this.Voices.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.Voices.FormattingEnabled = true;
			this.Voices.Location = new System.Drawing.Point(12, 337);
			this.Voices.Name = "Voices";
			this.Voices.Size = new System.Drawing.Size(776, 21);
			this.Voices.TabIndex = 4;
			this.Voices.SelectedIndexChanged += new System.EventHandler(this.Voices_SelectedIndexChanged);
			// 
			// PEWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(800, 450);
			this.Controls.Add(this.Voices);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.speechtext);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PEWindow";
			this.Text = "WelleMex";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.TextBox speechtext;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.ComboBox Voices;
	}
}
