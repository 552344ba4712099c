namespace SecondScreenLibrary
{
    /// <summary>
    /// The members a host uses to reach the window and device view models.
    /// </summary>
    public interface ISecondScreen
    {
        WindowListViewModel GetWndViewModel();

        DeviceListViewModel GetDevViewModel();
    }
}
