/*
 * Settable record of an add-in's name, registration flag and codes.
 */
namespace BusinessBaseCore.Models {
    public class AddIn
    {
        public string AddInName { get; set; }
        public bool Registered { get; set; }
        public string RegistrationCode { get; set; }
        public string ProductCode { get; set; }
    }
}
