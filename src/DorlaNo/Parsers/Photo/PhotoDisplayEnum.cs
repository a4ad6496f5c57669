/*
 * Marks a photo as shown, hidden or deleted, numbered 0 to 2.
 */
namespace DorlaNo.Parsers.Photo
{
    public enum PhotoDisplayEnum
    {
        Show, //必须小于2，主要是为了和PhotoConfigEnum在提取超过2G时区分开，必须想显示保持一致
        Hidden,
        Delete
    }
}
