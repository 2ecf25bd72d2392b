using ClassControl.Common;
using ClassControl.Provider;
using Microsoft.UI.Xaml.Controls;
using Samsung.OneUI.WinUI.Controls;
using System;
using System.Linq;

namespace ClassControl.UI.View
{
    /// <summary>
    /// BaseNetworkPages is an abstract class for managing network-dependent UI pages.
    /// It reacts to network connection status changes.
    /// </summary>
    abstract class BaseNetworkPages : Page
    {
        /// <summary>
        /// Constructor. Subscribes to network connection status changes.
        /// </summary>
        protected BaseNetworkPages()
        {
            ServiceProvider.NetworkControlService.ConnectionStatusChanged += onNetworkConnectionChange;
        }

        /// <summary>
        /// Event handler for network connection status changes.
        /// Updates UI or shows dialog based on the current network state.
        /// </summary>
        private void onNetworkConnectionChange(object sender, EventArgs e)
        {
            if (ServiceProvider.NetworkControlService.IsConnected)
            {
                Logger.I($"[{this.Parent?.ToString()}] internet connected!! ");
                UpdateUI();
            }
            else
            {
                Logger.I($"[LoginWithSA] internet disconnected!");
                ShowNetworkErrorDialog();
            }
        }

        /// <summary>
        /// Abstract method to update UI when network is connected.
        /// Must be implemented by derived classes.
        /// </summary>
        public abstract void UpdateUI();

        /// <summary>
        /// Shows the network error dialog when disconnected.
        /// Does nothing by default; derived classes may override it.
        /// </summary>
        public virtual async void ShowNetworkErrorDialog()
        {
        }

        /// <summary>
        /// Abstract method to handle dialog result (Retry, Settings, Exit).
        /// Must be implemented by derived classes.
        /// </summary>
        /// <param name="result">The user's dialog choice.</param>
        public abstract void OnDialogResult(OneUIContentDialogResult result);

        /// <summary>
        /// Base page disposal. 
        /// Unsubscribes from network connection status changes.
        /// </summary>
        protected void BaseDispose()
        {
            ServiceProvider.NetworkControlService.ConnectionStatusChanged -= onNetworkConnectionChange;
        }
    }
}
