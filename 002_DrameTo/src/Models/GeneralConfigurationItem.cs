/*
 * Pairs a name with a value, both strings, whose init-only setters fix them once the object is
 * constructed or initialized.
 */
namespace DrameTo.Models
{
    public class GeneralConfigurationItem
    {
        public GeneralConfigurationItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; init; }
        public string Value { get; init; }
    }
}
