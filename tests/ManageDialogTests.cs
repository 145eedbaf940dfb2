/*
 * Tests ManageDialog by running it modally through TestHost.Drive and working its controls by
 * name: treeView1, tbName, tbUrl, tbLocation and button1 to button3. Tree nodes are named after
 * entry ids, so Nodes.Find with an id locates an entry's node. Since TestHost.Get echoes keys, the
 * location path and dialog defaults are compared as key text. Results are checked by clicking the
 * manager's menus, and this works while a dialog is still open.
 */
using System.Windows.Forms;
using RenviRia.SharpWebBrowser;
using Xunit;

namespace Bookmark.Tests {
    public class ManageDialogTests {
        TestHost host = new TestHost();

        static TreeView Tree(Form f) {
            return (TreeView)f.Controls["treeView1"];
        }

        static void Select(Form f, int id) {
            // The search covers all levels, and [0] throws when no node carries that id.
            Tree(f).SelectedNode = Tree(f).Nodes.Find(id.ToString(), true)[0];
        }

        static void Press(Form f, string button) {
            ((Button)f.Controls[button]).PerformClick();
        }

        [Fact]
        public void AddBookmarkDialogStoresIntoTheChosenFolder() {
            BookmarkManager mgr = host.Open();
            mgr.Add("F", BookmarkItemType.Dir);
            TestHost.Drive(() => mgr.addBookmarkMenu_Click("Page", "http://page"), f => {
                Assert.Equal("Page", f.Controls["tbName"].Text);
                Assert.Equal("http://page", f.Controls["tbUrl"].Text);
                Select(f, 1);
                // The location shows the path from the root node's text to the selected folder,
                // joined by "/".
                Assert.Equal("BookmarkManager_RootNode/F", f.Controls["tbLocation"].Text);
                Press(f, "button3");
                // The test expects button3 to add no node named 2 to the tree. The bookmark is
                // then expected under F once the dialog is left through button2.
                Assert.Empty(Tree(f).Nodes.Find("2", true));
                Press(f, "button2");
            });
            Assert.Equal("http://page", host.Click(mgr, "F", "Page"));

            TestHost.Drive(() => mgr.addBookmarkMenu_Click("Top", "http://top"), f => {
                // Selecting the root node, Nodes[0], chooses the top level as the location.
                Tree(f).SelectedNode = Tree(f).Nodes[0];
                Press(f, "button1");
            });
            Assert.Equal("http://top", host.Click(mgr, "Top"));
        }

        [Fact]
        public void CreateFolderDialogStoresAFolderUnderTheChosenOne() {
            BookmarkManager mgr = host.Open();
            mgr.Add("F", BookmarkItemType.Dir);
            ToolStripItemCollection menu = mgr.GetMenu(new ToolStrip());
            // The last menu entry is create-folder, which opens the dialog in folder mode with a
            // preset name and a disabled url box.
            TestHost.Drive(() => menu[menu.Count - 1].PerformClick(), f => {
                Assert.Equal("BookmarkManager_NewDirectory", f.Controls["tbName"].Text);
                Assert.False(f.Controls["tbUrl"].Enabled);
                Select(f, 1);
                f.Controls["tbName"].Text = "Sub";
                Press(f, "button1");
            });
            ToolStripMenuItem sub = TestHost.Item(TestHost.Item(mgr.GetMenu(new ToolStrip()), "F").DropDownItems, "Sub");
            // The new folder is empty, so its submenu shows only the placeholder.
            Assert.Equal("strNoItem", sub.DropDownItems[0].Text);
        }

        [Fact]
        public void EditDialogStoresTheChangedUrl() {
            BookmarkManager mgr = host.Open();
            mgr.Add("A", "http://a");
            BookmarkItem item = new BookmarkItem { Name = "B", Url = "http://b", Type = BookmarkItemType.Item, ParentId = -1 };
            mgr.Add(item);
            TestHost.Drive(() => new ManageDialog(mgr).ShowDialog(ManageMode.Edit, ManageType.Item, item), f => {
                // Opening in edit mode with an item preselects that item's node, here id 2.
                Assert.Equal("2", Tree(f).SelectedNode.Name);
                Assert.Equal("B", f.Controls["tbName"].Text);
                Assert.Equal("http://b", f.Controls["tbUrl"].Text);
                f.Controls["tbUrl"].Text = "http://b2";
                Press(f, "button1");
            });
            Assert.Equal("http://b2", host.Click(mgr, "B"));
        }

        [Fact]
        public void ManageDialogEditsAndRemovesEntries() {
            BookmarkManager mgr = host.Open();
            mgr.Add("A", "http://a");
            mgr.Add("B", "http://b");
            mgr.Add("C", "http://c");
            ToolStripItemCollection menu = mgr.GetMenu(new ToolStrip());
            TestHost.Drive(() => menu[0].PerformClick(), f => {
                Control name = f.Controls["tbName"];
                Select(f, 1);
                name.Text = "A2";
                Press(f, "button3");
                Assert.Equal("http://a", host.Click(mgr, "A2"));
                // After button3 the same node stays selected.
                Assert.Same(Tree(f).Nodes.Find("1", true)[0], Tree(f).SelectedNode);
                name.Text = "";
                Press(f, "button3");
                // Applying an empty name leaves the stored name as A2.
                Assert.Equal("http://a", host.Click(mgr, "A2"));

                Select(f, 1);
                name.Text = "A3";
                // The answer is queued before the step that raises the confirm box, because that
                // box is modal and Select does not return until it is answered.
                TestHost.Answer("Yes");
                Select(f, 2);
                Assert.Equal("http://a", host.Click(mgr, "A3"));
                Assert.Same(Tree(f).Nodes.Find("2", true)[0], Tree(f).SelectedNode);
                // The fields then show the newly selected entry.
                Assert.Equal("B", name.Text);
                Assert.Equal("http://b", f.Controls["tbUrl"].Text);
                Assert.Equal("BookmarkManager_RootNode/B", f.Controls["tbLocation"].Text);

                TestHost.Answer("Yes");
                // Item 3 of the node's context menu removes the entry once Yes answers the confirm
                // box.
                Tree(f).SelectedNode.ContextMenuStrip.Items[3].PerformClick();
                Assert.False(mgr.IsContains(2));
                Assert.Empty(Tree(f).Nodes.Find("2", true));
                // With the removed node gone, the selection falls back to the root node.
                Assert.Same(Tree(f).Nodes[0], Tree(f).SelectedNode);
                Select(f, 3);
                Assert.Equal("C", name.Text);

                TreeNode root = Tree(f).Nodes[0];
                Tree(f).SelectedNode = root;
                root.Collapse();
                // Item 0 of the root's context menu expands the collapsed root.
                root.ContextMenuStrip.Items[0].PerformClick();
                Assert.True(root.IsExpanded);
            });
        }
    }
}
