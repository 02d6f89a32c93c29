/*
 * Single-field holder for an activity name string.
 */
namespace BusinessBaseCore.Models;

public class ActivityClass
    {
        public string Activity { get; set; }
    }
