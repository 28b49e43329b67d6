/*
 * Rejects a value that does not parse as a 32-bit integer. The message comes from the localized
 * resource entry set in the constructor.
 */
using System.ComponentModel.DataAnnotations;

namespace DrameTo.Validation;

/// <summary>
/// ValidInteger attribute encapsulating validation rules of int string inputs
/// </summary>
public sealed class ValidIntegerAttribute : ValidationAttribute
{
    private const string InvalidIntegerProperty = nameof(Resources.Resources.Validation_InvalidInteger);
    public ValidIntegerAttribute()
    {
        ErrorMessageResourceType = typeof(Resources.Resources);
        ErrorMessageResourceName = InvalidIntegerProperty;
    }
    
    /// <summary>
    /// The value must be a string or null. Null, "" and "4.2" fail, "-7" passes, and "3000000000"
    /// fails because it overflows int.
    /// </summary>
    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext) 
        => int.TryParse((string)value!, out _)
            ? ValidationResult.Success
            : new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
}
