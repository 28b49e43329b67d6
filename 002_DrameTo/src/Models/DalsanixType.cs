/*
 * Stores a type code and, when that code is non-empty, derives a localized display name and an
 * enum id from it. The code equal to Constants.SUNELLHISICODE maps to Hisilicon, and every other
 * non-empty code maps to NDAA.
 */
using DrameTo.Helpers;
using DrameTo.Localization;

namespace DrameTo.Models
{
    public class DalsanixType
    {
        public string Name { get; set; } = string.Empty;
        public Constants.DalsanixTypeId Id { get; set; }
        public string Code { get; set; } = string.Empty;

        public DalsanixType(string code)
        {
            // A null or empty code leaves Code and Name empty and Id at the enum's default value.
            if (!string.IsNullOrEmpty(code))
            {
                Code = code;
                if (code == Constants.SUNELLHISICODE)
                {
                    Name = LocalizationManager.Instance["Model.CameraServices.HISILICON"];
                    Id = Constants.DalsanixTypeId.Hisilicon;
                }
                else
                {
                    Name = LocalizationManager.Instance["Model.CameraServices.NDAA"];
                    Id = Constants.DalsanixTypeId.NDAA;
                }
            }
        }
    }
}
