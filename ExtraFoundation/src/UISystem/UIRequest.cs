/*
 * Describes one panel request held in UIManager's queue; kind, panel name and callback are fixed
 * at construction.
 */
namespace UISystem
{
    /// <summary>
    /// One request to a panel, queued by UIManager until its next frame.
    /// </summary>
    internal sealed class UIRequest
    {
        internal enum Kind
        {
            Load,
            Show,
            Hide,
            Refresh,
            Command
        }

        internal readonly Kind kind;
        internal readonly string panelName;
        internal readonly PanelCallback callback;
        internal UIRequestGroup group;
        /// <summary>
        /// Replaced in place when a later Refresh or same-group Command merges into this request.
        /// </summary>
        internal object[] datas;

        internal UIRequest(Kind kind, string panelName, UIRequestGroup group, object[] datas, PanelCallback callback)
        {
            this.kind = kind;
            this.panelName = panelName;
            this.group = group;
            this.datas = datas;
            this.callback = callback;
        }
    }
}
