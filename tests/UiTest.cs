using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace vrviewer.Tests
{
    /// <summary>
    /// A shown Browse beside a folder of media that each test makes under the temp folder.
    /// </summary>
    public abstract class UiTest : IDisposable
    {
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "vrviewer-" + Guid.NewGuid().ToString("N"));
        protected readonly Browse browse;

        protected UiTest()
        {
            Directory.CreateDirectory(folder);
            // Away from the pointer, which rests in the middle of the screen: a hover over the
            // list would stop listView1_Enter from sending Down.
            browse = new Browse { StartPosition = FormStartPosition.Manual, Location = new Point(700, 0) };
            browse.Show();
            Pump(() => Form.ActiveForm == browse);
        }

        protected TreeView Tree => (TreeView)browse.Controls.Find("treeView1", false)[0];
        protected ListView List => (ListView)browse.Controls.Find("listView1", false)[0];
        protected Viewer Viewer => (Viewer)Field(browse, "viewer");
        protected PictureBox Picture => (PictureBox)Viewer.Controls.Find("pictureBox1", false)[0];
        protected string Shown => Picture.ImageLocation;
        protected string Label => Viewer.Controls.Find("label1", false)[0].Text;
        protected string[] Names => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>
        /// Writes a small picture, or the test movie for a movie extension, at a path below the folder.
        /// </summary>
        protected string Make(string relative)
        {
            string path = Path.Combine(folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (relative.EndsWith(".MP4") || relative.EndsWith(".AVI"))
            {
                File.Copy("CLIP.MP4", path);
            } else
            {
                using (var bitmap = new Bitmap(2, 2))
                {
                    bitmap.Save(path, ImageFormat.Png);
                }
            }
            return path;
        }

        /// <summary>
        /// Makes a folder below the folder that even root may not list: a link to /proc/1/map_files.
        /// </summary>
        protected string Unreadable(string relative)
        {
            string path = Path.Combine(folder, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Process.Start("ln", "-s /proc/1/map_files " + path).WaitForExit();
            return path;
        }

        /// <summary>
        /// Expands the tree from the drive down to the folder, as a user would.
        /// </summary>
        protected TreeNode ExpandTo(string dir)
        {
            string root = Path.GetPathRoot(dir);
            TreeNode node = Tree.Nodes.Cast<TreeNode>().Single(n => n.Text == root);
            node.Expand();
            foreach (var part in dir.Substring(root.Length).Split(Path.DirectorySeparatorChar).Where(p => p != ""))
            {
                node = node.Nodes.Cast<TreeNode>().Single(n => n.Text == part);
                node.Expand();
            }
            return node;
        }

        protected void Select(string dir)
        {
            Tree.SelectedNode = ExpandTo(dir);
        }

        /// <summary>
        /// Raises KeyDown on the list, as a key pressed in it does.
        /// </summary>
        protected void Key(Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(List, new object[] { new KeyEventArgs(key) });
        }

        protected static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the message loop until the condition holds, for five seconds at most.
        /// </summary>
        protected static bool Pump(Func<bool> until)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < 5000)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return until();
        }

        protected static void Activate(Form form)
        {
            form.Activate();
            Pump(() => Form.ActiveForm == form);
        }

        public void Dispose()
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            browse.Dispose();
            Directory.Delete(folder, true);
        }
    }
}
