// Stand-in for the WpfPageTransitions page host (not served by any registry here): it shows one
// page at a time, in a scroll viewer that can be switched on and off.
using System.Windows.Controls;

namespace WpfPageTransitions
{
    public class PageTransition : ContentControl
    {
        private readonly ScrollViewer scrollViewer = new ScrollViewer();

        public PageTransition()
        {
            Content = scrollViewer;
            ActivateScrollViewer(true);
        }

        /// <summary>The page shown; null before the first.</summary>
        public UserControl CurrentPage { get; private set; }

        public void ShowPage(UserControl page)
        {
            CurrentPage = page;
            scrollViewer.Content = page;
        }

        public void ActivateScrollViewer(bool active)
        {
            ScrollBarVisibility visibility = active ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            scrollViewer.VerticalScrollBarVisibility = visibility;
            scrollViewer.HorizontalScrollBarVisibility = visibility;
        }
    }
}
