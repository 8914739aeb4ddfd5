using System;
using System.Collections.Generic;
using Windows.Phone.UI.Input;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace HowOld.Common
{
    /// <summary>
    /// Raises LoadState and SaveState for its page, and while the page is shown, lets the hardware
    /// back button go back a page.
    /// </summary>
    public class NavigationHelper
    {
        private readonly Page page;

        public NavigationHelper(Page page)
        {
            this.page = page;
        }

        public event EventHandler<LoadStateEventArgs> LoadState;
        public event EventHandler<SaveStateEventArgs> SaveState;

        public void GoBack()
        {
            if (this.page.Frame != null && this.page.Frame.CanGoBack)
            {
                this.page.Frame.GoBack();
            }
        }

        public void OnNavigatedTo(NavigationEventArgs e)
        {
            HardwareButtons.BackPressed += HardwareButtons_BackPressed;
            LoadState?.Invoke(this, new LoadStateEventArgs());
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            HardwareButtons.BackPressed -= HardwareButtons_BackPressed;
            SaveState?.Invoke(this, new SaveStateEventArgs());
        }

        private void HardwareButtons_BackPressed(object sender, BackPressedEventArgs e)
        {
            // Not handled on the first page, so the phone leaves the app there.
            if (this.page.Frame != null && this.page.Frame.CanGoBack)
            {
                e.Handled = true;
                GoBack();
            }
        }
    }

    public class LoadStateEventArgs : EventArgs
    {
    }

    public class SaveStateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A page's view model: values by name.
    /// </summary>
    public class ObservableDictionary : Dictionary<string, object>
    {
    }
}
