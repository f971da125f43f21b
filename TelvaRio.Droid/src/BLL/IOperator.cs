using TelvaRio.Droid.BLL;

namespace TelvaRio.Droid.BLL
{
    /// <summary>
    /// UI side driven by HouseKeeper; calls may arrive from background threads.
    /// </summary>
    public interface IOperator
    {
        void DoTask(UiEvent e);

        void HideMessageDialog();

        void HideOverlay();

        /// <summary>
        /// Start to inject js to current web view.
        /// </summary>
        /// <param name="jsType"></param>
        void InjectJs(JsType jsType);

        /// <summary>
        /// Do something with url
        /// </summary>
        /// <param name="url"></param>
        void RenderWebView(string url);

        /// <summary>
        /// When Internet status changed
        /// </summary>
        /// <param name="onOrOff"></param>
        void HandleInternetStatusChange(bool onOrOff);

        /// <summary>
        /// Show message in message box
        /// </summary>
        void ShowMessageDialog(string title, string message, MessageButton defaultButton, MessageButton secondButton);

        void ShowMessageDialogWithDefaultButton(string title, string message);

        void ShowMessageDialogWithoutButton(string title, string message);

        /// <summary>
        /// HouseKeeper calls this again on upload progress to update the title of an overlay
        /// already shown.
        /// </summary>
        void ShowOverLayer(string title, bool solidBg = false, bool cancelButtonVisible = false);
    }
}
