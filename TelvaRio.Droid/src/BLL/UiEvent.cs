/*
 * Events passed to the operator's DoTask through AssignTask. HouseKeeper itself raises NeedDomain,
 * NeedLogin, LoginSuccess, DomainConnected, CacheAuthenticated, Logout and ReactView.
 */
namespace TelvaRio.Droid.BLL
{
    public enum UiEvent
    {
        None,
        NeedLogin,
        LoginSuccess,
        NeedDomain,
        ChangeToDomain,
        DomainConnected,
        ShowPopUpMenu,
        HidePopupMenu,
        CacheAuthenticated,
        Logout,
        ReloadWebView,
        ClearWebViewCache,
        ShowQRCodeScanner,

        ReleseJobsByCode,

        ReactView,
        StartFilePickerIntent
    }
}
