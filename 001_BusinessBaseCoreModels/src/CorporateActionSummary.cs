/*
 * Groups a corporate action's preview rows, execution result and old positions with symbol counts
 * that start at zero.
 */
using System.Collections.Generic;

namespace BusinessBaseCore.Models
{
    public class CorporateActionSummary
    {
        public IList<CorporateActionPreview> caPreviewList;
        public CorporateActionResult caResult;
        public IList<Transactions> oldPositions;
        public int ToSymbols = 0;
        public int FromSymbols = 0;
    }

}
