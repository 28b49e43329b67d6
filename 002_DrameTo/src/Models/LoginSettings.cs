/*
 * Holds four login fields as strings that validate themselves through data annotations. The
 * CommunityToolkit source generator turns each private field into an observable property.
 * NotifyDataErrorInfo makes every assignment run that property's validators, and the errors
 * collect in the ObservableValidator base. Callers read those errors through AreErrorsPresent and
 * GetAllErrors.
 */
using static BeldaVo.NetworkSettings;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DrameTo.Validation;

namespace DrameTo.Models
{
    public partial class LoginSettings : ObservableValidator
    {
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_IpAddressRequired")]
        [ValidIPv4]
        private string ip;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_UsernameRequired")]
        private string uname;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_PasswordRequired")]
        [MinLength(5, ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_PasswordMinLength")]
        [MaxLength(20, ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_PasswordMaxLength")]
        [ValidPasswordCharsUsed]
        private string pswd;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_ControlPortRequired")]
        [ValidInteger(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_InvalidInteger")]
        private string cport;
        
        public LoginSettings(string ip, string uname, string pswd, string cport)
        {
            Ip = ip;
            Uname = uname;
            Pswd = pswd;
            Cport = cport;
        }

        /// <summary>
        /// The empty strings are assigned through the properties, so validation runs at once and a
        /// new instance already reports the Required errors.
        /// </summary>
        public LoginSettings()
        {
            Ip = string.Empty;
            Uname = string.Empty;
            Pswd = string.Empty;
            Cport = string.Empty;
        }

        public bool AreErrorsPresent()
        {
            return HasErrors;
        }

        public List<IEnumerable<ValidationResult>> GetAllErrors()
        {
            // Returns one error sequence per property, always in the order Ip, Uname, Pswd, Cport.
            // A property with no errors adds an empty sequence and is not left out.
            return [GetErrors(nameof(Ip)), GetErrors(nameof(Uname)), GetErrors(nameof(Pswd)), GetErrors(nameof(Cport))];
        }
    }    
}
