/*
 * Drives the Feature Switches Setup screen through the running site. Each test resets the database
 * with Site.Reset, opens one or more Browser sessions, posts clicks and box values as form fields,
 * and then checks the returned HTML and the rows read back with Site.Query. ActivateLabel and
 * IsActivated find a switch by its feature number in FeatureSwitches, so no test hard-codes a
 * switch's row key. Two helpers chain the two-step flows: ActivateWith clicks Activate and saves
 * the approval popup, and SaveConfirmed clicks Save and answers Yes to the question. The Site
 * fixture is shared by the whole class, so every test begins with Reset.
 */
using Xunit;

namespace Welririx.Billing.Tests
{
    /// <summary>
    /// The jobs of the Feature Switches Setup screen and its popups, run in the site as a user runs
    /// them. Features: 1 QuickPay, 2 EBPP, 3 Advanced Adjustment Approval, 4 Advanced Refund Approval.
    /// </summary>
    public class FeatureSwitchesSetupTests : IClassFixture<Site>
    {
        /// <summary>
        /// Inserted after the schema, Large points at group key 2 with an amount of 1000, and Small
        /// points at group key 3 with an amount of 100. The migration tests expect legacy rows to
        /// end up with the 2|2 pair after Finance/Large is picked.
        /// </summary>
        private const string Approvals =
            "INSERT INTO ApprovalGroup (ApprovalGroupName) VALUES ('Finance'), ('Operations');" +
            "INSERT INTO ApprovalScheme (SchemeName, ApprovalGroupKey, ApprovalAmount) VALUES ('Large', 2, 1000), ('Small', 3, 100);";

        private readonly Site _site;

        public FeatureSwitchesSetupTests(Site site)
        {
            _site = site;
        }

        [Fact]
        public void OpeningCreatesMissingSwitchesDeletesQuickPayAndListsTheLicensedOnesInOrder()
        {
            // Feature 4 starts off and feature 1, QuickPay, starts on. Feature 3 has no row, so
            // opening the screen must add it.
            _site.Reset("INSERT INTO FeatureSwitches (Feature, IsActivated) VALUES (4, 0), (1, 1);");
            Browser browser = new Browser(_site);
            // A second session opens the screen again, and the exact two-row result below shows
            // that it added no duplicate switch.
            new Browser(_site);

            Assert.Equal("Feature Switches Setup", browser.Title);
            // The columns are key|Feature|IsActivated. The feature-4 row keeps key 2, key 3
            // (QuickPay) is gone, feature 3 is added as key 4 and switched off, and no EBPP row
            // appears.
            Assert.Equal("2|4|0\n4|3|0", _site.Query("SELECT * FROM FeatureSwitches WHERE FeatureSwitchesKey > 1"));
            Assert.True(browser.Html.IndexOf("Advanced Adjustment Approval") < browser.Html.IndexOf("Advanced Refund Approval"));
            // Two Activate buttons appear because features 3 and 4 are both off.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(browser.Html, ">Activate<").Count);
            Assert.DoesNotContain("Electronic Bill", browser.Html);
            // Save stays disabled until a switch is pending.
            Assert.True(browser.IsDisabled("btnSave"));
        }

        [Fact]
        public void ASwitchWithoutLegacyApprovalsIsStoredWhenSaveIsConfirmed()
        {
            _site.Reset("");
            Browser browser = new Browser(_site);
            // With no legacy adjustments, the click marks the switch Activated straight on the
            // main screen.
            browser.Post("__source=" + ActivateLabel(3));
            Assert.Contains("<b>Activated</b>", browser.Html);
            Assert.False(browser.IsDisabled("btnSave"));

            browser.Post("__source=btnSave");
            // Answering No to the save question stores nothing.
            browser.Post("__answer=No");
            Assert.Equal("0", IsActivated(3));

            SaveConfirmed(browser);
            Assert.Equal("1", IsActivated(3));
            // Once the save is stored nothing is pending, so Save is disabled again.
            Assert.True(browser.IsDisabled("btnSave"));
        }

        [Fact]
        public void AdjustmentActivationMigratesTheLegacyAdjustmentsAndDepositAdjustments()
        {
            // Of the adjustments, the first awaits approval under keys 1|1, the second awaits
            // under 3|3 and the third is not awaiting. The deposit adjustment of 999 also awaits
            // and is below the Large amount of 1000.
            _site.Reset(Approvals +
                "INSERT INTO Adjustment (Amount, AwaitingApproval, ApprovalGroupKey, ApprovalSchemeKey) VALUES (100, 1, 1, 1), (100, 1, 3, 3), (100, 0, 1, 1);" +
                "INSERT INTO DepositAdjustment (Amount, AwaitingApproval) VALUES (999, 1);");
            Browser browser = new Browser(_site);
            // A valid popup save returns to the main screen, but the switch is only pending until
            // the main Save is confirmed.
            ActivateWith(browser, 3, "Finance", "Large");
            Assert.Equal("Feature Switches Setup", browser.Title);
            Assert.Contains("<b>Activated</b>", browser.Html);
            Assert.Equal("0", IsActivated(3));

            SaveConfirmed(browser);
            Assert.Equal("1", IsActivated(3));
            // Only the awaiting row on 1|1 moves to 2|2. The row already on 3|3 and the row that
            // is not awaiting keep their keys.
            Assert.Equal("2|2\n3|3\n1|1", _site.Query("SELECT ApprovalGroupKey, ApprovalSchemeKey FROM Adjustment WHERE AdjustmentKey > 1"));
            // The deposit adjustment was inserted without keys and still ends with the same 2|2
            // pair.
            Assert.Equal("2|2", _site.Query("SELECT ApprovalGroupKey, ApprovalSchemeKey FROM DepositAdjustment WHERE DepositAdjustmentKey > 1"));
        }

        [Fact]
        public void AnAdjustmentSchemeWhoseAmountDoesNotExceedALegacyAmountLeavesTheSwitchOff()
        {
            // A legacy amount of 1000 equals the Large amount and is not above it.
            _site.Reset(Approvals + "INSERT INTO Adjustment (Amount, AwaitingApproval) VALUES (1000, 1);");
            Browser browser = new Browser(_site);
            ActivateWith(browser, 3, "Finance", "Large");
            SaveConfirmed(browser);

            Assert.Contains("Invalid Approval Amount", browser.Html);
            Assert.Equal("0", IsActivated(3));
            // The failed save also leaves the legacy row on its 1|1 keys.
            Assert.Equal("1|1", _site.Query("SELECT ApprovalGroupKey, ApprovalSchemeKey FROM Adjustment WHERE AdjustmentKey > 1"));
        }

        [Fact]
        public void RefundActivationShowsTheRefundWordingAndMigratesOnlyWithAnAmountAboveTheLegacyRefunds()
        {
            _site.Reset(Approvals + "INSERT INTO Refund (Amount, AwaitingApproval) VALUES (500, 1);");
            Browser browser = new Browser(_site);
            browser.Post("__source=" + ActivateLabel(4));
            // Feature 4 opens the same popup, with the refund wording.
            Assert.Equal("Advanced Refund Approval Activation", browser.Title);
            Assert.Contains("Legacy refund approvals exist", browser.Html);

            // Small allows 100, which is not above the legacy refund of 500, so the confirmed save
            // fails.
            browser.Post("ebApprovalGroup=Operations", "ebApprovalScheme=Small", "__source=btnSave");
            SaveConfirmed(browser);
            Assert.Contains("Invalid Approval Amount", browser.Html);
            Assert.Equal("0", IsActivated(4));

            // Large allows 1000, which is above 500, so this retry is stored.
            ActivateWith(browser, 4, "Finance", "Large");
            SaveConfirmed(browser);
            Assert.Equal("1", IsActivated(4));
            Assert.Equal("2|2", _site.Query("SELECT ApprovalGroupKey, ApprovalSchemeKey FROM Refund WHERE RefundKey > 1"));
        }

        [Fact]
        public void CloseAsksOnlyWhileASwitchIsPending()
        {
            _site.Reset("");
            Browser browser = new Browser(_site);
            // Nothing is pending, so Close shuts the screen without asking.
            browser.Post("__source=btnClose");
            Assert.Contains("The screen is closed.", browser.Html);

            browser = new Browser(_site);
            browser.Post("__source=" + ActivateLabel(3));
            browser.Post("__source=btnClose");
            // Cancel keeps the screen open with the switch still pending.
            browser.Post("__answer=Cancel");
            Assert.Equal("Feature Switches Setup", browser.Title);
            browser.Post("__source=btnClose");
            browser.Post("__answer=Ok");
            Assert.Contains("The screen is closed.", browser.Html);
        }

        [Fact]
        public void TheActivationScreenFlagsInvalidNamesStaysOpenOnThemAndCloseLeavesTheSwitchOff()
        {
            _site.Reset(Approvals + "INSERT INTO Adjustment (Amount, AwaitingApproval) VALUES (10, 1);");
            Browser browser = new Browser(_site);
            browser.Post("__source=" + ActivateLabel(3));

            browser.Post("__source=btnSave");
            Assert.Contains("ebApprovalGroup_message\">A value is required.", browser.Html);
            // A post with no __source, as a box change sends it, checks the name at once.
            browser.Post("ebApprovalGroup=Nobody");
            Assert.Contains("ebApprovalGroup_message\">There is no approval group of this name.", browser.Html);
            browser.Post("ebApprovalGroup=Finance", "ebApprovalScheme=Small", "__source=btnSave");
            Assert.DoesNotContain("ebApprovalGroup_message", browser.Html);
            // The group is now valid, but Small belongs to Operations, not to Finance.
            Assert.Contains("ebApprovalScheme_message\">The approval group has no approval scheme of this name.", browser.Html);
            Assert.Equal("Advanced Adjustment Approval Activation", browser.Title);

            // Closing the popup drops the activation, so the switch shows Activate again.
            browser.Post("__source=btnClose");
            Assert.Equal("Feature Switches Setup", browser.Title);
            Assert.Contains(">Activate</button>", browser.Html);
            Assert.DoesNotContain("<b>Activated</b>", browser.Html);
        }

        [Fact]
        public void SearchListsTheMatchingSchemesAndAPickedOneFillsBothBoxes()
        {
            _site.Reset(Approvals + "INSERT INTO Adjustment (Amount, AwaitingApproval) VALUES (10, 1);");
            Browser browser = new Browser(_site);
            browser.Post("__source=" + ActivateLabel(3));
            // The text "ar" matches Large but not Small.
            browser.Post("ebApprovalScheme=ar", "__source=btnSearch");

            Assert.Equal("Approval Scheme Popup", browser.Title);
            Assert.Contains("Finance / Large", browser.Html);
            Assert.DoesNotContain("Operations / Small", browser.Html);

            // The label suffix 2 is the key of the Large scheme, as the filled boxes below
            // confirm.
            browser.Post("__source=lblApprovalScheme_2");
            Assert.Equal("Advanced Adjustment Approval Activation", browser.Title);
            Assert.Equal("Finance", browser.Value("ebApprovalGroup"));
            Assert.Equal("Large", browser.Value("ebApprovalScheme"));
            Assert.DoesNotContain("_message", browser.Html);
        }

        /// <summary>
        /// Activates the feature and saves the activation screen with the group and scheme.
        /// </summary>
        private void ActivateWith(Browser browser, int feature, string group, string scheme)
        {
            browser.Post("__source=" + ActivateLabel(feature));
            // Every caller seeds legacy rows, so the Activate click has opened the approval popup
            // that these boxes belong to.
            browser.Post("ebApprovalGroup=" + group, "ebApprovalScheme=" + scheme, "__source=btnSave");
        }

        private static void SaveConfirmed(Browser browser)
        {
            // Save on the main screen asks a question, and only a Yes answer stores the switches.
            browser.Post("__source=btnSave");
            browser.Post("__answer=Yes");
        }

        private string ActivateLabel(int feature)
        {
            // The label id carries the switch's row key, which is looked up by feature number
            // because the key depends on insert order.
            return "lblFeatureKey_" + _site.Query("SELECT FeatureSwitchesKey FROM FeatureSwitches WHERE Feature = " + feature);
        }

        private string IsActivated(int feature)
        {
            // Returns sqlite3's text, "0" or "1", or an empty string when the feature has no row.
            return _site.Query("SELECT IsActivated FROM FeatureSwitches WHERE Feature = " + feature);
        }
    }
}
