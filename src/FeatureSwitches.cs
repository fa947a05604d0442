/*
 * Lists the billing features that can be switched on and holds one feature's switch as a business
 * component with its key, its feature and whether it is activated. LoadBySwitchType finds the
 * stored switch for a given feature, and the collection type groups such switches behind an
 * interface that counts, adds and orders them.
 */
using System.Collections;
using System.ComponentModel;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    /// <summary>
    /// The billing features that can be switched on; the description is the screen's text.
    /// </summary>
    public enum BillingFeatureSwitches
    {
        /// <summary>
        /// Unknown comes first, so it is the enum's default value (0) and, unlike the others, has
        /// no Description text.
        /// </summary>
        Unknown,
        [Description("Quick Pay")]
        QuickPay,
        [Description("Electronic Bill Presentment and Payment")]
        EBPP,
        [Description("Advanced Adjustment Approval")]
        AdvancedAdjustmentApproval,
        [Description("Advanced Refund Approval")]
        AdvancedRefundApproval
    }

    public interface IFeatureSwitches
    {
        int FeatureSwitchesKey { get; set; }
        BillingFeatureSwitches Feature { get; set; }
        bool IsActivated { get; set; }
        Result Load();
        Result LoadBySwitchType(BillingFeatureSwitches feature);
        Result Add();
        Result Update();
        Result Delete();
    }

    /// <summary>
    /// One feature's switch: a row of the FeatureSwitches table.
    /// </summary>
    public class FeatureSwitches : BusinessComponent, IFeatureSwitches
    {
        public int FeatureSwitchesKey { get; set; }

        public BillingFeatureSwitches Feature { get; set; }

        public bool IsActivated { get; set; }

        public Result LoadBySwitchType(BillingFeatureSwitches feature)
        {
            // The captured feature is compared by equality, so only a switch stored for that same
            // feature can be loaded into this component.
            return Load<IFeatureSwitches>(x => x.Feature == feature);
        }
    }

    public interface IFeatureSwitchesCollection : IEnumerable
    {
        int Count { get; }
        Result Add(IFeatureSwitches featureSwitches);
        void SetOrderBy(string property, OrderByDirection direction);
    }

    /// <summary>
    /// Adds nothing to BusinessCollection; it only joins it to IFeatureSwitchesCollection so
    /// callers can use the interface.
    /// </summary>
    public class FeatureSwitchesCollection : BusinessCollection<IFeatureSwitches>, IFeatureSwitchesCollection
    {
    }
}
