using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    /// <summary>
    /// Web Forms page that hosts the approval scheme search popup.
    /// </summary>
    public class ApprovalSchemePopup : Page
    {
        protected NavigationBar nbApprovalSchemePopup;
    }
}
