using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Utility;

namespace Welririx.Billing
{
    /// <summary>
    /// Base for the adjustment and refund activation screens: holds one approval group and one
    /// approval scheme component, checks the typed names against them and returns their keys when
    /// the view closes.
    /// </summary>
    public class AdvancedApprovalActivationBaseApplet : Welririx.UI.Web.ChildVisualApplet
    {

        public string Title { get; set; }

        protected const string APPROVAL_GROUP_MONIKER = "Welririx.Billing.ApprovalGroup";
        protected const string APPROVAL_SCHEME_MONIKER = "Welririx.Billing.ApprovalScheme";

        /// <summary>
        /// Ids the two components are stored under in CompList; every handler looks them up by
        /// these, so renaming one breaks the lookups.
        /// </summary>
        protected const string APPROVAL_GROUP = "ApprovalGroup";
        protected const string APPROVAL_SCHEME = "ApprovalScheme";

        public struct ResultCodesApplet
        {
            public const long DUPLICATECode = 1L;
            public const long FAILOperation = 2L;
            public const long NORefresh = 3L;
            public const long NOParentId = 4L;
            public const long NOGridState = 5L;
            public const long NOComponent = 6L;
            public const long INVALIDGroupName = 7L;
        }


        public AdvancedApprovalActivationBaseApplet()
        {
        }

        //Server

        /// <summary>
        /// Sets the default values of the Applet
        /// </summary>
        /// <returns>A Result to indicate success / failure</returns>
        protected override Result SetDefaultValues()
        {
            // Each component is created empty here and only filled when a name is typed or picked,
            // so its key means nothing until a load has run.
            Result res = Result.Success;

            res = base.SetDefaultValues();

            if (res.IsSuccess)
            {
                //create approval group and scheme components
                IApprovalGroup approvalGroup = (IApprovalGroup)ServerApplication.NewComponent(APPROVAL_GROUP_MONIKER, null, CurrentUser);
                IApprovalScheme approvalScheme = (IApprovalScheme)ServerApplication.NewComponent(APPROVAL_SCHEME_MONIKER, null, CurrentUser);

                // Later handlers treat a missing component as an error (NOComponent), so both adds
                // must happen before any of them runs.
                CompList.Add(approvalGroup, APPROVAL_GROUP);
                CompList.Add(approvalScheme, APPROVAL_SCHEME);
              
            }

            return res;
        }

        /// <summary>
        /// Cleans up the state setting of the Applet
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }


        //Client


        public override Result InitView()
        {
            Result res = Result.Success;

            if (res.IsSuccess)
            {
                // set the view page
                res += SetViewPage(PageUrl);

            }
            return res;
        }

        /// <summary>
        /// Initialize variables
        /// </summary>
        /// <returns>A Result to indicate success / failure</returns>
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            res = base.InitialLoad();

            if (res.IsSuccess)
            {
                //set tab title
                res += SetViewTabTitle(Title);
            }

            return res;
        }

        /// <summary>
        /// Validates the page and closes the view, returning the selected approval group and scheme keys
        /// </summary>
        /// <returns>A Result to indicate success / failure</returns>
        public virtual Result OnSaveAdvancedApprovalActivation()
        {
            Result res = Result.Success;

            // When page validation fails nothing is added to the result, so the method returns
            // success and simply leaves the view open.
            if (ValidatePageControls())
            {
            //get group component
            IApprovalGroup approvalGroup = CompList.GetByID(APPROVAL_GROUP) as IApprovalGroup;

                if (approvalGroup != null)
                {
            //get scheme component
            IApprovalScheme approvalScheme = CompList.GetByID(APPROVAL_SCHEME) as IApprovalScheme;

                    if (approvalScheme != null)
                    {
            // The keys come from whatever the components last loaded; a load that found no row can
            // still leave a key behind, so this relies on ValidatePageControls catching that case.
            res += CloseView(true, "OK",approvalGroup.ApprovalGroupKey,approvalScheme.ApprovalSchemeKey);
        }
                    else
                    {
                        res += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("NullSchemeComponentOnSaveAdvancedApprovalActivation"));
                    }

                }
                else
                {
                    res += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("NullGroupComponentOnSaveAdvancedApprovalActivation"));
                }

            }
            return res;
        }

        /// <summary>
        /// Handles the click event for the confirm save
        /// </summary>
        /// <param name="args">This function takes arguments.  The first of which will
        /// be the response to the message box that was presented to the user.</param>
        /// <returns>A Result to indicate success / failure</returns>
        public Result OnClickConfirmSave(params object[] args)
        {
            Result res = Result.Success;

            if (args != null && args.Length > 0)
            {
                // Only these two exact spellings close the view; any other answer, including
                // "yes", returns success and does nothing.
                if (args[0].ToString() == "Yes" || args[0].ToString() == "YES")
                {
                    //get component
                    IApprovalGroup approvalGroup = CompList.GetByID(APPROVAL_GROUP) as IApprovalGroup;

                    if (approvalGroup != null)
                    {

                    if (res.IsSuccess)
                    {
                        res += CloseView(true,"MIGRATED");
                    }

                    }
                    else
                    {
                        res += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnClickConfirmSaveNullGroupComponent"));
                    }
                }
            }

            return res;

        }

        /// <summary>
        /// Cancel any modifications to the UI and close the detail view
        /// </summary>
        /// <returns>A Result to indicate success / failure</returns>
        public Result OnClickClose()
        {
            Result res = Result.Success;

            res += CloseView(true, "CANCELED");

            return res;
        }

        /// <summary>
        /// Handles the click event for the confirm close.  Cancels the applet.
        /// </summary>
        /// <param name="args">This function takes arguments.  The first of which will
        /// be the response to the message box that was presented to the user.</param>
        /// <returns>A Result to indicate success / failure</returns>
        public Result OnClickConfirmClose(params object[] args)
        {
            Result res = Result.Success;

            if (args != null && args.Length > 0)
            {
                // Same exact match as above, here for "Ok" or "OK"; any other reply leaves the
                // view open.
                if (args[0].ToString() == "Ok" || args[0].ToString() == "OK")
                {
                    res += DefaultCloseRule();
                }
            }

            return res;
        }

       
        /// <summary>
        /// Occurs when a user clicks on the Search.  This will popup the Approval Scheme screen and let the user select
        /// an approval group and scheme to populate into the screen.
        /// </summary>
        /// <returns>A Result to indicate success / failure</returns>
        public Result OnApprovalSchemePopup()
        {
            Result res = Result.Success;
            try
            {  
                   // Whatever is currently typed in both boxes is passed to the popup along with
                   // its caption.
                   string appGroup = GetControlValue(GetDecoratedName("ebApprovalGroup")).ToString();
                   string appScheme = GetControlValue(GetDecoratedName("ebApprovalScheme")).ToString();


                    res = CallChildApplet("Welririx.Billing.ApprovalSchemePopupApplet", 
                    new EventDelegate(this.SchemePopupClosed),appGroup,appScheme,"Approval Scheme Popup");
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }

            return res;
        }

        /// <summary>
        /// Retrieves the selected row information from the Approval Scheme Popup
        /// and then updates the Approval Group and Approval Scheme fields
        /// </summary>
        /// <param name="info">The grid state result from the selection</param>
        /// <returns>A Result to indicate success / failure</returns>
        public Result SchemePopupClosed(params object[] info)
        {
            Result res = Result.Success;

            // The popup reply is used only when it carries a grid state with exactly one selected
            // row; otherwise both fields are left as they were.
            if (info != null && info.Length > 0 && info[0] is Welririx.UI.Web.Controls.GridState)
            {
                Welririx.UI.Web.Controls.GridState gridState = info[0] as Welririx.UI.Web.Controls.GridState;
                if (gridState != null && gridState.SelectedRows.Count == 1)
                {
                    try
                    {

                        String approvalGroup = gridState.SelectedRows[0].Cells["ApprovalScheme.ApprovalGroup.ApprovalGroupName"].Value.ToString();
                        res += SetControlValue(GetDecoratedName("ebApprovalGroup"), approvalGroup);

                        // The group must load first, because the scheme lookup below filters on
                        // the key the group load sets.
                        if (res.IsSuccess)
                        {
                            res += OnApprovalGroupTextChange();
                        }

                        if (res.IsSuccess)
                        {
                            String approvalScheme = gridState.SelectedRows[0].Cells["ApprovalScheme.SchemeName"].Value.ToString();
                            res += SetControlValue(GetDecoratedName("ebApprovalScheme"), approvalScheme);

                                             if (res.IsSuccess)
                        {
                            res += OnApprovalSchemeTextChange();
                        }
                    }
                      
                    }
                    catch (System.Exception e)
                    {
                        OpenErrorBox(e);
                    }
                }
            }
            return res;

        }

        /// <summary>
        /// Loads the group whose name matches the text box and flags the box when none is found. A
        /// blank or whitespace name is skipped and leaves the component as it was.
        /// </summary>
        public Result OnApprovalGroupTextChange()
        {
            Result res = Result.Success;

            string groupName = Converter.CastToString(GetControlValue(GetDecoratedName("ebApprovalGroup")));

            if (!groupName.IsNullOrWhitespace())
            {
                //get component
                IApprovalGroup approvalGroup = CompList.GetByID(APPROVAL_GROUP) as IApprovalGroup;

                if (approvalGroup != null)
                {
                    // Clear drops the earlier group so its key cannot carry over into the new
                    // lookup.
                    approvalGroup.Clear();
                    approvalGroup.ApprovalGroupName = groupName;
                    // The load result replaces res, so anything recorded before this point is
                    // discarded.
                    res = approvalGroup.Load<IApprovalGroup>(x => x.ApprovalGroupName == groupName);
                    if (!res.IsSuccess || res.IsNoDataFound)
                    {
                        res += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebApprovalGroup"), LoadLocalString("INVALIDGroupName")));
                    }
                    
                }
                else
                {
                    res += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnApprovalGroupTextChangeNullGroupComponent"));
                }
            }
            return res;
        }

        /// <summary>
        /// Loads the scheme by name, limited to the currently loaded group, and flags the scheme
        /// box when no such scheme exists in that group.
        /// </summary>
        public Result OnApprovalSchemeTextChange()
        {
            Result res = Result.Success;

            //get component
            IApprovalGroup approvalGroup = CompList.GetByID(APPROVAL_GROUP) as IApprovalGroup;

            if (approvalGroup != null)

            {
                // A key of 1 or less is taken to mean no usable group is loaded; the group box is
                // flagged instead and the scheme is not looked up.
                if (approvalGroup.ApprovalGroupKey > 1)
                {


                    string schemeName = Converter.CastToString(GetControlValue(GetDecoratedName("ebApprovalScheme")));

                    //get component
                    IApprovalScheme approvalScheme = CompList.GetByID(APPROVAL_SCHEME) as IApprovalScheme;

                    if (approvalScheme != null)
                    {
                        approvalScheme.Clear();
                        approvalScheme.SchemeName = schemeName;
                        // Filtering on the group key means a scheme name that exists only in
                        // another group is reported as invalid.
                        res = approvalScheme.Load<IApprovalScheme>(x => x.SchemeName == schemeName && x.ApprovalGroup.ApprovalGroupKey == approvalGroup.ApprovalGroupKey);
                        if (!res.IsSuccess || res.IsNoDataFound)
                        {
                            res += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebApprovalScheme"), LoadLocalString("INVALIDSchemeName")));
                        }

                    }
                    else
                    {
                        res += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Error, LoadLocalString("OnApprovalSchemeTextChangeNullSchemeComponent"));
                    }
                }
                else
                {
                    res += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName("ebApprovalGroup"), LoadLocalString("INVALIDGroupName")));
                }
            

            }
            return res;
        }
    }

       
                   
    
}
