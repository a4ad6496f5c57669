/*
 * Maps contact detail kinds to fixed numeric codes, declared out of numeric order; none is -1.
 */
namespace GarviVo.CommonEnum
{
    public enum ContactInfoCategoryEnum
    {
        none = -1,
        Contact_PhoneNumber = 3,
        Contact_EmailAddressNumber = 4,
        Contact_RelatedName = 23,
        Contact_IM = 13,
        Contact_URL = 22,
        Contact_Date = 12,
        Contact_StreetAddress = 5,
    }
}
