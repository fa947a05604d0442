<%@ Page Language="C#" Inherits="Welririx.Billing.ApprovalSchemePopup" %>
<w:NavigationBar ID="nbApprovalSchemePopup" runat="server">
    <w:Button ID="btnClose" runat="server" Text="Close" Handler="OnClickClose" />
</w:NavigationBar>
<w:GroupArea ID="gaApprovalSchemes" runat="server" />
