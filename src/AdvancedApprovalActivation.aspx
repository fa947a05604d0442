<%@ Page Language="C#" Inherits="Welririx.Billing.AdvancedApprovalActivation" %>
<w:NavigationBar ID="nbAdvancedApprovalActivation" runat="server">
    <w:Button ID="btnSave" runat="server" Text="Save" Handler="OnSaveAdvancedApprovalActivation" />
    <w:Button ID="btnClose" runat="server" Text="Close" Handler="OnClickClose" />
</w:NavigationBar>
<p><w:Label ID="lblDescription" runat="server" Text="Legacy adjustment approvals exist. Choose the approval group and scheme that they move to." /></p>
<p>Approval Group <w:EditBox ID="ebApprovalGroup" runat="server" Required="true" Handler="OnApprovalGroupTextChange" /></p>
<p>Approval Scheme <w:EditBox ID="ebApprovalScheme" runat="server" Required="true" Handler="OnApprovalSchemeTextChange" />
<w:Button ID="btnSearch" runat="server" Text="Search" Handler="OnApprovalSchemePopup" /></p>
