namespace RenviRia.SharpWebBrowser {
    /// <summary>
    /// The host browser's window; it opens a clicked bookmark's Url.
    /// </summary>
    public interface IMainControl {
        void WB_Navigate(string url);
    }
}
