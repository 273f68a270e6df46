/*
 * Lets the user pick a folder from a drive tree, lists the image and movie files in it, and passes
 * the chosen file to a Viewer window. Expanding a tree node fills it with subfolders only when it
 * opens. Selecting or clicking a node calls setListItem, which rebuilds the list and, if it found
 * a file, shows the first one through DispViewer. The list's key, click and focus handlers move
 * the shared index listViewSelectedItemIdx, which DispViewer reads. The Viewer is created the
 * first time it is needed, and again whenever it has been closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;

namespace vrviewer
{
    public class Browse : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created lazily by DispViewer; null or disposed means no viewer window is open.
        /// </summary>
        private Viewer viewer;

        /// <summary>
        /// Search patterns passed one at a time to Directory.GetFiles, so results are grouped by
        /// extension in this order.
        /// </summary>
        private string[] imageExtension = { "*.BMP", "*.JPG", "*.JPEG", "*.GIF", "*.PNG" };

        private string[] movieExtension = { "*.MP4", "*.AVI", "*.WMV", "*.MPG", "*.MPEG" };

        /// <summary>
        /// Index of the list item shown in the viewer; setListItem resets it to 0 and the key and
        /// click handlers move it.
        /// </summary>
        private int listViewSelectedItemIdx;

        /// <summary>
        /// Set by MouseHover and cleared by MouseLeave, so listView1_Enter can tell mouse focus
        /// from keyboard focus.
        /// </summary>
        private bool mouseOverListView;

        /// <summary>
        /// Lets treeView1_Enter skip the first time the tree gets focus.
        /// </summary>
        private bool treeViewEnterFirst = true;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.ListView listView1;

        public Browse()
        {
            InitializeComponent();

            // ディスクの初期化
            foreach (var drive in Environment.GetLogicalDrives())
            {
                // The empty child gives each drive an expand button; treeView1_BeforeExpand swaps
                // it for the real subfolders.
                TreeNode rootNode = new TreeNode(drive);
                rootNode.Nodes.Add(new TreeNode());
                this.treeView1.Nodes.Add(rootNode);
            }

            // Lists the first drive at startup, which opens the viewer if that drive's root holds
            // a matching file.
            setListItem(Environment.GetLogicalDrives().First());
        }

        /// <summary>
        /// SendKeys.Send goes to whichever window is active, so the form is activated first and the
        /// key is sent only after the wait.
        /// </summary>
        public void BrowseFormKeyDown(string key)
        {
            this.Activate();
            // Under Mono the window manager activates the form a moment later, so wait for it
            // (at most a second).
            for (int i = 0; i < 100 && Form.ActiveForm != this; i++)
            {
                System.Threading.Thread.Sleep(10);
                Application.DoEvents();
            }
            SendKeys.Send(key);
        }

        /// <summary>
        /// Sorts file names through the Windows shell's StrCmpLogicalW, which compares digit runs
        /// as numbers, so "img2" comes before "img10".
        /// </summary>
        public class LogicalStringComparer : IComparer, IComparer<string>
        {
            [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            static extern int StrCmpLogicalW(string x, string y);

            public int Compare(string x, string y)
            {
                return StrCmpLogicalW(x, y);
            }

            public int Compare(object x, object y)
            {
                return this.Compare(x.ToString(), y.ToString());
            }
        }

        private void setListItem(string dirPath)
        {
            string firstFileName = "";
            int count = 0;
            
            this.listView1.View = View.Details;

            // Clear also removes the columns, so they are added again each time; the third
            // sub-item ("image" or "movie") has no column and is read only by DispViewer.
            this.listView1.Clear();
            // ビューファイル列を登録
            this.listView1.Columns.Add("名前");
            this.listView1.Columns.Add("パス");

            try
            {
                foreach(var extension in this.imageExtension)
                {
                    // Each extension is sorted on its own, so all BMP files come before all JPG
                    // files, whatever their names.
                    var files = Directory
                        .GetFiles(dirPath, extension, SearchOption.TopDirectoryOnly)
                        .OrderBy(f => f, new LogicalStringComparer()).ToList();
                    foreach (var file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        ListViewItem listViewItem = new ListViewItem(fileInfo.Name);
                        listView1.Items.Add(listViewItem);
                        listViewItem.SubItems.Add(fileInfo.FullName);
                        listViewItem.SubItems.Add("image");
                        count++;
                        // The limit is tested after the item is added, so the list holds at most
                        // 500 entries.
                        if (count >= 500)
                        {
                            break;
                        }

                        if (firstFileName == "")
                        {
                            firstFileName = fileInfo.Name;
                        }
                    }
                    if (count >= 500)
                    {
                        break;
                    }
                }

                foreach (var extension in this.movieExtension)
                {
                    // Tested first as well, so a list that the images filled takes no movie.
                    if (count >= 500)
                    {
                        break;
                    }
                    var files = Directory
                        .GetFiles(dirPath, extension, SearchOption.TopDirectoryOnly)
                        .OrderBy(f => f, new LogicalStringComparer()).ToList();
                    foreach (var file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        ListViewItem listViewItem = new ListViewItem(fileInfo.Name);
                        listView1.Items.Add(listViewItem);
                        listViewItem.SubItems.Add(fileInfo.FullName);
                        listViewItem.SubItems.Add("movie");
                        count++;
                        if (count >= 500)
                        {
                            break;
                        }

                        if (firstFileName == "")
                        {
                            firstFileName = fileInfo.Name;
                        }
                    }
                }

                // If the folder itself has no matching file, every subfolder is searched instead,
                // without sorting, under the same 500-item cap.
                if (firstFileName == "")
                {
                    foreach (var extension in this.imageExtension)
                    {
                        var files = Directory
                        .GetFiles(dirPath, extension, SearchOption.AllDirectories)
                        .ToList();
                        foreach (var file in files)
                        {
                            var fileInfo = new FileInfo(file);
                            ListViewItem listViewItem = new ListViewItem(fileInfo.Name);
                            listView1.Items.Add(listViewItem);
                            listViewItem.SubItems.Add(fileInfo.FullName);
                            listViewItem.SubItems.Add("image");
                            count++;
                            if (count >= 500)
                            {
                                break;
                            }

                            if (firstFileName == "")
                            {
                                firstFileName = fileInfo.Name;
                            }
                        }

                        if (count >= 500)
                        {
                            break;
                        }
                    }
                    foreach (var extension in this.movieExtension)
                    {
                        if (count >= 500)
                        {
                            break;
                        }
                        var files = Directory
                        .GetFiles(dirPath, extension, SearchOption.AllDirectories)
                        .ToList();
                        foreach (var file in files)
                        {
                            var fileInfo = new FileInfo(file);
                            ListViewItem listViewItem = new ListViewItem(fileInfo.Name);
                            listView1.Items.Add(listViewItem);
                            listViewItem.SubItems.Add(fileInfo.FullName);
                            listViewItem.SubItems.Add("movie");
                            count++;
                            if (count >= 500)
                            {
                                break;
                            }

                            if (firstFileName == "")
                            {
                                firstFileName = fileInfo.Name;
                            }
                        }
                    }

                }
            }
            catch (IOException e)
            {
                // ファイルアクセスエラー
                MessageBox.Show(e.Message, "選択エラー");
            }
            catch (UnauthorizedAccessException)
            {
                // アクセス拒否は無視して、見つかったファイルで続ける
            }
            // Sizes each column to its header text.
            listView1.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);

            // firstFileName is only used as a flag that some file was listed; the viewer then
            // shows item 0 and gets the folder path.
            if (firstFileName != "")
            {
                listViewSelectedItemIdx = 0;
                DispViewer(dirPath);
            } else if (viewer != null && !viewer.IsDisposed)
            {
                // With no file to show, an open viewer is handed only the folder path.
                viewer.ChangeLabelText(dirPath);
            }
        }

        private void treeView1_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {

            TreeNode clickNode = e.Node;
            string targetDirPath = getNodePath(clickNode);

            // Removes the placeholder child, or the children from an earlier expansion, so the
            // folder is read again each time the node opens.
            clickNode.Nodes.Clear();
            try
            {
                DirectoryInfo nodeDirInfo = new DirectoryInfo(targetDirPath);
                foreach (DirectoryInfo subDirInfo in nodeDirInfo.GetDirectories())
                {
                    TreeNode subNode = new TreeNode(subDirInfo.Name);
                    // Every subfolder gets a placeholder too, so it can be expanded without
                    // checking its contents first.
                    subNode.Nodes.Add(new TreeNode());
                    clickNode.Nodes.Add(subNode);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(ex.Message, "選択エラー");
            }
            
        }

        /// <summary>
        /// FullPath joins with the TreeView's separator "\", which gives "/\tmp" under Mono, so the
        /// path is joined from the drive and folder names instead.
        /// </summary>
        private string getNodePath(TreeNode node)
        {
            // Walks up to the drive node. For example, root "C:\" and child "Users" give
            // Path.Combine("C:\", "Users") = "C:\Users"; under Mono, "/" and "tmp" give "/tmp".
            return node.Parent == null ? node.Text : Path.Combine(getNodePath(node.Parent), node.Text);
        }

        /// <summary>
        /// Also fires when the node that is already selected is clicked, where AfterSelect does
        /// not, so the folder is listed again.
        /// </summary>
        private void treeView1_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            setListItem(getNodePath(e.Node));
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            setListItem(getNodePath(e.Node));
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (listView1.Items.Count>0)
            {
                if (e.KeyCode == Keys.Down)
                {
                    // The index wraps. With 3 items, Down at index 2 goes to 0, and Up at 0 goes
                    // to 2.
                    if (listViewSelectedItemIdx == listView1.Items[listView1.Items.Count - 1].Index)
                    {
                        listViewSelectedItemIdx = 0;
                    } else
                    {
                        listViewSelectedItemIdx += 1;
                    }
                    // An empty folder path is passed, because only setListItem passes the folder
                    // it has just listed.
                    DispViewer("");
                } else if (e.KeyCode == Keys.Up)
                {
                    if (listViewSelectedItemIdx == 0)
                    {
                        listViewSelectedItemIdx = listView1.Items.Count - 1;
                    } else
                    {
                        listViewSelectedItemIdx -= 1;
                    }
                    DispViewer("");
                } else if (e.KeyCode == Keys.Right)
                {
                    // Left and Right go to the viewer as seeks and do not change the list.
                    if (viewer != null && !viewer.IsDisposed)
                    {
                        viewer.SeekForward();
                    }                    
                }
                else if (e.KeyCode == Keys.Left)
                {
                    if (viewer != null && !viewer.IsDisposed)
                    {
                        viewer.SeekReverse();
                    }
                }               
            }
        }

        private void DispViewer(string dirPath)
        {
            if (listView1.Items.Count > 0)
            {              
                // Sub-item 1 is the full path and sub-item 2 is the type tag that setListItem
                // wrote.
                ListViewItem item = listView1.Items[listViewSelectedItemIdx];
                string itemType = item.SubItems[2].Text;
                string filePath = item.SubItems[1].Text;

                // A viewer closed by the user is disposed, so a new one is made and shown.
                if (viewer == null || viewer.IsDisposed)
                {
                    viewer = new Viewer(this);
                    viewer.Show();
                }
                
                if (itemType == "image")
                {              
                    viewer.DispImage(filePath, dirPath);
                } else if (itemType == "movie")
                {
                    viewer.DispMovie(filePath, dirPath);
                }
            }
        }

        private void treeView1_Enter(object sender, EventArgs e)
        {
            if (!treeViewEnterFirst)
            {
                // Sending Down to the focused tree moves its selection, which raises AfterSelect
                // and lists the next folder.
                SendKeys.Send("{DOWN}");
            }
            this.treeViewEnterFirst = false;
        }

        private void listView1_Enter(object sender, EventArgs e)
        {
            // On keyboard entry, listView1_KeyDown receives the sent Down key, so
            // listViewSelectedItemIdx moves one item on, wrapping at the end. On mouse entry
            // nothing is sent, and Click picks the item.
            if (listView1.Items.Count > 0 && !mouseOverListView)
            {
                SendKeys.Send("{DOWN}");
            }
        }

        private void listView1_Click(object sender, EventArgs e)
        {          
            if (listView1.Items.Count > 0 && listView1.SelectedItems.Count > 0)
            {              
                // MultiSelect is off, so SelectedItems holds at most one item.
                listViewSelectedItemIdx = listView1.SelectedItems[0].Index;
                DispViewer("");
            }
        }

        private void listView1_MouseHover(object sender, EventArgs e)
        {
            this.mouseOverListView = true;
        }

        private void listView1_MouseLeave(object sender, EventArgs e)
        {
            this.mouseOverListView = false;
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
        /// The tree is anchored on all sides, and the list only top, bottom and right, so on resize
        /// the tree takes the extra width while the list keeps its 250 pixels at the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Browse));
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.listView1 = new System.Windows.Forms.ListView();
            this.SuspendLayout();
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(500, 861);
            this.treeView1.TabIndex = 0;
            this.treeView1.BeforeExpand += treeView1_BeforeExpand;
            this.treeView1.AfterSelect += treeView1_AfterSelect;
            this.treeView1.NodeMouseClick += treeView1_NodeMouseClick;
            this.treeView1.Enter += treeView1_Enter;
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Location = new System.Drawing.Point(504, 0);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(250, 861);
            this.listView1.TabIndex = 1;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.Click += listView1_Click;
            this.listView1.Enter += listView1_Enter;
            this.listView1.KeyDown += listView1_KeyDown;
            this.listView1.MouseLeave += listView1_MouseLeave;
            this.listView1.MouseHover += listView1_MouseHover;
            
            // 
            // Browse
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(754, 861);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.treeView1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Browse";
            this.Text = "vrviewer";
            this.ResumeLayout(false);
        }
    }
}
