/*
 * Code-behind for the page that hosts the feature switch setup view, declaring its navigation bar
 * and wiring an empty Load handler during OnInit.
 */
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System;

namespace Welririx.Billing
{
    public class FeatureSwitchesSetupPage : Page
    {
        protected NavigationBar nbFeatureSwitchesSetup;

        private void Page_Load(object sender, EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
