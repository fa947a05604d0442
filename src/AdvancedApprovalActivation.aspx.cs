/*
 * Code-behind for the activation page that both approval applets load. It declares the navigation
 * bar and attaches an empty Load handler.
 */
using Welririx.UI.Web.Controls;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Welririx.Billing
{
    public class AdvancedApprovalActivation : Welririx.UI.Web.Controls.Page
    {
        protected Welririx.UI.Web.Controls.NavigationBar nbAdvancedApprovalActivation;

        private void Page_Load(object sender, EventArgs e)
        {
        }
      
        protected override void OnInit(EventArgs e)
        {
            // The handler is wired before base.OnInit runs, so it is in place when the page raises
            // Load.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
    }
}
