/*
 * Observable row for one user entry, with each generated property notifying bound views when it
 * changes. The strings start empty, so an instance from the parameterless constructor holds no
 * null text.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DrameTo.Models
{
    public partial class UserLineItem : ObservableObject
    {
        [ObservableProperty]
        private int id;
        [ObservableProperty]
        private string username = string.Empty;
        [ObservableProperty]
        private string groups = string.Empty;
        [ObservableProperty]
        private string description = string.Empty;
        [ObservableProperty]
        private bool viewOnly;

        public UserLineItem()
        {   
        }
        
        /// <summary>
        /// The uname and desc parameters fill Username and Description, and the remaining
        /// parameters map to the properties of the same name.
        /// </summary>
        public UserLineItem(int id, string uname, string groups, string desc, bool viewOnly)
        {
            Id = id;
            Username = uname;
            Groups = groups;
            Description = desc;
            ViewOnly = viewOnly;
        }                
    }
}
