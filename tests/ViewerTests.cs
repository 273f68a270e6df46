/*
 * Tests of what the viewer shows as Browse hands it files: pictures and the folder label, a new
 * viewer after the user closes one, movie playback and seeking, click selection, folders without
 * media and arrow keys sent from the viewer. They run in UiTest's shown Browse and temp folder,
 * and read the viewer's private player by reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LibVLCSharp.Shared;
using Xunit;

namespace vrviewer.Tests
{
    public class ViewerTests : UiTest
    {
        [Fact]
        public void APictureIsShownAndTheLabelKeepsTheFolder()
        {
            string a = Make("a.PNG");
            string b = Make("b.PNG");
            Select(folder);
            Assert.Equal(a, Shown);
            Assert.Equal(folder, Label);
            Key(Keys.Down);
            Assert.Equal(b, Shown);
            Assert.Equal(folder, Label);
            // A viewer that the user closed is made again for the next file.
            Viewer closed = Viewer;
            closed.Close();
            Key(Keys.Down);
            Assert.NotSame(closed, Viewer);
            Assert.Equal(a, Shown);
        }

        [Fact]
        public void AMoviePlaysAndRightAndLeftSeekIt()
        {
            Make("CLIP.MP4");
            Select(folder);
            var player = (MediaPlayer)Field(Viewer, "mediaPlayer");
            // Pump waits up to five seconds for playback to start and report a time.
            Assert.True(Pump(() => player.IsPlaying && player.Time >= 0));
            Key(Keys.Right);
            // Right adds 10000 ms through SeekForward; Left then subtracts 10000 with a floor at
            // 0, so from 10500 the time drops to 500, below 5000.
            Assert.True(Pump(() => player.Time >= 9000), "forward: " + player.Time);
            Key(Keys.Left);
            Assert.True(Pump(() => player.Time < 5000), "back: " + player.Time);
        }

        [Fact]
        public void AClickOnAListItemShowsThatFile()
        {
            Make("a.PNG");
            Make("b.PNG");
            string c = Make("c.PNG");
            Select(folder);
            // A click shows the selected item, so item 2, c.PNG, is selected before OnClick is
            // raised.
            List.Items[2].Selected = true;
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(List, new object[] { EventArgs.Empty });
            Assert.Equal(c, Shown);
        }

        [Fact]
        public void AFolderWithoutMediaOnlyChangesTheLabel()
        {
            string a = Make(Path.Combine("pictures", "a.PNG"));
            string empty = Path.Combine(folder, "empty");
            Directory.CreateDirectory(empty);
            string above = Path.GetDirectoryName(Unreadable(Path.Combine("above", "locked")));
            Select(Path.Combine(folder, "pictures"));
            Select(empty);
            Assert.Empty(List.Items);
            Assert.Equal(empty, Label);
            // The empty folder leaves the list empty and the picture from pictures on screen; only
            // the label moves.
            Assert.Equal(a, Shown);

            // A folder below that may not be listed stops the subfolder search; the label still changes.
            Select(above);
            // The folder above holds only the unreadable link.
            Assert.Equal(above, Label);
        }

        [Fact]
        public void AnArrowKeyInTheViewerMovesTheList()
        {
            Make("a.PNG");
            string b = Make("b.PNG");
            // The list has the focus before it fills, so entering it sends no Down.
            List.Focus();
            Select(folder);
            Activate(Viewer);
            // SendKeys goes to the active viewer, where KeyPreview catches Down and passes it to
            // Browse, which moves from a to b.
            SendKeys.Send("{DOWN}");
            Assert.True(Pump(() => Shown == b));
        }
    }
}
