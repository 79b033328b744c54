namespace UISystem
{
    /// <summary>
    /// Names a kind of command. A command queued for a panel merges with a later one of the same
    /// group name, so only the newest data reaches the panel. There is no conversion from string,
    /// which keeps a string first data item from binding to the group overload.
    /// </summary>
    public sealed class UIRequestGroup
    {
        /// <summary>
        /// A group of its own each time, so the command never merges.
        /// </summary>
        public static UIRequestGroup Unique
        {
            get { return new UIRequestGroup(null); }
        }

        private readonly string name;

        public UIRequestGroup(string name)
        {
            this.name = name;
        }

        internal bool Merges(UIRequestGroup other)
        {
            return name != null && other != null && other.name == name;
        }
    }
}
