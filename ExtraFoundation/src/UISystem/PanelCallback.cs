namespace UISystem
{
    /// <summary>
    /// Called once a panel request has run, with the panel and the data the request carried.
    /// </summary>
    public delegate void PanelCallback(UIPanel panel, object[] datas);
}
