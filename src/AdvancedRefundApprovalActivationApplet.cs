/*
 * Refund variant of the approval-activation applet. It uses the same page as the adjustment applet
 * and sets its own tab title. After the base initial load, it replaces the page's description
 * label text with a localized refund prompt.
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
    public class AdvancedRefundApprovalActivationApplet : AdvancedApprovalActivationBaseApplet
    {

        const string _advancedRefundActivationPage = "AdvancedApprovalActivation.aspx";


        protected override string PageUrl
        {
            get { return PagePath + "/" + _advancedRefundActivationPage; }
        }

        public AdvancedRefundApprovalActivationApplet()
            : base()
        {
            Title = "Advanced Refund Approval Activation";
        }

        protected override  Result InitialLoad()
        {
            Result res = Result.Success;
            
            // The base InitialLoad sets the tab title from Title. The label change runs only if
            // that step succeeded.
            res = base.InitialLoad();


            if (res.IsSuccess)
            {
                Welririx.UI.Web.Controls.Label lblDescription = (Welririx.UI.Web.Controls.Label)FindControl("lblDescription");
                // If the page has no lblDescription, the label is left unchanged and the load
                // still succeeds.
                if (lblDescription != null)
                {
                    lblDescription.Text = LoadLocalString("RefundPrompt");
                }
            }

            return res;
        }
    }
}
