/*
 * Contract of PositionsRepository: each query takes a criteria Position, advanced criteria text
 * and group fields. The boolean flags pick which field groups to compute, asset fields alone by
 * default.
 */
namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of PositionsRepository that its callers use through this interface.
    /// </summary>
    public interface IPositionsRepository
    {
        /// <summary>
        /// Income rows group by Transactions.Transnumber by default, where the position queries
        /// group by Transactions.Symbol.
        /// </summary>
        List<Position> GetIncomeTransactions(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Transnumber");

        Task<Position> GetPosition(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false);

        List<Position> GetPositionsList(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false);

        /// <summary>
        /// Same parameters as GetPositionsList, returned through a Task; GetPosition also returns a
        /// Task but yields a single Position.
        /// </summary>
        Task<List<Position>> GetPositionsListAsync(Position positionCriteria, string advancedCriteria, string groupFields = "Transactions.Symbol", bool getAssetFields = true, bool getCostFields = false, bool getMarketValueFields = false, bool getMarketValueWithAccruedFields = false, bool getUnrealizedFields = false, bool getUnpaidFields = false, bool getInterestFields = false, bool getContributionFields = false);
    }
}
