namespace BusinessBaseCore.Models
{
    /// <summary>
    /// The members of ModelPortfolioRepository that its callers use through this interface.
    /// </summary>
    public interface IModelPortfolioRepository
    {
        ModelPortfolio GetModelPortfolio(string modelPortfolioName);

        ModelPortfolio GetModelPortfolio(int modelPortfolioId);
    }
}
