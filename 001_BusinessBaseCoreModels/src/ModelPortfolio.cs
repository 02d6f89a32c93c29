namespace BusinessBaseCore.Models
{
    /// <summary>
    /// Header and details together; either part may be null.
    /// </summary>
    public class ModelPortfolio
    {
        /// <summary>
        /// Header of Model Portfolio
        /// </summary>
        public ModelPortfolioHeader? ModelPortfolioHeader { get; set; }

        /// <summary>
        /// Details of Model Portfolio 
        /// </summary>
        public IList<ModelPortfolioDetails>? ModelPortfolioDetails { get; set; }

    }
}
