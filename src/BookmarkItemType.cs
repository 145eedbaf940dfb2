/*
 * Distinguishes folder entries (Dir) from bookmark entries (Item).
 */
namespace RenviRia.SharpWebBrowser {
    public enum BookmarkItemType {
        Dir, Item
    }
}
