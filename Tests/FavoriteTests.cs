/*
 * Drives the favourites control through its named child controls to check adding, editing,
 * removing, new folders, drag-and-drop moves, closing and the favorites.db round trip. Each test
 * starts with no database file and with the Console registry key present. It hosts a control
 * through Host, then sets text, selects nodes or presses buttons, and asserts on the tree, the
 * file and IsModified. Modal dialogs are answered from a Timer started before the click that opens
 * them. Drags are simulated by writing private fields and invoking Control's protected drag
 * handlers by reflection. The tests run one at a time because they share one file path and one
 * registry key.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using FundsDetail;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so the constructor and Dispose bracket each
    /// test, and form and ctrl belong to that test alone.
    /// </summary>
    public class FavoriteTests : IDisposable
    {
        // The control's own path; MONO_IOMAP=all maps the backslash.
        static string DbPath { get { return Application.StartupPath + "\\favorites.db"; } }
        Form form;
        CtrlFavorite ctrl;
        /// <summary>
        /// Set by AddFolder's timer to the name the NewFolder dialog offered before the timer
        /// overwrote it. It stays null if no dialog appeared.
        /// </summary>
        string dialogDefaultName;

        public FavoriteTests()
        {
            // The example's stand-in for Windows, where HKCU\Console always exists.
            Registry.CurrentUser.CreateSubKey("Console").Close();
            // File.Delete does nothing when the file is absent, so a test has no favourites unless
            // it calls SaveFile.
            File.Delete(DbPath);
        }

        public void Dispose()
        {
            if (form != null) form.Dispose();
            // Removes whatever the test or the control wrote, so the next test starts from an
            // empty file state.
            File.Delete(DbPath);
        }

        /// <summary>
        /// Calling Host again with a new control is how a test reloads from favorites.db after the
        /// previous control has saved.
        /// </summary>
        void Host(CtrlFavorite control)
        {
            if (form != null) form.Dispose();
            ctrl = control;
            form = new Form();
            // Sizes the form to the control so all of its parts lie inside the client area.
            form.ClientSize = ctrl.Size;
            form.Controls.Add(ctrl);
            form.Show();
            // Pumps the messages queued by showing the form, so their handlers have run before the
            // test inspects the tree.
            Application.DoEvents();
        }

        /// <summary>
        /// Searches all nested children. An unknown name throws IndexOutOfRangeException from [0],
        /// and a control of another type throws InvalidCastException.
        /// </summary>
        T Part<T>(string name) where T : Control { return (T)ctrl.Controls.Find(name, true)[0]; }
        TextBox NameBox { get { return Part<TextBox>("tbxName"); } }
        TextBox Address { get { return Part<TextBox>("tbxAddress"); } }
        TreeView Tree { get { return Part<TreeView>("tvFavo"); } }
        /// <summary>
        /// The tests expect a single top-level node, with every folder and link below it.
        /// </summary>
        TreeNode Root { get { return Tree.Nodes[0]; } }
        void Click(string button) { Part<Button>(button).PerformClick(); }

        // Read through a new key each time: Mono's open keys don't see what another key wrote.
        static object ConIme
        {
            // GetValue returns null while LoadConIme is absent. Disposing the key through using
            // keeps each read independent.
            get { using (RegistryKey console = Registry.CurrentUser.OpenSubKey("Console")) return console.GetValue("LoadConIme"); }
        }

        // favorites.db: the folder 新闻 holding 新浪, and the top-level link 百度.
        static void SaveFile()
        {
            ASite link = new ASite { siteName = "新浪", siteURL = "http://sina.com.cn", IsNonFolder = true };
            // The folder leaves IsNonFolder unset and carries SubItems instead. It is expected to
            // load as Root.Nodes[0] with one child, and 百度 as Root.Nodes[1].
            ASite folder = new ASite { siteName = "新闻", SubItems = new[] { link } };
            ASite top = new ASite { siteName = "百度", siteURL = "http://baidu.com", IsNonFolder = true };
            // Written straight through WebSite without any control, so a test can seed the file
            // before Host loads it.
            new WebSite { ASite = new[] { folder, top } }.SaveXML(DbPath);
        }

        void Submit(string name, string address)
        {
            NameBox.Text = name;
            Address.Text = address;
            Click("btnSubmit");
        }

        // Presses 新建组... and answers the NewFolder dialog as a person would, typing the name and
        // pressing 确定 or 取消.
        void AddFolder(string name, bool ok)
        {
            // Click blocks in the dialog's modal loop until the dialog closes, so the answer has
            // to come from this timer, which that loop keeps ticking every 50 ms.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                NewFolder dialog = Application.OpenForms.OfType<NewFolder>().FirstOrDefault();
                if (dialog == null) return;
                // Ticks before the dialog exists return early. Disposing on the first hit stops
                // later ticks from answering a second dialog.
                timer.Dispose();
                dialogDefaultName = dialog.FoldName;
                dialog.FoldName = name;
                ((Button)dialog.Controls.Find(ok ? "btnSave" : "btnCancel", true)[0]).PerformClick();
            };
            // Started before the click, because the click does not return while the dialog is
            // open.
            timer.Start();
            Click("btnNewFolder");
        }

        // Does what ItemDrag does before DoDragDrop, which waits for a real mouse button.
        void StartDrag(TreeNode link)
        {
            Tree.SelectedNode = link;
            // dltNode receives the dragged node itself and moveNode a Clone of it. If a field is
            // renamed, GetField returns null and SetValue throws.
            typeof(CtrlFavorite).GetField("dltNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ctrl, link);
            typeof(CtrlFavorite).GetField("moveNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ctrl, link.Clone());
        }

        /// <summary>
        /// Invokes Control's protected OnDragOver, OnDragDrop or OnDragLeave on the tree. With a
        /// target node, the point is 2 pixels in and halfway down: a node at (20, 18) that is 16
        /// high gives client point (22, 26) before PointToScreen. With null, only OnDragLeave
        /// accepts EventArgs.Empty.
        /// </summary>
        void RaiseDrag(string handler, TreeNode over)
        {
            object args = EventArgs.Empty;
            if (over != null)
            {
                Point pt = Tree.PointToScreen(new Point(over.Bounds.X + 2, over.Bounds.Y + over.Bounds.Height / 2));
                // No data object is attached, so the drop depends on the fields StartDrag wrote.
                // The allowed effect is All and the current effect is None.
                args = new DragEventArgs(null, 0, pt.X, pt.Y, DragDropEffects.All, DragDropEffects.None);
            }
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Tree, new[] { args });
        }

        void Drop(TreeNode link, TreeNode onto)
        {
            StartDrag(link);
            RaiseDrag("OnDragOver", onto);
            // Over then drop, with no leave in between, which is the order a completed drag
            // raises.
            RaiseDrag("OnDragDrop", onto);
        }

        [Fact]
        public void AddSiteGoesUnderRootAndIsSavedAtOnce()
        {
            Host(new CtrlFavorite(true));
            // Add mode hides btnSave and btnDlt, leaving only submission.
            Assert.False(Part<Button>("btnSave").Visible);
            Assert.False(Part<Button>("btnDlt").Visible);
            Submit("新浪", "http://sina.com.cn");

            Assert.Equal("新浪", Root.Nodes[0].Text);
            Assert.Equal("http://sina.com.cn", Root.Nodes[0].Tag);
            // The file already holds the link, with no close or save step in between.
            Assert.Equal("http://sina.com.cn", WebSite.LoadXML(DbPath).ASite[0].siteURL);
            Assert.Equal("此处输入网站名称", NameBox.Text);
            Assert.Equal("http://", Address.Text);
            Assert.False(Part<Button>("btnSubmit").Enabled);
            Address.Text = "http://www.sina.com.cn";
            Assert.True(Part<Button>("btnSubmit").Enabled);
        }

        [Fact]
        public void AddSiteGoesIntoSelectedFolderButBesideSelectedLink()
        {
            SaveFile();
            Host(new CtrlFavorite(true));
            TreeNode folder = Root.Nodes[0];
            Tree.SelectedNode = folder;
            Submit("网易", "http://163.com");
            // A selected folder receives the new link as its last child.
            Assert.Equal("网易", folder.LastNode.Text);

            Tree.SelectedNode = folder.Nodes[0];
            Submit("搜狐", "http://sohu.com");
            // A selected link sends the new link to the end of the root, not into the link's
            // folder, so 新闻 keeps two children: 新浪 and 网易.
            Assert.Equal("搜狐", Root.LastNode.Text);
            Assert.Equal(2, folder.Nodes.Count);
        }

        [Fact]
        public void LoadFillsTreeFromFile()
        {
            Host(new CtrlFavorite());
            // With no file, the root has no children.
            Assert.Empty(Root.Nodes);

            SaveFile();
            Host(new CtrlFavorite(true));
            // Expected images: index 0 for links, 1 for folders and 2 for the root. Folders carry
            // a null Tag, and links carry their address in Tag.
            Assert.Equal(3, Tree.ImageList.Images.Count);
            Assert.Equal(2, Root.ImageIndex);
            TreeNode folder = Root.Nodes[0];
            Assert.Equal("新闻", folder.Text);
            Assert.Equal(1, folder.ImageIndex);
            Assert.Null(folder.Tag);
            Assert.Equal(0, folder.Nodes[0].ImageIndex);
            Assert.Equal("http://sina.com.cn", folder.Nodes[0].Tag);
            Assert.Equal("百度", Root.Nodes[1].Text);
            Assert.Equal("http://baidu.com", Root.Nodes[1].Tag);
        }

        [Fact]
        public void EditLinkWritesNameAndAddress()
        {
            SaveFile();
            Host(new CtrlFavorite());
            TreeNode link = Root.Nodes[1];
            Tree.SelectedNode = link;
            Assert.Equal("百度", NameBox.Text);
            Assert.Equal("http://baidu.com", Address.Text);
            // btnSave starts disabled while the boxes still match the selected node.
            Assert.False(Part<Button>("btnSave").Enabled);

            NameBox.Text = "百度一下";
            Address.Text = "http://www.baidu.com";
            Click("btnSave");
            Assert.Equal("百度一下", link.Text);
            Assert.Equal("http://www.baidu.com", link.Tag);
            Assert.True(ctrl.IsModified);
        }

        [Fact]
        public void FolderShowsOnlyItsNameAndRootEnablesNothing()
        {
            SaveFile();
            Host(new CtrlFavorite());
            TreeNode folder = Root.Nodes[0];
            Tree.SelectedNode = folder;
            Assert.Equal("新闻", NameBox.Text);
            // A folder hides the address box, and renaming it leaves Tag null.
            Assert.False(Address.Visible);
            Assert.True(Part<Button>("btnDlt").Enabled);
            NameBox.Text = "要闻";
            Click("btnSave");
            Assert.Equal("要闻", folder.Text);
            Assert.Null(folder.Tag);

            // Selecting the root disables saving, deleting and the name box.
            Tree.SelectedNode = Root;
            Assert.False(Part<Button>("btnSave").Enabled);
            Assert.False(Part<Button>("btnDlt").Enabled);
            Assert.False(NameBox.Enabled);
        }

        [Fact]
        public void RemoveDeletesSelectedNode()
        {
            SaveFile();
            Host(new CtrlFavorite());
            Tree.SelectedNode = Root.Nodes[0];
            Click("btnDlt");
            // The removed folder's child 新浪 goes with it, leaving only 百度.
            Assert.Single(Root.Nodes);
            Assert.Equal("百度", Root.Nodes[0].Text);
            Assert.True(ctrl.IsModified);
        }

        [Fact]
        public void NewFolderAddsNamedFolderUnderRootUnlessCancelled()
        {
            Host(new CtrlFavorite());
            // Cancelling the dialog adds nothing.
            AddFolder("工作", false);
            Assert.Empty(Root.Nodes);

            AddFolder("工作", true);
            // The dialog offers 新分组 by default, and the confirmed name replaces it.
            Assert.Equal("新分组", dialogDefaultName);
            Assert.Equal("工作", Root.Nodes[0].Text);
            Assert.Equal(1, Root.Nodes[0].ImageIndex);
            Assert.Null(Root.Nodes[0].Tag);
        }

        [Fact]
        public void DragLinkOntoFolderMovesItInsideAndShadesTarget()
        {
            SaveFile();
            Host(new CtrlFavorite());
            TreeNode folder = Root.Nodes[0];
            StartDrag(Root.Nodes[1]);
            RaiseDrag("OnDragOver", folder);
            // The target is shaded LightGray while dragged over. A leave or a drop returns it to
            // White.
            Assert.Equal(Color.LightGray, folder.BackColor);
            RaiseDrag("OnDragLeave", null);
            Assert.Equal(Color.White, folder.BackColor);

            RaiseDrag("OnDragOver", folder);
            RaiseDrag("OnDragDrop", folder);
            Assert.Equal(Color.White, folder.BackColor);
            Assert.Single(Root.Nodes);
            // A link dropped on a folder becomes that folder's last child and keeps its address in
            // Tag.
            Assert.Equal("百度", folder.LastNode.Text);
            Assert.Equal("http://baidu.com", folder.LastNode.Tag);
            Assert.True(ctrl.IsModified);
        }

        [Fact]
        public void DragLinkOntoLinkMovesItToThatLinksParent()
        {
            SaveFile();
            Host(new CtrlFavorite());
            TreeNode folder = Root.Nodes[0];
            // Dropping on a link moves the dragged link to the end of that link's parent, here the
            // root.
            Drop(folder.Nodes[0], Root.Nodes[1]);
            Assert.Empty(folder.Nodes);
            Assert.Equal("新浪", Root.LastNode.Text);

            Drop(Root.LastNode, folder);
            // Moving 新浪 back into 新闻 and then dropping it on the root node itself also puts it
            // last under the root.
            Drop(folder.Nodes[0], Root);
            Assert.Empty(folder.Nodes);
            Assert.Equal("新浪", Root.LastNode.Text);
        }

        [Fact]
        public void CloseSavesChangesInOrganiseMode()
        {
            Host(new CtrlFavorite());
            AddFolder("工作", true);
            // In organise mode with a change, btnCancel writes favorites.db and closes the hosting
            // form, so the next Host reads 工作 back.
            Click("btnCancel");
            Assert.True(form.IsDisposed);

            // A folder saved without links loads back as a folder.
            Host(new CtrlFavorite());
            Assert.Equal("工作", Root.Nodes[0].Text);
            Assert.Equal(1, Root.Nodes[0].ImageIndex);
            Assert.Empty(Root.Nodes[0].Nodes);
        }

        [Fact]
        public void CloseSavesNothingUnchangedOrInAddMode()
        {
            Host(new CtrlFavorite());
            Click("btnCancel");
            Assert.True(form.IsDisposed);
            // With nothing changed, no file is written at all.
            Assert.False(File.Exists(DbPath));

            Host(new CtrlFavorite(true));
            // In add mode, even a new folder is not saved on close.
            AddFolder("工作", true);
            Click("btnCancel");
            Assert.True(form.IsDisposed);
            Assert.False(File.Exists(DbPath));
        }

        [Fact]
        public void SaveAndLoadRoundTripAndRestoreConIme()
        {
            // DeleteValue with false does not throw when the value is already missing, so the
            // check starts from an absent setting.
            using (RegistryKey console = Registry.CurrentUser.OpenSubKey("Console", true))
                console.DeleteValue("LoadConIme", false);
            SaveFile();
            // Both SaveXML and LoadXML are expected to leave LoadConIme at 1.
            Assert.Equal(1, ConIme);

            WebSite site = WebSite.LoadXML(DbPath);
            Assert.Equal(1, ConIme);
            Assert.Equal("新闻", site.ASite[0].siteName);
            // A folder loads back with IsNonFolder false and its link nested in SubItems.
            Assert.False(site.ASite[0].IsNonFolder);
            Assert.Equal("http://sina.com.cn", site.ASite[0].SubItems[0].siteURL);
            Assert.True(site.ASite[1].IsNonFolder);
            Assert.Equal("http://baidu.com", site.ASite[1].siteURL);

            // Any setting other than 1 or 0 is left as it is.
            using (RegistryKey console = Registry.CurrentUser.OpenSubKey("Console", true))
                console.SetValue("LoadConIme", 5);
            WebSite.LoadXML(DbPath);
            Assert.Equal(5, ConIme);
        }
    }
}
