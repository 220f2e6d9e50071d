using ArcGIS.Common;
using CADFramework;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace ArcGIS.Forms
{
    /// <summary>
    /// Signs in with a PKCE code: the sign-in page (kLogin) opens in the browser, and the code the
    /// user pastes is exchanged through kRequestToken. ShowDialog gives true once
    /// localSetting.AuthorizeInfo is filled and saved.
    /// </summary>
    public partial class Login : Window
    {
        // The same client id RefreshToken sends.
        private const string ClientId = "YOUR_CLIENT_ID";
        private string m_szVerifier;
        private string m_szCodeChallenge;

        public Login()
        {
            InitializeComponent();
            Resources = RxEntryPoint<ArcGISLocalSetting>.lanSetting.TransTable;
            NetHelper.GenerateCodeChallenge(out m_szVerifier, out m_szCodeChallenge);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            OpenLoginPage();
        }

        private void Btn_openPage_Click(object sender, RoutedEventArgs e)
        {
            OpenLoginPage();
        }

        private void OpenLoginPage()
        {
            // The page follows the CAD colour theme: COLORTHEME 0 is dark.
            string szStyle = Convert.ToInt32(Cad.SysVar["COLORTHEME"]) == 0 ? "dark" : "light";
            System.Diagnostics.Process.Start(NetHelper.RequestDict[NetHelper.RequestType.kLogin](new string[]
            {
                ClientId, m_szCodeChallenge, szStyle
            }).AbsoluteUri);
        }

        private void Btn_signIn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txt_code.Text))
                return;
            NetHelper.HttpRequestParameters tokenRequest =
                new NetHelper.HttpRequestParameters(null, NetHelper.HttpRequestMethod.GET);
            tokenRequest.Uri = NetHelper.RequestDict[NetHelper.RequestType.kRequestToken](new string[]
            {
                ClientId, Uri.EscapeDataString(txt_code.Text.Trim()), m_szVerifier
            });
            NetHelper.HttpResponseResult httpRslt;
            if (!NetHelper.WebRequestInvoke(tokenRequest, out httpRslt) || httpRslt.StatusCode != System.Net.HttpStatusCode.OK)
            {
                MessageBox.Show(RxEntryPoint<ArcGISLocalSetting>.L("Sign in failed!"));
                return;
            }
            var resultAuth = JsonConvert.DeserializeObject<NetHelper.AuthorizeSuccessed>(httpRslt.Body);
            if (string.IsNullOrEmpty(resultAuth.AccessToken))
            {
                var resultFailed = JsonConvert.DeserializeObject<NetHelper.AuthorizeError>(httpRslt.Body);
                MessageBox.Show(resultFailed.ErrorDetails?.ErrorDescription ?? RxEntryPoint<ArcGISLocalSetting>.L("Sign in failed!"));
                return;
            }
            // RequestTime is read back with Convert.ToDateTime to tell when the refresh token runs
            // out.
            resultAuth.RequestTime = DateTime.Now.ToString();
            RxEntryPoint<ArcGISLocalSetting>.localSetting.AuthorizeInfo = resultAuth;
            RxEntryPoint<ArcGISLocalSetting>.localSetting.SaveToXml();
            DialogResult = true;
            Close();
        }
    }
}
