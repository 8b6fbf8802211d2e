namespace Talmevio.Contracts.ViewModels
{
    /// <summary>
    /// Base of the view models a page gets back, with the error to show, if any.
    /// </summary>
    public class ViewModelBase
    {
        public string ErrorMessage { get; set; }
    }
}
