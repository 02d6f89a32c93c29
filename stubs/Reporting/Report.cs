// Stand-in for the report object model of an outside reporting library (Reporting.ObjectModelCore),
// which can't be had here. ReportRepository.GetRDLReport names the type and uses none of its members.
namespace Reporting.ObjectModelCore
{
    public class Report
    {
    }
}
