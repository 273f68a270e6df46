/*
 * A form that shows one file at a time, either as a picture in a zooming PictureBox or as a movie
 * played by LibVLC into a black panel, and switches the visibility of the two so that one fills
 * the area below the label. Browse hands files in through DispImage and DispMovie. One LibVLC
 * instance and MediaPlayer are made on the first movie, then shared by later movies, the seek
 * methods and stopMovie, which do nothing before that. Closing the form stops and frees them.
 * Arrow keys pressed here are passed to Browse.BrowseFormKeyDown as key names such as {UP}.
 */
using System;
using System.Windows.Forms;
using LibVLCSharp.Shared;

namespace vrviewer
{
    public class Viewer : System.Windows.Forms.Form
    {
        /// <summary>
        /// The form that receives the arrow keys pressed in this viewer.
        /// </summary>
        private Browse browse;

        /// <summary>
        /// One step of SeekForward and SeekReverse, in milliseconds.
        /// </summary>
        private const long seekStep = 10000;

        // The player is made for the first movie and freed when the viewer closes.
        private LibVLC libVLC;
        /// <summary>
        /// Null until the first movie and again after the form closes; every method that uses it
        /// checks for null first.
        /// </summary>
        private MediaPlayer mediaPlayer;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;

        public Viewer(Browse browse)
        {
            InitializeComponent();
            this.browse = browse;
        }

        public void DispImage(string filePath, string dirPath)
        {
            // Without this, a movie would keep playing in the hidden panel.
            stopMovie();
            this.panel1.Visible = false;
            this.pictureBox1.Visible = true;
            // Load reads the file into memory, so the file is not left locked. A file that is no
            // readable picture shows the error image, not the previous picture.
            try
            {
                this.pictureBox1.Load(filePath);
            }
            catch (Exception e) when (e is ArgumentException || e is OutOfMemoryException)
            {
                this.pictureBox1.Image = this.pictureBox1.ErrorImage;
            }
            setLabel(dirPath);
        }

        public void DispMovie(string filePath, string dirPath)
        {
            this.pictureBox1.Visible = false;
            this.panel1.Visible = true;
            if (mediaPlayer == null)
            {
                // Loads the native LibVLC libraries, which must happen before the first LibVLC is
                // made.
                Core.Initialize();
                libVLC = new LibVLC();
                mediaPlayer = new MediaPlayer(libVLC);
                // The player draws into the panel.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    mediaPlayer.Hwnd = this.panel1.Handle;
                } else
                {
                    // Any platform other than Windows NT is treated as X11, where the handle is
                    // passed as a window id.
                    mediaPlayer.XWindow = (uint)this.panel1.Handle;
                }
            }
            using (var media = new Media(libVLC, filePath, FromType.FromPath))
            {
                mediaPlayer.Play(media);
            }
            setLabel(dirPath);
        }

        public void SeekForward()
        {
            if (mediaPlayer != null)
            {
                // Time is in milliseconds and is not capped here, so 3000 becomes 13000.
                mediaPlayer.Time += seekStep;
            }
        }

        public void SeekReverse()
        {
            if (mediaPlayer != null)
            {
                // Clamped at zero: at 4000 the new time is Math.Max(0, -6000), so playback
                // restarts at 0.
                mediaPlayer.Time = Math.Max(0, mediaPlayer.Time - seekStep);
            }
        }

        public void ChangeLabelText(string text)
        {
            this.label1.Text = text;
        }

        /// <summary>
        /// Key and click navigation in Browse pass "", and the label then keeps the folder.
        /// </summary>
        private void setLabel(string dirPath)
        {
            if (dirPath != "")
            {
                ChangeLabelText(dirPath);
            }
        }

        private void stopMovie()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.Stop();
            }
        }

        private void Viewer_KeyDown(object sender, KeyEventArgs e)
        {
            // Arrow keys go back to the browser, so they act as in its list.
            if (e.KeyCode == Keys.Up)
            {
                browse.BrowseFormKeyDown("{UP}");
            } else if (e.KeyCode == Keys.Down)
            {
                browse.BrowseFormKeyDown("{DOWN}");
            } else if (e.KeyCode == Keys.Left)
            {
                browse.BrowseFormKeyDown("{LEFT}");
            } else if (e.KeyCode == Keys.Right)
            {
                browse.BrowseFormKeyDown("{RIGHT}");
            }
        }

        private void Viewer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The player stops before its window goes away.
            stopMovie();
            if (mediaPlayer != null)
            {
                // The player goes before the LibVLC it was made from; the null makes a later
                // DispMovie build a new pair.
                mediaPlayer.Dispose();
                libVLC.Dispose();
                mediaPlayer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The label is added last, so docking places it first and gives it the top 20 pixels; the
        /// picture box and panel then fill what is left. KeyPreview lets Viewer_KeyDown see the
        /// arrow keys before the focused control does.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(800, 20);
            this.label1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Name = "panel1";
            this.panel1.TabIndex = 2;
            this.panel1.Visible = false;
            // 
            // Viewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 600);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label1);
            this.KeyPreview = true;
            this.Name = "Viewer";
            this.Text = "Viewer";
            this.KeyDown += Viewer_KeyDown;
            this.FormClosed += Viewer_FormClosed;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
