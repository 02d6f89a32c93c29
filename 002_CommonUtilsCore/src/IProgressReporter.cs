/*
 * Reports percent progress and text; subscribers set the ref flag to request cancellation.
 */
namespace CommonUtilsCore
{
    public interface IProgressReporter
    {
        event CommonUtilsCore.ProgressReporterDelegate ProgressChanged;
    }

    public delegate void ProgressReporterDelegate(int percentProgress, string progressText, ref bool cancelProgress);

}
