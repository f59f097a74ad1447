namespace CALRIVEX.monitor.ImageWindow
{
    /// <summary>The play status read once the confirmation timer ends (UserView.MyPlayStatusConfirm).</summary>
    public delegate void MyPlayStatusConfirmHandler(object sender, int state);
}
