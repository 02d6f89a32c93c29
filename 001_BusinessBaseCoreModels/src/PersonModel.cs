/*
 * Person with first name, last name and email, each marked Required; a DataAnnotations validator
 * reports the listed messages when a rule fails.
 */
using System.ComponentModel.DataAnnotations;

namespace BusinessBaseCore.Models;

public class PersonModel
{
    /// <summary>
    /// MinLength(1) together with StringLength(255) keeps FirstName between 1 and 255 characters.
    /// </summary>
    [Required]
    [MinLength(1, ErrorMessage = "First Name is too short.")]
    [StringLength(255, ErrorMessage = "First Name is too long.")]
    public string FirstName { get; set; }
    

    [Required]
    [StringLength(255, ErrorMessage = "Last Name is too long.")]
    public string LastName { get; set; }

    [Required]
    [EmailAddress]
    public string EmailAddress { get; set; }
}
