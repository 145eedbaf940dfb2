/*
 * Options passed to the manage dialog: what action to take, and on which kind of entry.
 */
namespace RenviRia.SharpWebBrowser {
    public enum ManageMode {
        AddNew, Edit, Manage
    }
    public enum ManageType {
        Dir,Item
    }
}
