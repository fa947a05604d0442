using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.Billing
{
    public interface IApprovalGroup
    {
        int ApprovalGroupKey { get; set; }
        string ApprovalGroupName { get; set; }
        Result Load();
        Result Load<T>(Expression<Func<T, bool>> predicate);
        void Clear();
    }

    public class ApprovalGroup : BusinessComponent, IApprovalGroup
    {
        public int ApprovalGroupKey { get; set; }

        public string ApprovalGroupName { get; set; }
    }

    public interface IApprovalScheme
    {
        int ApprovalSchemeKey { get; set; }
        string SchemeName { get; set; }
        IApprovalGroup ApprovalGroup { get; }
        decimal ApprovalAmount { get; set; }
        Result Load();
        Result Load<T>(Expression<Func<T, bool>> predicate);
        void Clear();
    }

    /// <summary>
    /// An approval scheme of one approval group; items are approved under it up to its amount.
    /// </summary>
    public class ApprovalScheme : BusinessComponent, IApprovalScheme
    {
        public int ApprovalSchemeKey { get; set; }

        public string SchemeName { get; set; }

        public int ApprovalGroupKey { get; set; }

        public decimal ApprovalAmount { get; set; }

        public IApprovalGroup ApprovalGroup { get; private set; } = new ApprovalGroup();

        protected override void Fill(IDataRecord record)
        {
            base.Fill(record);
            ApprovalGroup = new ApprovalGroup { ApprovalGroupKey = ApprovalGroupKey };
            ApprovalGroup.Load();
        }
    }

    /// <summary>
    /// An adjustment, deposit adjustment or refund: its amount, whether it still waits for
    /// approval, and the approval group and scheme it is under.
    /// </summary>
    public abstract class ApprovalItem : BusinessComponent
    {
        public decimal Amount { get; set; }

        public bool AwaitingApproval { get; set; }

        public int ApprovalGroupKey { get; set; }

        public int ApprovalSchemeKey { get; set; }
    }

    public class Adjustment : ApprovalItem
    {
        public int AdjustmentKey { get; set; }
    }

    public class DepositAdjustment : ApprovalItem
    {
        public int DepositAdjustmentKey { get; set; }
    }

    public class Refund : ApprovalItem
    {
        public int RefundKey { get; set; }
    }

    public interface ILegacyApprovalCollection
    {
        int Count { get; }
        Result LoadExistingLegacyApprovals();
        Result MigrateLegacyApprovals(IApprovalGroup approvalGroup, IApprovalScheme approvalScheme);
    }

    public interface IAdjustmentCollection : ILegacyApprovalCollection
    {
    }

    public interface IDepositAdjustmentCollection : ILegacyApprovalCollection
    {
    }

    public interface IRefundCollection : ILegacyApprovalCollection
    {
    }

    /// <summary>
    /// Legacy approvals are items that wait for approval under no scheme (key 1 or less).
    /// </summary>
    public abstract class LegacyApprovalCollection<T> : BusinessCollection<T>, ILegacyApprovalCollection where T : ApprovalItem
    {
        /// <summary>
        /// The scheme's approval amount is equal to or smaller than a legacy approval's amount.
        /// </summary>
        public const long InvalidApprovalAmount = 649723526176393L;

        public Result LoadExistingLegacyApprovals()
        {
            return Load(x => x.AwaitingApproval == true && x.ApprovalSchemeKey <= 1);
        }

        /// <summary>
        /// Puts every legacy approval under the group and scheme, or none of them when the
        /// scheme's amount does not exceed the amount of each.
        /// </summary>
        public Result MigrateLegacyApprovals(IApprovalGroup approvalGroup, IApprovalScheme approvalScheme)
        {
            Result result = LoadExistingLegacyApprovals();
            if (result.IsSuccess && Items.Any(x => x.Amount >= approvalScheme.ApprovalAmount))
                return new Result(this, InvalidApprovalAmount, ResultSeverity.Error, "The approval scheme's amount must exceed the amount of every legacy approval.");

            foreach (T item in Items.TakeWhile(x => result.IsSuccess))
            {
                item.ApprovalGroupKey = approvalGroup.ApprovalGroupKey;
                item.ApprovalSchemeKey = approvalScheme.ApprovalSchemeKey;
                result += item.Update();
            }
            return result;
        }
    }

    public class AdjustmentCollection : LegacyApprovalCollection<Adjustment>, IAdjustmentCollection
    {
    }

    public class DepositAdjustmentCollection : LegacyApprovalCollection<DepositAdjustment>, IDepositAdjustmentCollection
    {
    }

    public class RefundCollection : LegacyApprovalCollection<Refund>, IRefundCollection
    {
    }
}
