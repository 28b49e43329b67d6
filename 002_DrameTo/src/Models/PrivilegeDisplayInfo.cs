/*
 * Data holder for one privilege's code, name, description and granted flag, with the strings
 * starting empty. The full constructor marks the privilege granted unless isGranted is false,
 * while the parameterless one leaves IsGranted false.
 */
namespace DrameTo.Models
{
    public class PrivilegeDisplayInfo
    {
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Desc { get; set; } = string.Empty;
        
        public PrivilegeDisplayInfo()
        {
        }
        
        public PrivilegeDisplayInfo(string code, string name, string desc, bool isGranted = true)
        {
            Code = code;
            Name = name;
            Desc = desc;
            IsGranted = isGranted;
        }

        public bool IsGranted { get; set; }
    }
}
