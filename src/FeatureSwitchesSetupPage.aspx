<%@ Page Language="C#" Inherits="Welririx.Billing.FeatureSwitchesSetupPage" %>
<w:NavigationBar ID="nbFeatureSwitchesSetup" runat="server">
    <w:Button ID="btnSave" runat="server" Text="Save" Handler="OnSaveFeatureSwitchesSetup" />
    <w:Button ID="btnClose" runat="server" Text="Close" Handler="OnClickClose" />
</w:NavigationBar>
<w:GroupArea ID="gaFeatureSwitches" runat="server" />
