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
                Assert.Equal("BookmarkManager_RootNode/F", f.Controls["tbLocation"].Text);
                Press(f, "button1");
            });
            Assert.Equal("http://page", host.Click(mgr, "F", "Page"));

            TestHost.Drive(() => mgr.addBookmarkMenu_Click("Top", "http://top"), f => {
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
            TestHost.Drive(() => menu[menu.Count - 1].PerformClick(), f => {
                Assert.Equal("BookmarkManager_NewDirectory", f.Controls["tbName"].Text);
                Assert.False(f.Controls["tbUrl"].Enabled);
                Select(f, 1);
                f.Controls["tbName"].Text = "Sub";
                Press(f, "button1");
            });
            ToolStripMenuItem sub = TestHost.Item(TestHost.Item(mgr.GetMenu(new ToolStrip()), "F").DropDownItems, "Sub");
            Assert.Equal("strNoItem", sub.DropDownItems[0].Text);
        }

        [Fact]
        public void EditDialogStoresTheChangedUrl() {
            BookmarkManager mgr = host.Open();
            mgr.Add("A", "http://a");
            BookmarkItem item = new BookmarkItem { Name = "B", Url = "http://b", Type = BookmarkItemType.Item, ParentId = -1 };
            mgr.Add(item);
            TestHost.Drive(() => new ManageDialog(mgr).ShowDialog(ManageMode.Edit, ManageType.Item, item), f => {
                Assert.Equal("2", Tree(f).SelectedNode.Name);
                Assert.Equal("B", f.Controls["tbName"].Text);
                Assert.Equal("http://b", f.Controls["tbUrl"].Text);
                f.Controls["tbUrl"].Text = "http://b2";
                Press(f, "button1");
            });
            Assert.Equal("http://b2", host.Click(mgr, "B"));
        }
    }
}
