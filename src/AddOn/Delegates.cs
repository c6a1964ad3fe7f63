namespace PelviMex.AddOn
{
    /// <summary>
    /// Raised by an action item when its status changes. The add-on is the one whose status
    /// changed; proxies hand on the proxy of its adapter instead of the raw add-on.
    /// </summary>
    public delegate void ActionItemStatusChangedEventHandler(ITypeProvider addOn, ActionItemStatus status);

    /// <summary>
    /// Raised by an ignoreable add-on when the user ignores it or takes the ignore back.
    /// </summary>
    public delegate void IsIgnoredChangedEventHandler(ITypeProvider addOn, bool isIgnored);

    /// <summary>
    /// Raised when the ignored (dismissed) state behind an add-on information changes. It carries
    /// no value: listeners read IsIgnored again.
    /// </summary>
    public delegate void AddOnInformationIsIgnoredChanged();
}
