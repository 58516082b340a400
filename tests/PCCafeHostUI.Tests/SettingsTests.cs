/*
 * Checks two things. Config's login setters must persist, so a newly made Settings instance reads
 * the new values. Every resource string the code looks up must exist, including one for each
 * negative ErrorCode member.
 */
using System;
using System.Linq;
using PCCafeHostUI.Contexts;
using Xunit;

namespace PCCafeHostUI.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedLoginValuesComeBackFromAFreshSettingsInstance()
        {
            // The real user settings are read first and restored in finally, because the test
            // saves to the same store the program uses and would otherwise leave its values
            // behind.
            Properties.Settings before = new Properties.Settings();
            string id = before.PreviousLoginID, key = before.LoginTempKey;
            bool autoLogin = before.AutoLogin;
            try
            {
                Config.Instance.PreviousLoginID = "cafe01";
                // Negating the stored flag guarantees a change whatever it was before.
                Config.Instance.AutoLogin = !autoLogin;
                Config.Instance.LoginTempKey = "saved-key";

                // A new instance loads from the saved store instead of sharing Settings.Default's
                // in-memory values, so matching values show that Save wrote them.
                Properties.Settings fresh = new Properties.Settings();
                Assert.Equal("cafe01", fresh.PreviousLoginID);
                Assert.Equal(!autoLogin, fresh.AutoLogin);
                Assert.Equal("saved-key", fresh.LoginTempKey);
            }
            finally
            {
                Config.Instance.PreviousLoginID = id;
                Config.Instance.AutoLogin = autoLogin;
                Config.Instance.LoginTempKey = key;
            }
        }

        [Fact]
        public void EveryResourceKeyTheCodeReadsIsFound()
        {
            string[] keys =
            {
                "Popup_EnvInitFail_Title", "Popup_EnvInitFail_Main", "Popup_EnvInitFail_Desc_ConnectServiceFail",
                "Popup_EnvInitFail_Desc_LaunchServiceFail", "Popup_Exception_Title", "Popup_Exception_Main",
                "Popup_Exception_Desc", "Popup_LoginFail_Title", "Popup_LoginFail_Main", "Popup_LoginFail_Desc",
                "Popup_IPDeleteFail_Title", "Popup_IPDeleteFail_Main", "Popup_IPDeleteFail_Desc", "UI_Page_Login_ID",
                "UI_Page_SystemInit_Des_CheckNetwork", "UI_Page_SystemInit_Des_Connect",
                "UI_Page_SystemInit_Des_CheckService", "UI_Page_SystemInit_Des_StartService",
                "UI_Page_SystemInit_Des_WaitServiceLoading", "UI_Page_SystemInit_Noti_WaitServiceLoading",
            };
            // SocketClient looks a failure's text up by the ErrorCode member's name.
            var errorKeys = Enum.GetValues(typeof(ErrorCode)).Cast<ErrorCode>()
                .Where(code => code < 0)
                .Select(code => "ErrorCode_" + Enum.GetName(typeof(ErrorCode), code));

            var missing = keys.Concat(errorKeys)
                .Where(key => string.IsNullOrEmpty(Properties.Resources.ResourceManager.GetString(key)));
            Assert.Empty(missing);
        }
    }
}
