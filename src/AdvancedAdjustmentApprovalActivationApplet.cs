/*
 * Specializes the shared approval-activation applet for adjustments. It only sets a tab title and
 * a page URL. Group and scheme loading, validation and closing all come from the base applet.
 */
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Utility;

namespace Welririx.Billing
{
    public class AdvancedAdjustmentApprovalActivationApplet : AdvancedApprovalActivationBaseApplet
    {

        const string _advancedAdjustmentActivationPage = "AdvancedApprovalActivation.aspx";
       

        protected override string PageUrl
        {
            // The result is PagePath plus the file name, so PagePath "X" gives
            // "X/AdvancedApprovalActivation.aspx", the same page the refund applet loads.
            get { return PagePath + "/" + _advancedAdjustmentActivationPage; }
        }

        public AdvancedAdjustmentApprovalActivationApplet()
            : base()
        {
            // The base InitialLoad reads this value to set the view's tab title.
            Title = "Advanced Adjustment Approval Activation";
        }
    }
}
