/*
 * Checks that a non-empty string equals the value of another property, named by PropertyName, on
 * the same object instance. The error text comes either from a literal message or from a resource
 * type and entry name.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace DrameTo.Validation;

public sealed class IsMatchAttribute: ValidationAttribute
{
    public IsMatchAttribute(string propertyName, string errorMessage)
    {
        PropertyName = propertyName;
        ErrorMessage = errorMessage;
    }

    public IsMatchAttribute(string propertyName, Type errorMessageResourceType, string errorMessageResourceName)
    {
        PropertyName = propertyName;
        ErrorMessageResourceType = errorMessageResourceType;
        ErrorMessageResourceName = errorMessageResourceName;
    }

    public string PropertyName { get; }

    protected override ValidationResult? IsValid(
        object? value, System.ComponentModel.DataAnnotations.ValidationContext validationContext)
    {
        // Null, non-string and empty values pass, so a field left blank is not reported as a
        // mismatch.
        if (value is not string stringValue || string.IsNullOrEmpty(stringValue))
            return ValidationResult.Success;
        
        // If no property has that name, the chain yields null, and every non-empty string then
        // fails.
        var valueToComparedWith = validationContext.ObjectInstance
            .GetType()?
            .GetProperty(PropertyName)?
            .GetValue(validationContext.ObjectInstance);
        
        // string.Equals(object) only matches another string with the same characters, so "12"
        // against an int 12 fails.
        return stringValue.Equals(valueToComparedWith) 
            ? ValidationResult.Success 
            : new ValidationResult(FormatErrorMessage(validationContext.DisplayName));
    }
}
