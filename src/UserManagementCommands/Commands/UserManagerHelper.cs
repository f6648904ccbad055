/*
 * Keeps an IUserInfos reference and offers ToBool, which turns a loosely typed value into a bool.
 */
using GrapeCity.Forguncy.ServerApi;

namespace UserManagementCommands.Commands
{
    public class UserManagerHelper
    {
        private readonly IUserInfos _userInfos;

        public UserManagerHelper(IUserInfos userInfos)
        {
            _userInfos = userInfos;
        }

        public static bool ToBool(object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool boolValue:
                    return boolValue;
                case string text:
                    // Only "true" or "false" text parses, in any letter case, so "1" or "yes"
                    // gives false here.
                    return bool.TryParse(text, out var result) && result;
                default:
                    return System.Convert.ToDouble(value) != 0;
            }
        }
    }
}
