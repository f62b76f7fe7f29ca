/*
 * Converts Pascal-case property names to dash-separated lower case, so "FooBar" becomes "foo-bar".
 */
namespace StarTaker.Utility
{
    public class DashCasePropertyNamesContractResolver : DelimiterCasePropertyNamesContractResolver
    {
        protected override char GetDelimiterCore()
        {
            return '-';
        }
    }
}
