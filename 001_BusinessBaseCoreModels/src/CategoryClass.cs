/*
 * Record of a category code, its description and its group.
 */
namespace BusinessBaseCore.Models;

public class CategoryClass
    {
        public string Category { get; set; }

        public string Description { get; set; }

        public string CategoryGroup { get; set; }
    }
