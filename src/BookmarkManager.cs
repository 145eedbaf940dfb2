/*
 * Keeps the browser's bookmarks and folders in memory as a map from parent id to the entries under
 * it, with -1 as the top level, and stores them in Bookmark.config under the application path. The
 * constructor loads the file. Add, Set, RemoveItem and RemoveDirectory change the map and then
 * raise BookmarkItemChanged, whose handler, registered in the constructor, recomputes each entry's
 * HasChild flag. Save writes the map back as flat XML elements carrying an id and a parent id, and
 * Load rebuilds the tree from those ids. GetMenu turns the current map into a nested ToolStrip
 * menu whose entries open the manage dialog or navigate the main control to a bookmark's URL.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using IO = System.IO;
using Text = System.Text.RegularExpressions;

namespace RenviRia.SharpWebBrowser {
    public class BookmarkManager {
        string apppath;
        /// <summary>
        /// Largest id handed out or loaded so far; Add assigns highestId + 1, and Save scans ids
        /// from 0 up to this value.
        /// </summary>
        int highestId = 0;
        internal ILangMgr lang;
        internal IMainControl main;
        /// <summary>
        /// Children of each parent id: key -1 holds the top level, and a folder's own id keys its
        /// contents. Each entry sits in the list for its ParentId.
        /// </summary>
        internal Dictionary<int, List<BookmarkItem>> bm = new Dictionary<int, List<BookmarkItem>>();
        public BookmarkManager(string path, ILangMgr language,IMainControl mainf) {
            apppath = path;
            lang = language;
            main = mainf;
            // Subscribed before Load, so every later change refreshes HasChild; Load raises no
            // event and sets HasChild itself.
            this.BookmarkItemChanged += BookmarkManager_BookmarkItemChanged;
            Load();
        }

        /// <summary>
        /// Marks any entry, folder or item, as having children when a non-empty list is keyed by
        /// its id. For example, folder 4 gets true once bm[4] holds an entry and false again after
        /// the last one is removed.
        /// </summary>
        void BookmarkManager_BookmarkItemChanged() {
            var items = GetItems().Values;
            foreach (var item in items) {
                if (!bm.ContainsKey(item.Id) || bm[item.Id].Count == 0) {
                    item.HasChild = false;
                } else {
                    item.HasChild = true;
                }
            }
        }

        /// <summary>
        /// Invoked without a null check by Add, Set, RemoveItem and RemoveDirectory; this works
        /// because the constructor always subscribes a handler first.
        /// </summary>
        public event BookmarKItemChangedEventHandler BookmarkItemChanged;

        /// <summary>
        /// Nothing is stored here: a new top-level item prefilled with the name and URL is only
        /// handed to the dialog in add mode.
        /// </summary>
        public void addBookmarkMenu_Click(string name,string url) {
            ManageDialog md = new ManageDialog(this);
            BookmarkItem item = new BookmarkItem();
            item.Name = name;
            item.Url = url;
            item.ParentId = -1;
            md.ShowDialog(ManageMode.AddNew, ManageType.Item, item);
        }

        /// <summary>
        /// Overwrites any id the caller set and creates the parent's list on first use, so any
        /// ParentId is accepted even if no folder has that id.
        /// </summary>
        public void Add(BookmarkItem item) {
            // Ids only grow: removing an entry never lowers highestId, so freed ids are not reused.
            highestId = highestId + 1;
            item.Id = highestId;
            if (!bm.ContainsKey(item.ParentId)) {
                bm.Add(item.ParentId, new List<BookmarkItem>());
            }
            bm[item.ParentId].Add(item);
            BookmarkItemChanged();
        }

        /// <summary>
        /// Adds a bookmark at the top level (-1).
        /// </summary>
        public void Add(string name, string url) {
            BookmarkItem b = new BookmarkItem();
            b.Name = name;
            b.Url = url;
            b.Type = BookmarkItemType.Item;
            b.ParentId = -1;
            Add(b);
        }

        /// <summary>
        /// Adds a top-level folder; only Dir is accepted, and BookmarkItemType.Item throws
        /// ArgumentException.
        /// </summary>
        public void Add(string name,BookmarkItemType type) {
            if (type == BookmarkItemType.Item) {
                throw new ArgumentException("type");
            }
            BookmarkItem b = new BookmarkItem();
            b.Name = name;
            b.ParentId = -1;
            b.Type = type;
            b.HasChild = false;
            this.Add(b);
        }

        /// <summary>
        /// Copies name, URL and parent from the given object onto the stored entry with the same
        /// id; the passed object itself is not stored.
        /// </summary>
        public void Set(BookmarkItem item) {
            Set(item.Id, item.Name, item.Url, item.ParentId);
        }

        /// <summary>
        /// A null or empty name or URL keeps the current value, and parent -2 keeps the current
        /// parent. An unknown id throws KeyNotFoundException. Type is never changed here.
        /// </summary>
        public void Set(int id, string newname, string url,int parent) {
            var items = GetItems();
            if (!items.ContainsKey(id)) {
                throw new KeyNotFoundException("id");
            }
            var item = items[id];
            if (!string.IsNullOrEmpty(newname)) {
                item.Name = newname;
            }
            if (!string.IsNullOrEmpty(url)) {
                item.Url = url;
            }
            // A new parent moves the entry from its old parent's list into the new one's.
            if (parent != -2) {
                bm[item.ParentId].Remove(item);
                item.ParentId = parent;
                if (!bm.ContainsKey(parent)) {
                    bm.Add(parent, new List<BookmarkItem>());
                }
                bm[parent].Add(item);
            }
            BookmarkItemChanged();
        }

        /// <summary>
        /// Deletes the first entry with this id from whichever list holds it and leaves any list
        /// keyed by that id in place. Returning right after List.Remove keeps the loop from
        /// enumerating a list it just changed. It raises no event.
        /// </summary>
        void Remove(int id) {
            foreach (var item in bm) {
                foreach (var value in item.Value) {
                    if (value.Id == id) {
                        item.Value.Remove(value);
                        return;
                    }
                }
            }
        }

        public void RemoveItem(BookmarkItem item) {
            RemoveItem(item.Id);
        }
        /// <summary>
        /// Only the entry itself is taken out; entries listed under its id stay in bm, and
        /// RemoveDirectory is the call that clears them.
        /// </summary>
        public void RemoveItem(int id) {
            Remove(id);
            BookmarkItemChanged();
        }

        public void RemoveDirectory(BookmarkItem item) {
            RemoveDirectory(item.Id);
        }
        /// <summary>
        /// Removes everything under the folder first, subfolders with their contents, then the
        /// folder's child list and the folder entry itself.
        /// </summary>
        public void RemoveDirectory(int id) {
            if (bm.ContainsKey(id)) {
                // ToArray takes a copy because each recursive call removes its child from bm[id]
                // while this loop runs. Each call also raises BookmarkItemChanged, so a folder
                // holding three items raises it four times.
                foreach (var child in bm[id].ToArray()) {
                    RemoveDirectory(child.Id);
                }
                bm.Remove(id);
            }
            Remove(id);
            BookmarkItemChanged();
        }

        /// <summary>
        /// Rebuilds the full id map on every call, so each lookup walks all entries.
        /// </summary>
        public bool IsContains(int id) {
            return GetItems().ContainsKey(id);
        }

        /// <summary>
        /// Flattens bm into an id-to-entry map; two entries with the same id would make
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        internal Dictionary<int,BookmarkItem> GetItems() {
            Dictionary<int, BookmarkItem> items = new Dictionary<int, BookmarkItem>();
            foreach (var item in bm) {
                foreach (var bk in item.Value) {
                    items.Add(bk.Id, bk);
                }
            }
            return items;
        }

        void Load() {
            // OpenOrCreate creates a missing file instead of throwing.
            IO.FileStream fs = new IO.FileStream(IO.Path.Combine(apppath, "Bookmark.config"), IO.FileMode.OpenOrCreate, IO.FileAccess.Read);
            var reader = XmlReader.Create(fs);
            try {
                // Errors from a missing or different root element are ignored; the loop below also
                // steps over a BookmarkRoot element if it meets one.
                reader.ReadStartElement("BookmarkRoot");
            } catch {
            }
            List<BookmarkItem> temp = new List<BookmarkItem>();
            // Walks the flat sequence of dir and item elements. Whitespace and other nodes are
            // stepped over, and the first end element or end of input stops the loop. A missing or
            // non-numeric ID or PID attribute makes int.Parse throw.
            while (true) {
                if (reader.NodeType == XmlNodeType.Whitespace) {
                    reader.Read();
                    continue;
                }
                if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.None) {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element) {
                    if (reader.Name == "BookmarkRoot") { 
                        reader.Read();
                        continue;
                    } else if (reader.Name == "dir") {
                        BookmarkItem dir = new BookmarkItem();
                        dir.Name = reader.GetAttribute("Name");
                        dir.Type = BookmarkItemType.Dir;
                        dir.Id = int.Parse(reader.GetAttribute("ID"));
                        dir.ParentId = int.Parse(reader.GetAttribute("PID"));
                        temp.Add(dir);
                    } else if(reader.Name == "item"){ 
                        BookmarkItem item = new BookmarkItem();
                        item.Name = reader.GetAttribute("Name");
                        item.Url = reader.GetAttribute("Url");
                        item.Type = BookmarkItemType.Item;
                        item.Id = int.Parse(reader.GetAttribute("ID"));
                        item.ParentId = int.Parse(reader.GetAttribute("PID"));
                        temp.Add(item);
                    }
                }
                reader.Read();
            }
            reader.Close();
            fs.Close();
            // The top-level list exists even when the file holds no entries.
            bm.Add(-1, new List<BookmarkItem>());
            // Files entries under their stored parent ids in file order, and raises highestId to
            // the largest loaded id so new ids continue after it; with ids 1, 5 and 3, the next
            // Add gets 6.
            foreach (var item in temp) {
                if (!bm.ContainsKey(item.ParentId)) {
                    bm.Add(item.ParentId, new List<BookmarkItem>());
                }
                bm[item.ParentId].Add(item);
                if (item.Id > highestId) {
                    highestId = item.Id;
                }
            }
            // Runs only after all entries are placed, since a folder's children may come later in
            // the file.
            foreach (var item in temp) {
                if (!bm.ContainsKey(item.Id)|| bm[item.Id].Count == 0) {
                    item.HasChild = false;
                } else {
                    item.HasChild = true;
                }
            }
        }

        public void Save() {
            // FileMode.Create truncates the existing file before the text is written.
            IO.FileStream fs = new IO.FileStream(IO.Path.Combine(apppath, "Bookmark.config"), IO.FileMode.Create, IO.FileAccess.Write);
            IO.StreamWriter writer = new IO.StreamWriter(fs, System.Text.Encoding.UTF8);
            writer.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            writer.WriteLine("<BookmarkRoot>");
            Dictionary<int, BookmarkItem> values = new Dictionary<int, BookmarkItem>();
            foreach (var item in bm) {
                foreach (var value in item.Value) {
                    values.Add(value.Id, value);
                }
            }
            // Writes entries in id order from 0 to highestId and skips ids that no longer exist.
            for (int i = 0; i <= highestId; i++) {
                BookmarkItem item;
                try {
                    item = values[i];
                } catch (KeyNotFoundException) {
                    continue;
                }
                // The XML is built by hand, so every attribute value is escaped with
                // GetXmlEscaped.
                string val = "<";
                if (item.Type == BookmarkItemType.Dir) {
                    val += "dir Name=\"";
                } else {
                    val += "item Name=\"";
                }
                val += GetXmlEscaped(item.Name);
                val += "\" Url=\"";
                // Folders keep the default empty Url, so they are written with Url="", and Load
                // reads the Url attribute only for items.
                if (!String.IsNullOrEmpty(item.Url)) {
                    val += GetXmlEscaped(item.Url);
                }
                val += String.Format("\" ID=\"{0}", item.Id);
                val += String.Format("\" PID=\"{0}\" />", item.ParentId);
                writer.WriteLine(val);
            }
            writer.Write("</BookmarkRoot>");
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Replaces &amp; first so the entities added by the later steps are not escaped again; for
        /// example, a&lt;b&amp;c becomes a&lt;b&amp;amp;c and then a&amp;lt;b&amp;amp;c. A null
        /// Name makes Regex.Replace throw ArgumentNullException.
        /// </summary>
        string GetXmlEscaped(string value) {
            string returnVal = Text.Regex.Replace(value, "&", "&amp;");
            returnVal = Text.Regex.Replace(returnVal, "\"", "&quot;");
            returnVal = Text.Regex.Replace(returnVal, "'", "&apos;");
            returnVal = Text.Regex.Replace(returnVal, "<", "&lt;");
            returnVal = Text.Regex.Replace(returnVal, ">", "&gt;");
            return returnVal;
        }

        /// <summary>
        /// Sorts entries into folders with children, empty folders and bookmarks, creates one menu
        /// item for each, then attaches each menu item to the folder menu whose ID matches its
        /// ParentID. The result starts with the manage entry and a separator and ends with a
        /// separator and a create-folder entry.
        /// </summary>
        public ToolStripItemCollection GetMenu(ToolStrip owner) {
            ToolStripItemCollection values = new ToolStripItemCollection(owner, new ToolStripItem[] { });

            ToolStripMenuItem manage = new ToolStripMenuItem();
            manage.Text = lang.Get("BookmarkManager_BookmarkManage");
            manage.Click += manage_Click;
            values.Add(manage);
            values.Add(new ToolStripSeparator());

            List<BookmarkItem> allItems = new List<BookmarkItem>();
            foreach (var item in bm) {
                foreach (var value in item.Value) {
                    allItems.Add(value);
                }
            }
            // Depends on HasChild being current, which Load and the change handler keep up to
            // date.
            List<BookmarkItem> dirsWithChildren = new List<BookmarkItem>();
            List<BookmarkItem> emptyDirs = new List<BookmarkItem>();
            List<BookmarkItem> bookmarkItems = new List<BookmarkItem>();
            foreach (var item in allItems) {
                if (item.Type == BookmarkItemType.Dir) {
                    if (item.HasChild) {
                        dirsWithChildren.Add(item);
                    }else{
                        emptyDirs.Add(item);
                    }
                } else if (item.Type == BookmarkItemType.Item) {
                    bookmarkItems.Add(item);
                }
            }

            List<DropDownItemWithID> bookmarkMenus = new List<DropDownItemWithID>();
            foreach (var item in bookmarkItems) {
                DropDownItemWithID menuItem = new DropDownItemWithID(item.Id);
                menuItem.Text = item.Name;
                menuItem.Click += bookmarkItem_Click;
                menuItem.ParentID = item.ParentId;
                bookmarkMenus.Add(menuItem);
            }

            List<DropDownItemWithID> emptyDirMenus = new List<DropDownItemWithID>();
            foreach (var item in emptyDirs) {
                DropDownItemWithID menuItem = new DropDownItemWithID(item.Id);
                menuItem.Text = item.Name;
                // An empty folder shows a disabled placeholder and a create-folder entry instead
                // of children.
                var noitem = new ToolStripMenuItem(lang.Get("strNoItem"));
                noitem.Enabled = false;
                menuItem.DropDownItems.Add(noitem);
                menuItem.DropDownItems.Add(new ToolStripSeparator());
                var createdir = new ToolStripMenuItem(lang.Get("createFolderText"));
                createdir.Click += createDir_Click;
                menuItem.DropDownItems.Add(createdir);
                menuItem.ParentID = item.ParentId;
                emptyDirMenus.Add(menuItem);
            }

            List<DropDownItemWithID> dirMenus = new List<DropDownItemWithID>();
            foreach (var item in dirsWithChildren) {
                DropDownItemWithID menuItem = new DropDownItemWithID(item.Id);
                menuItem.Text = item.Name;
                menuItem.ParentID = item.ParentId;
                dirMenus.Add(menuItem);
            }

            // Fills every folder menu, top-level or not, so nesting works at any depth. In each
            // submenu the order is bookmarks, then empty folders, then subfolders.
            foreach (var item in dirMenus) {
                foreach (var itm in bookmarkMenus) {
                    if (itm.ParentID == item.ID) {
                        item.DropDownItems.Add(itm);
                    }
                }
                foreach (var itm in emptyDirMenus) {
                    if (itm.ParentID == item.ID) {
                        item.DropDownItems.Add(itm);
                    }
                }
                foreach (var itm in dirMenus) {
                    if (itm.ParentID == item.ID) {
                        item.DropDownItems.Add(itm);
                    }
                }
                item.DropDownItems.Add(new ToolStripSeparator());
                var createdir = new ToolStripMenuItem(lang.Get("createFolderText"));
                createdir.Click += createDir_Click;
                item.DropDownItems.Add(createdir);

                // Only top-level menus go straight into the result; nested ones are reached
                // through their parent's DropDownItems. Entries whose ParentID is neither -1 nor
                // the id of a folder with children appear in no menu.
                if (item.ParentID == -1) {
                    values.Add(item);
                }
            }

            // Top-level order is folders with children, then empty folders, then bookmarks.
            foreach (var item in emptyDirMenus) {
                if (item.ParentID == -1) {
                    values.Add(item);
                }
            }
            foreach (var item in bookmarkMenus) {
                if (item.ParentID == -1) {
                    values.Add(item);
                }
            }
            // A count of 2 means only the manage entry and its separator were added, so there are
            // no top-level entries.
            if (values.Count == 2) {
                ToolStripMenuItem noitem = new ToolStripMenuItem();
                noitem.Text = lang.Get("strNoItem");
                noitem.Enabled = false;
                values.Add(noitem);
            }
            values.Add(new ToolStripSeparator());
            ToolStripMenuItem createdir2 = new ToolStripMenuItem(lang.Get("createFolderText"));
            createdir2.Click += createDir_Click;
            values.Add(createdir2);

            return values;
        }

        void manage_Click(object sender, EventArgs e) {
            ManageDialog md = new ManageDialog(this);
            md.ShowDialog(ManageMode.Manage, ManageType.Item);
        }

        /// <summary>
        /// Every create-folder entry, at any level, opens the same add-folder dialog without
        /// passing the folder it was clicked in.
        /// </summary>
        void createDir_Click(object sender, EventArgs e) {
            ManageDialog md = new ManageDialog(this);
            md.ShowDialog(ManageMode.AddNew,ManageType.Dir);
        }

        /// <summary>
        /// Looks up the clicked menu's ID among all entries and navigates the main control to the
        /// first match's URL; an id with no match does nothing.
        /// </summary>
        void bookmarkItem_Click(object sender, EventArgs e) {
            int ID = ((DropDownItemWithID)sender).ID;
            List<BookmarkItem> allItems = new List<BookmarkItem>();
            foreach (var item in bm) {
                foreach (var value in item.Value) {
                    allItems.Add(value);
                }
            }
            foreach (var item in allItems) {
                if (item.Id == ID) {
                    main.WB_Navigate(item.Url);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the module name with ".dll" replaced by a null character, the assembly version,
        /// a fixed string and the unchanged module name.
        /// </summary>
        public string[] GetVersion() {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            return new string[] { myAssembly.ManifestModule.Name.Replace(".dll", "\0"), myAssembly.GetName().Version.ToString(), "exampledev", myAssembly.ManifestModule.Name };
        }
    }

    /// <summary>
    /// Menu item carrying the entry id and parent id that GetMenu uses to nest menus and
    /// bookmarkItem_Click uses to find the entry.
    /// </summary>
    public class DropDownItemWithID : ToolStripMenuItem {
        public int ID { get; set; }
        public int ParentID { get; set; }

        public DropDownItemWithID() : base() {
        }
        public DropDownItemWithID(int Id) {
            ID = Id;
        }
    }

    /// <summary>
    /// One bookmark or folder; Id and ParentId link it into BookmarkManager.bm, and HasChild is set
    /// by the manager rather than derived here. Url defaults to an empty string.
    /// </summary>
    public class BookmarkItem {
        private bool _hasChild;
        private string _url = "";


        public BookmarkItem() {
        }
        public string Name {
            get;
            set;
        }
        public BookmarkItemType Type {
            get;
            set;
        }
        public string Url {
            get {
                return _url;
            }
            set {
                _url = value;
            }
        }
        public bool HasChild {
            get {
                return _hasChild;
            }
            set {
                _hasChild = value;
            }
        }
        public int ParentId {
            get;
            set;
        }
        public int Id {
            get;
            set;
        }
    }
    /// <summary>
    /// Takes no arguments, so a handler learns nothing about which entry changed.
    /// </summary>
    public delegate void BookmarKItemChangedEventHandler();
}
