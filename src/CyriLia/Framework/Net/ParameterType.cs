/*
 * Where a request parameter goes; explicit values fix each member at 0 to 4.
 */
namespace CyriLia.Framework.Net
{
    public enum ParameterType
    {
        GetOrPost = 0,
        Header = 1,
        Cook = 2,
        Cookie = 3,
        QueryString = 4
    }
}
