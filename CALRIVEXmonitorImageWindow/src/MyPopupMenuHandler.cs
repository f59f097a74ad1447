namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>The action chosen on a tile's popup menu (UserView.MyPopupMenu).</summary>
    public delegate void MyPopupMenuHandler(object sender, int actionType);
}
