using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DrameTo.Validation;

/// <summary>
/// ValidPasswordCharsUsed attribute: a password may hold only letters, digits and ~@#$.
/// A null or empty value passes, leaving emptiness to Required.
/// </summary>
public sealed class ValidPasswordCharsUsedAttribute : ValidationAttribute
{
    private const string PasswordInvalidCharsProperty = nameof(Resources.Resources.Validation_PasswordInvalidChars);
    private const string AllowedSpecialChars = "~@#$";

    public ValidPasswordCharsUsedAttribute()
    {
        ErrorMessageResourceType = typeof(Resources.Resources);
        ErrorMessageResourceName = PasswordInvalidCharsProperty;
    }

    protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        => value is not string password || password.All(c => char.IsAsciiLetterOrDigit(c) || AllowedSpecialChars.Contains(c))
            ? ValidationResult.Success
            : new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
}
