namespace RenviRia.SharpWebBrowser {
    /// <summary>
    /// Looks up the text shown for a key; the host hands it in.
    /// </summary>
    public interface ILangMgr {
        string Get(string key);
    }
}
