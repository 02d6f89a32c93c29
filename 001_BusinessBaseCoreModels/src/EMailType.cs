/*
 * Declares four private integer codes, numbered 0 to 3, for mail options, and has no public
 * members.
 */
using System.ComponentModel.DataAnnotations;
using Dapper.Contrib.Extensions;


namespace BusinessBaseCore.Models
{
    public class EMailType
    {
        int emtNotes = 0;
        int emtMAPI = 1;
        int emtOutlook = 2;
        int emtSMTP = 3;


    }


}
