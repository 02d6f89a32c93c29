/*
 * Carries a request id. ShowRequestId is true only when that id is neither null nor empty.
 */
using System;

namespace BusinessBaseCore.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }

        public bool ShowRequestId => !String.IsNullOrEmpty(RequestId);
    }
}
