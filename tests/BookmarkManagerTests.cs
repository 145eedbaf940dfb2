/*
 * Tests BookmarkManager against a TestHost that echoes text keys, so the menu texts compared here
 * are keys rather than translations. xUnit creates a new instance for each test, which gives every
 * test a fresh random temp folder. Bookmarks are checked by clicking a path of menu texts and
 * reading the url the host was asked to open. Ids are handed out from 1 in the order entries are
 * added, and ParentId -1 places an entry at the top level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RenviRia.SharpWebBrowser;
using Xunit;

namespace Bookmark.Tests {
    public class BookmarkManagerTests {
        TestHost host = new TestHost();

        [Fact]
        public void BookmarksLastAcrossRuns() {
            BookmarkManager mgr = host.Open();
            // A fresh folder starts with no entries, so id 1 is not present.
            Assert.False(mgr.IsContains(1));
            mgr.Add("F", BookmarkItemType.Dir);
            // The ampersand, quotes and angle brackets check that a save and reload keep names and
            // urls intact. ParentId 1 is folder F, the first id.
            mgr.Add(new BookmarkItem { Name = "A & \"B\" <C>", Url = "http://a/?x=1&y=\"<2>\"", Type = BookmarkItemType.Item, ParentId = 1 });
            mgr.Add("Top", "http://top");
            mgr.Save();
            string saved = host.Config;

            // A second manager on the same folder reads what the first one saved.
            BookmarkManager again = host.Open();
            Assert.Equal("http://a/?x=1&y=\"<2>\"", host.Click(again, "F", "A & \"B\" <C>"));
            Assert.Equal("http://top", host.Click(again, "Top"));
            again.Save();
            // Saving the loaded bookmarks unchanged must reproduce the file text exactly.
            Assert.Equal(saved, host.Config);
            BookmarkItem added = new BookmarkItem { Name = "New", Type = BookmarkItemType.Item, ParentId = -1 };
            again.Add(added);
            // Ids continue after the loaded ones: three entries came back, so the next gets 4.
            Assert.Equal(4, added.Id);
        }

        [Fact]
        public void AddsBookmarksAndFolders() {
            BookmarkManager mgr = host.Open();
            mgr.Add("Top", "http://top");
            mgr.Add("F", BookmarkItemType.Dir);
            // ParentId 2 is folder F, because Top took id 1.
            mgr.Add(new BookmarkItem { Name = "In", Url = "http://in", Type = BookmarkItemType.Item, ParentId = 2 });
            // The two-argument overload with a type rejects Item. The check on id 4 below confirms
            // the rejected call stored nothing.
            Assert.Throws<ArgumentException>(() => mgr.Add("X", BookmarkItemType.Item));

            Assert.Equal("http://top", host.Click(mgr, "Top"));
            Assert.Equal("http://in", host.Click(mgr, "F", "In"));
            Assert.False(mgr.IsContains(4));
        }

        [Fact]
        public void MenuListsEntriesAndNavigates() {
            BookmarkManager mgr = host.Open();
            ToolStripItemCollection menu = mgr.GetMenu(new ToolStrip());
            // An empty manager's menu holds the manage entry, a separator, a disabled placeholder,
            // a separator and the create-folder entry, and a separator's text is empty.
            Assert.Equal(new[] { "BookmarkManager_BookmarkManage", "", "strNoItem", "", "createFolderText" }, TestHost.Texts(menu));
            Assert.IsType<ToolStripSeparator>(menu[1]);
            Assert.False(menu[2].Enabled);

            mgr.Add("F", BookmarkItemType.Dir);
            mgr.Add("Empty", BookmarkItemType.Dir);
            mgr.Add(new BookmarkItem { Name = "In", Url = "http://in", Type = BookmarkItemType.Item, ParentId = 1 });
            mgr.Add("Top", "http://top");
            menu = mgr.GetMenu(new ToolStrip());
            // Top-level entries take the placeholder's spot between the two separators.
            Assert.Equal(new[] { "BookmarkManager_BookmarkManage", "", "F", "Empty", "Top", "", "createFolderText" }, TestHost.Texts(menu));
            // A folder's submenu lists its contents, a separator and create-folder, but no manage
            // entry.
            Assert.Equal(new[] { "In", "", "createFolderText" }, TestHost.Texts(TestHost.Item(menu, "F").DropDownItems));
            ToolStripItem placeholder = TestHost.Item(menu, "Empty").DropDownItems[0];
            Assert.Equal("strNoItem", placeholder.Text);
            Assert.False(placeholder.Enabled);
            Assert.Equal("http://top", host.Click(mgr, "Top"));
            Assert.Equal("http://in", host.Click(mgr, "F", "In"));
        }

        [Fact]
        public void SetEditsAndMovesEntries() {
            BookmarkManager mgr = host.Open();
            mgr.Add("F", BookmarkItemType.Dir);
            mgr.Add("A", "http://a");
            // A parent of -2 keeps the current parent, so B stays at the top level.
            mgr.Set(2, "B", "http://b", -2);
            // An empty name and a null url leave the previous name and url in place.
            mgr.Set(2, "", null, -2);
            Assert.Equal("http://b", host.Click(mgr, "B"));

            // A null name and an empty url are likewise kept, while parent 1 moves B into folder
            // F.
            mgr.Set(2, null, "", 1);
            Assert.DoesNotContain("B", TestHost.Texts(mgr.GetMenu(new ToolStrip())));
            Assert.Equal("http://b", host.Click(mgr, "F", "B"));
            Assert.Throws<KeyNotFoundException>(() => mgr.Set(9, "X", "http://x", -2));
        }

        [Fact]
        public void RemovesBookmarksAndFoldersWithAllTheyHold() {
            BookmarkManager mgr = host.Open();
            mgr.Add("A", "http://a");
            mgr.Add("F", BookmarkItemType.Dir);
            mgr.Add(new BookmarkItem { Name = "Sub", Type = BookmarkItemType.Dir, ParentId = 2 });
            mgr.Add(new BookmarkItem { Name = "Deep", Url = "http://deep", Type = BookmarkItemType.Item, ParentId = 3 });
            mgr.RemoveItem(1);
            Assert.False(mgr.IsContains(1));
            // Removing F also removes Sub (3) and Deep (4), which is nested two levels down.
            mgr.RemoveDirectory(2);
            Assert.False(mgr.IsContains(2) || mgr.IsContains(3) || mgr.IsContains(4));
            Assert.Equal(new[] { "BookmarkManager_BookmarkManage", "", "strNoItem", "", "createFolderText" }, TestHost.Texts(mgr.GetMenu(new ToolStrip())));
            mgr.Save();
            // With every entry removed, the saved config holds no "ID=" text.
            Assert.DoesNotContain("ID=", host.Config);
        }

        [Fact]
        public void GetVersionNamesTheModule() {
            string[] version = host.Open().GetVersion();
            // The module name carries a trailing NUL character.
            Assert.Equal("Bookmark\0", version[0]);
            Assert.Equal(typeof(BookmarkManager).Assembly.GetName().Version.ToString(), version[1]);
            Assert.Equal("Bookmark.dll", version[3]);
        }
    }
}
