/*
 * Runs a setup screen that lists billing feature switches, lets the user activate them, and saves
 * the changes after a confirmation. SetDefaultValues registers the switch collection and clears
 * the pending flag. InitialLoad fills that collection from the store and draws one row per switch
 * through DisplayFeatures. Clicking an Activate label reaches OnClickActiveFeature, which either
 * marks the switch active in memory or, for the two advanced approval switches that still have
 * legacy approvals, opens a popup whose close handler stores the chosen group and scheme keys in
 * state. OnClickConfirmSave later reads those keys to migrate legacy approvals before storing each
 * switch, and both the save and the cleanup clear them.
 */
using System;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Configuration;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.State;

namespace Welririx.Billing
{
    /// <summary>
    /// Holds no instance fields; everything kept between requests lives in the state values named
    /// by the constants below and in the CompList entry named _featureSwitches.
    /// </summary>
    public class FeatureSwitchesSetupApplet : VisualApplet
    {
        // Declarations
        // Constants
        private const string _nameSpace = "Welririx.Billing.";
        private const string _familyNAME = "Billing";
        private const string _featureSwitches = "FeatureSwitchesCollection";
        private const string _featureSwitchesMoniker = "Welririx.Billing.FeatureSwitchesCollection";
        private const string _featureSwitchesPage = "FeatureSwitchesSetupPage.aspx";
        private const string _licenseUtilityBilling = "Utility Billing";
        /// <summary>
        /// State key of the pending flag. It is true from the first Activate click until a fully
        /// successful save, and while set it makes InitialLoad keep the in-memory switches and
        /// makes OnClickClose ask before closing.
        /// </summary>
        private const string _featureSwitchesActivated = "FeatureSwitchesActivated";
        /// <summary>
        /// State keys that hold the string ACTIVATED once the matching advanced switch has been
        /// clicked in this session; OnClickConfirmSave migrates legacy approvals only when its
        /// marker is set.
        /// </summary>
        private const string STATE_ADVANCED_ADJUSTMENT_APPROVAL = "AdvancedAdjustmentApproval";
        private const string STATE_ADVANCED_REFUND_APPROVAL = "AdvancedRefundApproval";
        /// <summary>
        /// State keys for the approval group and scheme chosen in each activation popup, read back
        /// by GetMigrationApprovalGroupAndScheme during the save.
        /// </summary>
        private const string STATE_ADJUSTMENT_APPROVAL_GROUP = "MigrationAdjustmentGroupKey";
        private const string STATE_ADJUSTMENT_APPROVAL_SCHEME = "MigrationAdjustmentSchemeKey";
        private const string STATE_REFUND_APPROVAL_GROUP = "MigrationRefundGroupKey";
        private const string STATE_REFUND_APPROVAL_SCHEME = "MigrationRefundSchemeKey";

        protected override string PageUrl
        {
            // Resolves the view page relative to PagePath; InitView and every redraw through
            // SetViewPage use it.
            get { return PagePath + "/" + _featureSwitchesPage; }
        }

        public FeatureSwitchesSetupApplet()
            : base()
        {
        }

        /// <summary>
        /// Registers a new switch collection under the id _featureSwitches, which every other
        /// method fetches from CompList, but only when the base defaults succeed. The pending flag
        /// is stored as false in every case, and the bool casts in InitialLoad,
        /// OnSaveFeatureSwitchesSetup and OnClickClose depend on it, because unboxing a missing
        /// value throws.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result = base.SetDefaultValues();

            if (result.IsSuccess)
                CompList.Add(NewComponent(_featureSwitchesMoniker, CurrentUser.UserInfo), _featureSwitches);

            SaveStateValue(_featureSwitchesActivated, false);

            return result;
        }

        /// <summary>
        /// Clears the pending flag, the session markers and the migration keys of both popups, so
        /// that no key of an unsaved activation is used later.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            ClearStateValue(_featureSwitchesActivated);
            ClearStateValue(STATE_ADJUSTMENT_APPROVAL_GROUP);
            ClearStateValue(STATE_ADJUSTMENT_APPROVAL_SCHEME);
            ClearStateValue(STATE_REFUND_APPROVAL_GROUP);
            ClearStateValue(STATE_REFUND_APPROVAL_SCHEME);
            ClearStateValue(STATE_ADVANCED_ADJUSTMENT_APPROVAL);
            ClearStateValue(STATE_ADVANCED_REFUND_APPROVAL);
        }

        public override Result InitView()
        {
            Result result = Result.Success;

            if (result.IsSuccess)
                result += SetViewPage(PageUrl);

            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();

            if (result.IsSuccess)
                result += SetViewTabTitle("Feature Switches Setup");

            // When no activation is pending, the switches are reloaded from the store and Save is
            // disabled. When one is pending, as after a popup or a redraw, the unsaved in-memory
            // toggles are kept and only redrawn.
            bool isFeatureSwitchActivated = (bool)GetStateValue(_featureSwitchesActivated);
            if (!isFeatureSwitchActivated)
            {
                result += LoadFeatures();
                result += DisableNavigationButton("btnSave", true);
            }

            if (result.IsSuccess)
                result += DisplayFeatures();

            return result;
        }

        /// <summary>
        /// Asks for confirmation only when something was activated; with no pending change a Save
        /// click does nothing and returns Success.
        /// </summary>
        public Result OnSaveFeatureSwitchesSetup()
        {
            Result result = Result.Success;
            bool isFeatureSwitchActivated = (bool)GetStateValue(_featureSwitchesActivated);

            if (isFeatureSwitchActivated)
            {
                // The confirmation text is a localized string, and the Yes or No answer arrives in
                // OnClickConfirmSave.
                string confirmMsg = ServerApplication.Strings.LoadLocalString("ConfirmSave", this);
                result += OpenMessageBox(confirmMsg, new EventDelegate(this.OnClickConfirmSave), CmdShowMessageBox.MessageBoxButton.YesNo);
            }

            return result;
        }

        /// <summary>
        /// Saves the toggled switches once the user confirms. An advanced approval switch that was
        /// newly activated migrates its legacy approvals first. If legacy approvals remain
        /// afterwards, or the migration fails with InvalidApprovalAmount, that switch is stored as
        /// deactivated and the user is told why.
        /// </summary>
        public Result OnClickConfirmSave(params object[] args)
        {
            Result result = Result.Success;

            // Only a Yes answer, in either of the two spellings, saves; any other answer or
            // missing args leaves the pending changes and the state markers untouched.
            if (args != null && args.Length > 0 && (args[0].ToString() == "Yes" || args[0].ToString() == "YES"))
            {
                IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;

                // Once result fails, the remaining switches in the loop are skipped without being
                // stored.
                foreach (IFeatureSwitches featureSwitches in featureSwitchesCollection)
                {
                    if (result.IsSuccess)
                    {
                        // Both advanced approval cases always end in continue, so they never reach
                        // the shared Update below. Each is stored only when it is active and its
                        // session marker says ACTIVATED; otherwise it is left unsaved.
                        switch (featureSwitches.Feature)
                        {
                            case BillingFeatureSwitches.AdvancedAdjustmentApproval:
                                string isAdvancedAfterFirstConfirm = Converter.CastToString(GetStateValue(STATE_ADVANCED_ADJUSTMENT_APPROVAL));
                                if (featureSwitches.IsActivated && isAdvancedAfterFirstConfirm.ToUpper().Equals("ACTIVATED"))
                                {
                                    bool legacyAdjustmentApprovalsRemain = true;
                                    if (result.IsSuccess)
                                    {
                                        // Migration runs before the recheck, so the recheck sees
                                        // the state after the migration.
                                        result += MigrateLegacyAdjustmentApprovals();
                                        if (result.IsSuccess)
                                        {
                                            result += LegacyAdjustmentApprovalsExist(out legacyAdjustmentApprovalsRemain);

                                            if (result.IsSuccess)
                                            {
                                                if (legacyAdjustmentApprovalsRemain)
                                                {
                                                    featureSwitches.IsActivated = false;
                                                    result += featureSwitches.Update();
                                                    result += result.Add(new Result(ResultCodesApplet.LegacyRecordsExist, ResultSeverity.Warning, LoadLocalString("LegacyAdjustmentApprovalRecordsExist")));
                                                    continue;
                                                }
                                            }

                                            // Stores the active switch after the recheck; this
                                            // line also runs when the recheck itself failed,
                                            // carrying that failure along.
                                            result += featureSwitches.Update();
                                        }
                                        else
                                        {
                                            // Only an InvalidApprovalAmount failure turns into a
                                            // deactivated switch and an OK message box; any other
                                            // migration failure leaves the switch unsaved and
                                            // carries the failure out of the loop.
                                            if (result.Code == LegacyApprovalCollection<ApprovalItem>.InvalidApprovalAmount) // Failed due to Approval Amounts being equal or smaller than existing Approval Amounts
                                            {
                                                featureSwitches.IsActivated = false;
                                                result += featureSwitches.Update();
                                                result += OpenMessageBox(LoadLocalString("InvalidAdjustmentApprovalAmountDuringMigration", Environment.NewLine), MessageBoxType.OK, LoadLocalString("InvalidAdjustmentApprovalAmountDuringMigrationTitle"));
                                                continue;
                                            }
                                        }
                                    }
                                }
                                continue;
                            case BillingFeatureSwitches.AdvancedRefundApproval:
                                string isAdvancedRefundAfterFirstConfirm = Converter.CastToString(GetStateValue(STATE_ADVANCED_REFUND_APPROVAL));
                                // Same flow as the adjustment case, except that the migration and
                                // the recheck cover refunds only and the success check is folded
                                // into this condition.
                                if (featureSwitches.IsActivated && isAdvancedRefundAfterFirstConfirm.ToUpper().Equals("ACTIVATED") && result.IsSuccess)
                                {
                                    result += MigrateLegacyRefundApprovals();

                                    if (result.IsSuccess)
                                    {
                                        bool legacyRefundApprovalsRemain = true;

                                        result += LegacyRefundApprovalsExist(out legacyRefundApprovalsRemain);

                                        if (result.IsSuccess)
                                        {
                                            if (legacyRefundApprovalsRemain)
                                            {
                                                featureSwitches.IsActivated = false;
                                                result += featureSwitches.Update();
                                                result += result.Add(new Result(ResultCodesApplet.LegacyRecordsExist, ResultSeverity.Warning, LoadLocalString("LegacyRefundApprovalRecordsExist")));
                                                continue;
                                            }
                                        }

                                        result += featureSwitches.Update();
                                    }
                                    else
                                    {
                                        if (result.Code == LegacyApprovalCollection<ApprovalItem>.InvalidApprovalAmount) // Failed due to Approval Amounts being equal or smaller than existing Approval Amounts
                                        {
                                            featureSwitches.IsActivated = false;
                                            result += featureSwitches.Update();
                                            result += OpenMessageBox(LoadLocalString("InvalidRefundApprovalAmountDuringMigration", Environment.NewLine), MessageBoxType.OK, LoadLocalString("InvalidRefundApprovalAmountDuringMigrationTitle"));
                                            continue;
                                        }
                                    }
                                }
                                continue;
                        }

                        // Every other switch is stored only when its key is above 1, the same
                        // bound OnClickActiveFeature applies before acting on a click.
                        if (featureSwitches.FeatureSwitchesKey > 1)
                        {
                            result += featureSwitches.Update();
                        }
                    }
                }

                // On success the pending flag is cleared, so the next load rereads the store; on
                // failure the flag stays set and the page is redrawn with the unsaved toggles.
                if (result.IsSuccess)
                {
                    SaveStateValue(_featureSwitchesActivated, false);
                }
                else if (result.Code == LegacyApprovalCollection<ApprovalItem>.InvalidApprovalAmount)
                {
                    // An InvalidApprovalAmount failure was already shown in a message box, so it
                    // is replaced by Success before the redraw; other failures are returned
                    // together with the redraw.
                    result = Result.Success;
                    result += SetViewPage(PageUrl);
                }
                else
                {
                    result += SetViewPage(PageUrl);
                }

                // Markers and popup keys are cleared after every Yes answer, success or not, so a
                // later save cannot migrate with keys from this activation; Save stays disabled
                // until another Activate click.
                ClearStateValue(STATE_ADVANCED_ADJUSTMENT_APPROVAL);
                ClearStateValue(STATE_ADVANCED_REFUND_APPROVAL);
                ClearStateValue(STATE_ADJUSTMENT_APPROVAL_GROUP);
                ClearStateValue(STATE_ADJUSTMENT_APPROVAL_SCHEME);
                ClearStateValue(STATE_REFUND_APPROVAL_GROUP);
                ClearStateValue(STATE_REFUND_APPROVAL_SCHEME);
                result += DisableNavigationButton("btnSave", true);


            }

            return result;
        }

        /// <summary>
        /// Reports true when either plain adjustments or deposit adjustments still carry legacy
        /// approvals. Deposit adjustments are loaded only when none of the first kind were found,
        /// and recsExist stays false whenever a load fails.
        /// </summary>
        private Result LegacyAdjustmentApprovalsExist(out bool recsExist)
        {
            Result result = Result.Success;
            recsExist = false;

            IAdjustmentCollection adjustmentCollection = NewComponent<IAdjustmentCollection>(CurrentUser.UserInfo);
            result += adjustmentCollection.LoadExistingLegacyApprovals();
            if (result.IsSuccess && adjustmentCollection.Count > 0)
            {
                recsExist = true;
            }

            if (!recsExist)
            {
                IDepositAdjustmentCollection depositAdjustmentCollection = NewComponent<IDepositAdjustmentCollection>(CurrentUser.UserInfo);
                result += depositAdjustmentCollection.LoadExistingLegacyApprovals();
                if (result.IsSuccess && depositAdjustmentCollection.Count > 0)
                {
                    recsExist = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the group and the scheme from the keys stored in state under the given names. A
        /// failure to load either one adds a Severe FAILOperation result.
        /// </summary>
        private Result GetMigrationApprovalGroupAndScheme(ref IApprovalGroup approvalGroup, ref IApprovalScheme approvalScheme, string groupStateKey, string schemeStateKey)
        {
            Result result = Result.Success;
            approvalGroup.ApprovalGroupKey = Converter.CastToInt(GetStateValue(groupStateKey));
            approvalScheme.ApprovalSchemeKey = Converter.CastToInt(GetStateValue(schemeStateKey));
            // The scheme is loaded only after the group loads, so a group failure yields only the
            // group message.
            result += approvalGroup.Load();

            if (result.IsSuccess)
            {
                result += approvalScheme.Load();
                if (!result.IsSuccess)
                {
                    result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Severe, LoadLocalString("UnableToLoadSchemeInGetMigrationApprovalGroupAndScheme"));
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILOperation, ResultSeverity.Severe, LoadLocalString("UnableToLoadGroupInGetMigrationApprovalGroupAndScheme"));
            }

            return result;
        }

        /// <summary>
        /// Moves legacy approvals of adjustments, and then of deposit adjustments, onto the group
        /// and scheme chosen in the adjustment popup. Deposit adjustments are migrated only when
        /// the first migration succeeds, and any failure code, such as InvalidApprovalAmount, is
        /// returned in the result that OnClickConfirmSave inspects.
        /// </summary>
        public Result MigrateLegacyAdjustmentApprovals()
        {
            Result result = Result.Success;

            IApprovalGroup approvalGroup = NewComponent<IApprovalGroup>();
            IApprovalScheme approvalScheme = NewComponent<IApprovalScheme>();
            result += GetMigrationApprovalGroupAndScheme(ref approvalGroup, ref approvalScheme, STATE_ADJUSTMENT_APPROVAL_GROUP, STATE_ADJUSTMENT_APPROVAL_SCHEME);
            if (result.IsSuccess)
            {
                IAdjustmentCollection adjustmentCollection = NewComponent<IAdjustmentCollection>(CurrentUser);
                result += adjustmentCollection.MigrateLegacyApprovals(approvalGroup, approvalScheme);
                if (result.IsSuccess)
                {
                    IDepositAdjustmentCollection depositAdjustmentCollection = NewComponent<IDepositAdjustmentCollection>(CurrentUser);
                    result += depositAdjustmentCollection.MigrateLegacyApprovals(approvalGroup, approvalScheme);
                }
            }

            return result;
        }

        /// <summary>
        /// Refund counterpart with a single collection; a NoDataFound result counts as no records
        /// whatever the count says.
        /// </summary>
        private Result LegacyRefundApprovalsExist(out bool recsExist)
        {
            Result result = Result.Success;
            recsExist = false;

            IRefundCollection refundCollection = NewComponent<IRefundCollection>(CurrentUser.UserInfo);
            result += refundCollection.LoadExistingLegacyApprovals();

            if (result.IsSuccess && !result.IsNoDataFound && refundCollection.Count > 0)
            {
                recsExist = true;
            }

            return result;
        }

        /// <summary>
        /// Migrates refund approvals onto the group and scheme that the refund popup stored;
        /// nothing is migrated if either one fails to load.
        /// </summary>
        public Result MigrateLegacyRefundApprovals()
        {
            Result result = Result.Success;

            IApprovalGroup approvalGroup = NewComponent<IApprovalGroup>();
            IApprovalScheme approvalScheme = NewComponent<IApprovalScheme>();
            result += GetMigrationApprovalGroupAndScheme(ref approvalGroup, ref approvalScheme, STATE_REFUND_APPROVAL_GROUP, STATE_REFUND_APPROVAL_SCHEME);
            if (result.IsSuccess)
            {
                IRefundCollection refundCollection = NewComponent<IRefundCollection>(CurrentUser);
                result += refundCollection.MigrateLegacyApprovals(approvalGroup, approvalScheme);
            }

            return result;
        }

        public Result OnClickActiveFeature()
        {
            Result result = Result.Success;
            string sourceId = VContext.SourceID;
            int startPos = sourceId.IndexOf("lblFeatureKey_");
            // The label id built in DisplayFeatures ends with lblFeatureKey_ followed by the
            // switch key, so the text after that 14-character prefix is the key; for example,
            // lblFeatureKey_7 gives 7.
            int featureKey = Converter.CastToInt(sourceId.Substring(startPos + 14));

            // Clicks whose key is 1 or below are ignored, with no redraw.
            if (featureKey > 1)
            {
                IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;

                foreach (IFeatureSwitches featureSwitches in featureSwitchesCollection)
                {
                    if (featureKey == featureSwitches.FeatureSwitchesKey)
                    {
                        // The switch is reloaded from the store before it changes, and the pending
                        // flag is set so the next InitialLoad keeps the in-memory toggle.
                        result += featureSwitches.Load();
                        if (result.IsSuccess)
                        {
                            SaveStateValue(_featureSwitchesActivated, true);
                            switch (featureSwitches.Feature)
                            {
                                case BillingFeatureSwitches.AdvancedAdjustmentApproval:
                                    // The marker is stored before the check and is not removed if
                                    // the popup is cancelled; the save acts on it only when
                                    // IsActivated is also true.
                                    SaveStateValue(STATE_ADVANCED_ADJUSTMENT_APPROVAL, "ACTIVATED");
                                    bool adjustmentApprovalsExist = true;
                                    result += LegacyAdjustmentApprovalsExist(out adjustmentApprovalsExist);
                                    if (adjustmentApprovalsExist)
                                    {
                                        // The popup returns its answer to
                                        // AdvancedAdjustmentPopupClosed, which activates the
                                        // switch only on OK.
                                        result += CallChildApplet("Welririx.Billing.AdvancedAdjustmentApprovalActivationApplet", new EventDelegate(this.AdvancedAdjustmentPopupClosed));
                                    }
                                    else
                                    {
                                        // There are no legacy approved adjustments, so just activate it
                                        featureSwitches.IsActivated = true;
                                    }
                                    break;
                                case BillingFeatureSwitches.AdvancedRefundApproval:
                                    SaveStateValue(STATE_ADVANCED_REFUND_APPROVAL, "ACTIVATED");
                                    bool refundApprovalsExist = true;
                                    result += LegacyRefundApprovalsExist(out refundApprovalsExist);
                                    if (refundApprovalsExist)
                                    {
                                        result += CallChildApplet("Welririx.Billing.AdvancedRefundApprovalActivationApplet", new EventDelegate(this.AdvancedRefundPopupClosed));
                                    }
                                    else
                                    {
                                        // There are no legacy approved refunds, so just activate it
                                        featureSwitches.IsActivated = true;
                                    }
                                    break;
                                default:
                                    // Switches other than the two advanced approvals are activated
                                    // in memory at once; nothing is stored until the confirmed
                                    // save.
                                    featureSwitches.IsActivated = true;
                                    break;
                            }
                        }

                        // Save is enabled even when the reload failed, because this line sits
                        // outside the success check.
                        result += DisableNavigationButton("btnSave", false);
                        break;
                    }
                }

                // Redraws so the clicked row shows its new state.
                result += SetViewPage(PageUrl);
            }

            return result;
        }

        /// <summary>
        /// Expects at least three values from the popup: the button text, compared with OK
        /// regardless of case, then the group key and the scheme key. With fewer values nothing is
        /// stored and the switch stays inactive. The keys are stored even when the answer is not
        /// OK, but only OK sets the switch active in memory and redraws.
        /// </summary>
        public Result AdvancedAdjustmentPopupClosed(params object[] arrInfo)
        {
            Result result = Result.Success;
            bool isAdvancedAdjustmentApprovalActivated = false;
            int approvalGroupKey = 1;
            int approvalSchemeKey = 1;

            if (arrInfo != null && arrInfo.Length > 2)
            {
                isAdvancedAdjustmentApprovalActivated = Converter.CastToString(arrInfo[0]).ToUpper().Equals("OK");
                approvalGroupKey = Converter.CastToInt(arrInfo[1]);
                approvalSchemeKey = Converter.CastToInt(arrInfo[2]);
                SaveStateValue(STATE_ADJUSTMENT_APPROVAL_GROUP, approvalGroupKey);
                SaveStateValue(STATE_ADJUSTMENT_APPROVAL_SCHEME, approvalSchemeKey);
            }

            if (isAdvancedAdjustmentApprovalActivated)
            {
                IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;
                if (featureSwitchesCollection != null)
                {
                    // Takes the first switch of the adjustment kind; if the collection has none,
                    // nothing changes and Success is returned.
                    IFeatureSwitches featureSwitches = featureSwitchesCollection.Cast<IFeatureSwitches>().FirstOrDefault(x => x.Feature == BillingFeatureSwitches.AdvancedAdjustmentApproval);

                    if (featureSwitches != null && featureSwitches.Feature == BillingFeatureSwitches.AdvancedAdjustmentApproval)
                    {
                        featureSwitches.IsActivated = true;
                        result += SetViewPage(PageUrl);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Severe, LoadLocalString("NullFeatureSwitchCollectionAdvancedAdjustmentPopupClosed"));
                }
            }
            return result;
        }

        /// <summary>
        /// Refund counterpart of AdvancedAdjustmentPopupClosed, storing its keys under the refund
        /// state names.
        /// </summary>
        public Result AdvancedRefundPopupClosed(params object[] arrInfo)
        {
            Result result = Result.Success;
            bool isAdvancedRefundApprovalActivated = false;
            int approvalGroupKey = 1;
            int approvalSchemeKey = 1;

            if (arrInfo != null && arrInfo.Length > 2)
            {
                isAdvancedRefundApprovalActivated = Converter.CastToString(arrInfo[0]).ToUpper().Equals("OK");
                approvalGroupKey = Converter.CastToInt(arrInfo[1]);
                approvalSchemeKey = Converter.CastToInt(arrInfo[2]);
                SaveStateValue(STATE_REFUND_APPROVAL_GROUP, approvalGroupKey);
                SaveStateValue(STATE_REFUND_APPROVAL_SCHEME, approvalSchemeKey);
            }

            if (isAdvancedRefundApprovalActivated)
            {
                IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;
                if (featureSwitchesCollection != null)
                {
                    IFeatureSwitches featureSwitches = featureSwitchesCollection.Cast<IFeatureSwitches>().FirstOrDefault(x => x.Feature == BillingFeatureSwitches.AdvancedRefundApproval);

                    if (featureSwitches != null && featureSwitches.Feature == BillingFeatureSwitches.AdvancedRefundApproval)
                    {
                        featureSwitches.IsActivated = true;
                        result += SetViewPage(PageUrl);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Severe, LoadLocalString("NullFeatureSwitchCollectionAdvancedRefundPopupClosed"));
                }
            }
            return result;
        }

        /// <summary>
        /// With a pending unsaved activation the user must confirm with OK or the screen stays
        /// open; otherwise it closes at once.
        /// </summary>
        public Result OnClickClose()
        {
            Result result = Result.Success;
            if ((bool)GetStateValue(_featureSwitchesActivated))
            {
                string message = ServerApplication.Strings.LoadLocalString("ConfirmClose", this);
                result += OpenMessageBox(message, new EventDelegate(this.OnClickConfirmClose), CmdShowMessageBox.MessageBoxButton.OkCancel);
            }
            else
            {
                result += DefaultCloseRule();
            }
            return result;
        }

        /// <summary>
        /// Closes only on Ok or OK; Cancel leaves the screen and its state as they are.
        /// </summary>
        public Result OnClickConfirmClose(params object[] args)
        {
            Result result = Result.Success;
            if (args != null && args.Length > 0)
            {
                if (args[0].ToString() == "Ok" || args[0].ToString() == "OK")
                {
                    result += DefaultCloseRule();
                }
            }
            return result;
        }

        /// <summary>
        /// Walks every value of the switch enumeration except Unknown and loads the stored record
        /// of that kind. QuickPay is never listed, and any stored QuickPay record is deleted. EBPP
        /// is listed only for users holding the _licenseUtilityBilling license. Any other kind
        /// missing from the store is added as a deactivated record before it joins the collection.
        /// </summary>
        private Result LoadFeatures()
        {
            Result result = Result.Success;

            IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;
            if (featureSwitchesCollection != null)
            {
                EnumerationUtil enu = ServerApplication.EnumerationsConfig.GetEnumerationUtil(typeof(BillingFeatureSwitches));

                foreach (BillingFeatureSwitches eBillingFeatureSwitches in enu)
                {
                    if (!eBillingFeatureSwitches.Equals(BillingFeatureSwitches.Unknown))
                    {
                        Result rsl = Result.Success;

                        IFeatureSwitches aFeatureSwitches = ServerApplication.NewComponent("Welririx.Billing.FeatureSwitches", CurrentUser.UserInfo) as IFeatureSwitches;

                        rsl += aFeatureSwitches.LoadBySwitchType(eBillingFeatureSwitches);

                        if (eBillingFeatureSwitches.Equals(BillingFeatureSwitches.QuickPay))
                        {
                            if (rsl.IsSuccess && !rsl.IsNoDataFound)
                            {
                                rsl = aFeatureSwitches.Delete();
                            }
                        }
                        else
                        {
                            bool allowAdd = true;
                            if (eBillingFeatureSwitches.Equals(BillingFeatureSwitches.EBPP) && !CurrentUser.HasLicense(_licenseUtilityBilling))
                            {
                                allowAdd = false;
                            }

                            if (allowAdd)
                            {
                                // The record was not found so create a new one
                                if (rsl.IsSuccess && rsl.IsNoDataFound)
                                {
                                    aFeatureSwitches.Feature = eBillingFeatureSwitches;
                                    // Default the settings to false ...
                                    aFeatureSwitches.IsActivated = false;
                                    rsl += aFeatureSwitches.Add();
                                    // A failed Add is passed on, so the unsaved record is
                                    // not added to the collection below.
                                    if (!rsl.IsSuccess)
                                        result += rsl;
                                }

                                // Tests the running result, so after any failed Add no later
                                // switch joins the collection.
                                if (result.IsSuccess)
                                    result += featureSwitchesCollection.Add(aFeatureSwitches);
                            }
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOComponent, ResultSeverity.Severe, "Feature Switches collection is Null in LoadFeatures().");
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the switch list from scratch on each call. The group area is emptied, then each
        /// switch, ordered by Feature, gets a text template ttFeatureType_&lt;key&gt; holding a
        /// description label and a second label lblFeatureKey_&lt;key&gt;.
        /// </summary>
        private Result DisplayFeatures()
        {
            Result result = Result.Success;

            IFeatureSwitchesCollection featureSwitchesCollection = CompList.GetByID(_featureSwitches) as IFeatureSwitchesCollection;
            // Nothing is drawn unless the collection holds more than one switch.
            if (featureSwitchesCollection != null && featureSwitchesCollection.Count > 1)
            {
                // Order the collection by the feature
                featureSwitchesCollection.SetOrderBy("Feature", OrderByDirection.Ascending);

                GroupArea gaFeatureSwitches = (GroupArea)FindControl(GetDecoratedName("gaFeatureSwitches"));
                gaFeatureSwitches.Controls.Clear();
                DynamicGUI dynamicGUI = new DynamicGUI(gaFeatureSwitches);
                EnumerationUtil enu = ServerApplication.EnumerationsConfig.GetEnumerationUtil(typeof(BillingFeatureSwitches));

                foreach (IFeatureSwitches featureSwitches in featureSwitchesCollection)
                {
                    string strFeature = enu.GetDisplayText(featureSwitches.Feature);

                    dynamicGUI.SetParent("gaFeatureSwitches");
                    result += dynamicGUI.AddTextTemplate("ttFeatureType_" + featureSwitches.FeatureSwitchesKey.ToString(), "{0}  {1}", 600, false);
                    if (result.IsSuccess)
                    {
                        string strUserFeatureMsg = ServerApplication.Strings.LoadLocalString("UserFeatureSwitche", this, new string[] { strFeature });
                        dynamicGUI.SetParent("ttFeatureType_" + featureSwitches.FeatureSwitchesKey.ToString());
                        result += dynamicGUI.AddLabel("lblFeatureType_" + featureSwitches.FeatureSwitchesKey.ToString(), strUserFeatureMsg, string.Empty, true);
                    }

                    dynamicGUI.SetParent("ttFeatureType_" + featureSwitches.FeatureSwitchesKey.ToString());
                    if (result.IsSuccess)
                    {
                        // An active switch shows a bold label with no handler, so it cannot be
                        // clicked again; an inactive one gets the clickable Activate label whose
                        // id OnClickActiveFeature parses.
                        if (featureSwitches.IsActivated)
                        {
                            string strActivatedMsg = ServerApplication.Strings.LoadLocalString("Activated", this);
                            result += dynamicGUI.AddLabel("lblFeatureKey_" + featureSwitches.FeatureSwitchesKey.ToString(), "<b>" + strActivatedMsg + "</b>", string.Empty, true);
                        }
                        else
                        {
                            string strActiveMsg = ServerApplication.Strings.LoadLocalString("Activate", this);
                            result += dynamicGUI.AddLabel("lblFeatureKey_" + featureSwitches.FeatureSwitchesKey.ToString(), strActiveMsg, "OnClickActiveFeature", true);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the page a command that disables the named button when disable is true and enables
        /// it when false; InitialLoad, OnClickActiveFeature and OnClickConfirmSave use it for
        /// btnSave.
        /// </summary>
        private Result DisableNavigationButton(string buttonName, bool disable)
        {
            Result result = Result.Success;

            result += this.Page.AddCommand(new CmdSetInternalButtonDisabled(buttonName, disable));

            return result;
        }

        // These are ResultCodes used locally
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Codes local to this applet; FAILOperation, NOComponent and LegacyRecordsExist are
            /// the ones raised here.
            /// </summary>
            public const long DUPLICATECode = 1L;
            public const long FAILOperation = 2L;
            public const long NORefresh = 3L;
            public const long NOParentId = 4L;
            public const long NOGridState = 5L;
            public const long NOComponent = 6L;
            public const long LegacyRecordsExist = 7L;
        }
    }
}
