using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
    /// <summary>
    /// Search popup of the advanced approval activation screens. Its arguments are the typed group
    /// name, the typed scheme name and its caption; it lists the approval schemes that match both
    /// names and closes with a GridState holding the one that is picked.
    /// </summary>
    public class ApprovalSchemePopupApplet : Welririx.UI.Web.ChildVisualApplet
    {
        const string _approvalSchemePopupPage = "ApprovalSchemePopup.aspx";

        protected override string PageUrl
        {
            get { return PagePath + "/" + _approvalSchemePopupPage; }
        }

        public override Result InitView()
        {
            return SetViewPage(PageUrl);
        }

        /// <summary>
        /// Lists the schemes, not the empty row 1, whose group name and scheme name contain the
        /// typed texts; a blank text matches all.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = base.InitialLoad();
            res += SetViewTabTitle(Converter.CastToString(Arguments[2]));

            BusinessCollection<IApprovalScheme> approvalSchemes = new BusinessCollection<IApprovalScheme>();
            res += approvalSchemes.Load(x => x.ApprovalSchemeKey > 1);

            GroupArea gaApprovalSchemes = (GroupArea)FindControl(GetDecoratedName("gaApprovalSchemes"));
            gaApprovalSchemes.Controls.Clear();
            DynamicGUI dynamicGUI = new DynamicGUI(gaApprovalSchemes);
            foreach (IApprovalScheme approvalScheme in approvalSchemes)
            {
                if (Matches(approvalScheme.ApprovalGroup.ApprovalGroupName, Arguments[0]) && Matches(approvalScheme.SchemeName, Arguments[1]))
                {
                    string text = approvalScheme.ApprovalGroup.ApprovalGroupName + " / " + approvalScheme.SchemeName;
                    res += dynamicGUI.AddLabel("lblApprovalScheme_" + approvalScheme.ApprovalSchemeKey, text, "OnSelectApprovalScheme", false);
                }
            }
            return res;
        }

        /// <summary>
        /// Closes the popup with the clicked scheme's group name and scheme name.
        /// </summary>
        public Result OnSelectApprovalScheme()
        {
            IApprovalScheme approvalScheme = NewComponent<IApprovalScheme>();
            approvalScheme.ApprovalSchemeKey = Converter.CastToInt(VContext.SourceID.Substring("lblApprovalScheme_".Length));
            Result res = approvalScheme.Load();

            if (res.IsSuccess && !res.IsNoDataFound)
            {
                GridRow row = new GridRow();
                row.Cells["ApprovalScheme.ApprovalGroup.ApprovalGroupName"] = new GridCell { Value = approvalScheme.ApprovalGroup.ApprovalGroupName };
                row.Cells["ApprovalScheme.SchemeName"] = new GridCell { Value = approvalScheme.SchemeName };
                GridState gridState = new GridState();
                gridState.SelectedRows.Add(row);
                res += CloseView(true, gridState);
            }
            return res;
        }

        public Result OnClickClose()
        {
            return DefaultCloseRule();
        }

        private static bool Matches(string name, object typed)
        {
            return (name ?? string.Empty).IndexOf(Converter.CastToString(typed).Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
