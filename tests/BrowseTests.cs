/*
 * xUnit tests that drive a shown Browse through the UiTest helpers. They expand and select tree
 * nodes, raise protected list and tree events by reflection, and check the tree nodes, the list
 * item names and what the viewer shows. Together they fix the expected listing rules: the
 * placeholder child per folder, logical name order, grouping by extension, the fall back to
 * subfolders, the 500 file cap, wrap-around key navigation and keyboard entry into the list.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace vrviewer.Tests
{
    public class BrowseTests : UiTest
    {
        [Fact]
        public void StartShowsEveryDriveWithAnExpandGlyph()
        {
            var drives = Environment.GetLogicalDrives();
            Assert.Equal(drives, Tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
            // Each drive starts with one child with empty text, a placeholder that gives it an
            // expand glyph before the drive is read.
            Assert.All(Tree.Nodes.Cast<TreeNode>(), n => Assert.Equal("", n.Nodes.Cast<TreeNode>().Single().Text));
        }

        [Fact]
        public void ComparerTakesDigitRunsAsNumbersAndIgnoresCase()
        {
            var comparer = new Browse.LogicalStringComparer();
            var names = new[] { "img10.jpg", "IMG2.jpg", "img1.jpg", "a.jpg" };
            // Digit runs compare as numbers, so img2 comes before img10 because 2 < 10, while an
            // ordinal compare would put img10 first because '1' < '2'; case is ignored, so IMG2
            // sits between img1 and img10.
            Assert.Equal(new[] { "a.jpg", "img1.jpg", "IMG2.jpg", "img10.jpg" }, names.OrderBy(n => n, comparer));
            Assert.Equal(0, comparer.Compare("ABC.JPG", "abc.jpg"));
            // The casts call the non-generic object overload, which must order the same way.
            Assert.True(comparer.Compare((object)"x9", (object)"x10") < 0);
        }

        [Fact]
        public void ExpandingShowsTheSubfolders()
        {
            Directory.CreateDirectory(Path.Combine(folder, "b", "inner"));
            Directory.CreateDirectory(Path.Combine(folder, "a"));
            // Unreadable calls ln to make a link to /proc/1/map_files, so this test needs a Linux
            // system.
            string unreadable = Unreadable("locked");
            TreeNode node = ExpandTo(folder);
            Assert.Equal(new[] { "a", "b", "locked" }, node.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t));
            // An unread subfolder gets the same empty placeholder child.
            Assert.Equal("", node.Nodes.Cast<TreeNode>().Single(n => n.Text == "b").Nodes[0].Text);

            // A folder that may not be listed shows 選択エラー, which the timer closes.
            bool shown = false;
            // The error box is modal, so ExpandTo below blocks until it closes. The timer ticks
            // inside the box's own message loop, every 100 ms, and closes it.
            var timer = new Timer { Interval = 100, Enabled = true };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "選択エラー");
                shown |= box != null;
                box?.Close();
            };
            TreeNode locked = ExpandTo(unreadable);
            timer.Dispose();
            Assert.True(shown);
            // The folder that could not be listed is left with no children at all, not even the
            // placeholder.
            Assert.Empty(locked.Nodes);
        }

        [Fact]
        public void SelectingAFolderListsPicturesThenMoviesByExtensionInLogicalOrder()
        {
            foreach (var name in new[] { "x.AVI", "m.MP4", "b.PNG", "img10.JPG", "c.GIF", "img2.JPG", "a.BMP" })
            {
                Make(name);
            }
            Select(folder);
            // Files group by extension in the order BMP, JPG, GIF, PNG, MP4, AVI, with logical
            // order inside a group, so img2 precedes img10; the second subitem holds the full
            // path.
            Assert.Equal(new[] { "a.BMP", "img2.JPG", "img10.JPG", "c.GIF", "b.PNG", "m.MP4", "x.AVI" }, Names);
            Assert.Equal(Path.Combine(folder, "img2.JPG"), List.Items[1].SubItems[1].Text);
        }

        [Fact]
        public void ClickingTheSelectedFolderListsItAgain()
        {
            Make("a.PNG");
            Select(folder);
            Make("b.PNG");
            // OnNodeMouseClick is protected, so it is called by reflection; the click lands on the
            // node that is already selected, and b.PNG, made after the first listing, must still
            // appear.
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Tree, new object[] { new TreeNodeMouseClickEventArgs(Tree.SelectedNode, MouseButtons.Left, 1, 0, 0) });
            Assert.Equal(new[] { "a.PNG", "b.PNG" }, Names);
        }

        [Fact]
        public void AFolderWithoutMediaListsItsSubfolders()
        {
            Make(Path.Combine("deep", "m.MP4"));
            Make(Path.Combine("deep", "inner", "p.PNG"));
            Select(folder);
            // The folder itself has no media, so files come from deep and deep/inner, still with
            // pictures before movies.
            Assert.Equal(new[] { "p.PNG", "m.MP4" }, Names);
        }

        [Fact]
        public void TheListStopsAt500Files()
        {
            string first = Make("0.BMP");
            for (int i = 1; i < 500; i++)
            {
                File.Copy(first, Path.Combine(folder, i + ".BMP"));
            }
            // With 500 pictures ahead of it, the movie falls past the cap.
            Make("z.MP4");
            Select(folder);
            Assert.Equal(500, List.Items.Count);
            Assert.DoesNotContain("z.MP4", Names);
        }

        [Fact]
        public void DownAndUpWrapAround()
        {
            string a = Make("a.PNG");
            // b.PNG is no readable picture.
            File.WriteAllText(Path.Combine(folder, "b.PNG"), "");
            string c = Make("c.PNG");
            Select(folder);
            // After Select the first file, a, is shown; Up from it wraps to c, Down from c wraps
            // to a, and the next Down reaches the empty b.PNG, shown as the error image.
            Key(Keys.Up);
            Assert.Equal(c, Shown);
            Key(Keys.Down);
            Assert.Equal(a, Shown);
            Key(Keys.Down);
            Assert.Same(Picture.ErrorImage, Picture.Image);
        }

        [Fact]
        public void EnteringTheListByKeyboardShowsTheNextFile()
        {
            Make("a.PNG");
            string b = Make("b.PNG");
            Select(folder);
            // The first file opens the viewer; once it is active, Browse is brought back and the
            // focus moves from the tree into the list, whose Enter must step to b.
            Pump(() => Form.ActiveForm == Viewer);
            Activate(browse);
            Tree.Focus();
            List.Focus();
            Assert.True(Pump(() => Shown == b));
        }
    }
}
