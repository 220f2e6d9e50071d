/*
 * Provides a modal message dialog with translated button labels. The static Show overloads create
 * the window, place it over a visible owner or in the centre of the screen, fill it through
 * InitializeMessageBox and return the result of ShowDialog. InitializeMessageBox chooses an icon
 * layout or a subtitle layout and sets up one or two buttons. Closing is refused until a button
 * handler has set DialogResult.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Setup
{
    /// <summary>
    /// imessagebox.xaml 的交互逻辑
    /// </summary>
    public partial class iMessageBox : Window
    {
        #region Enumeration
        /// <summary>
        /// OK and Ok both give a single button. Ok labels it with the literal "OK" and is the only
        /// button type that never reads the translator.
        /// </summary>
        public enum ENUM_MSGBUTTON
        {
            OKCANCEL, OK, YESNO, YES, Ok
        }
        public enum ENUM_ICONTYPE
        {
            ATTENTION, ERROR, NONE
        }
        /// <summary>
        /// The values are used as tab indexes of tbl_container (IMGMSG 0, SUBTITLEMSG 1), so their
        /// order must match the tabs.
        /// </summary>
        enum ENUM_DIALOGTYPE
        {
            IMGMSG, SUBTITLEMSG
        }
        #endregion

        #region Fields

        private TranslateHelper m_trans;
        #endregion

        #region Private Method
        /// <summary>
        /// prevent iMessagebox from window before getting the message result.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing from the title bar or with Alt+F4 is cancelled while DialogResult is unset;
            // the button handlers set it first, so their Close goes through.
            if (!DialogResult.HasValue)
                e.Cancel = true;
        }

        private void Btn_confirm_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="objTrans"></param>
        private iMessageBox(TranslateHelper objTrans) 
        {
            InitializeComponent();
            // Null when the ownerless Show is used; then only the Ok button type works, because
            // every other type reads labels from m_trans.
            this.m_trans = objTrans;
        }

        /// <summary>
        /// to show iMessageBox modely
        /// </summary>
        /// <param name="win"></param>
        /// <param name="szMsg"></param>
        /// <param name="szTitle"></param>
        /// <param name="eButtonType"></param>
        /// <param name="eIconType"></param>
        /// <returns>dialog if show modely</returns>
        public static bool? Show(Window win, TranslateHelper objTrans, string szMsg, string szTitle, ENUM_MSGBUTTON eButtonType,
            ENUM_ICONTYPE eIconType = ENUM_ICONTYPE.NONE, double? dDlgWidth = null)
        {
            iMessageBox iMsgbox = new iMessageBox(objTrans);
            // A window becomes the owner only if it is visible. A hidden or null window leaves the
            // dialog unowned and centred on screen.
            iMsgbox.Owner = (win?.Visibility == Visibility.Visible) ? win : null;
            if (iMsgbox.Owner != null)
            {
                iMsgbox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                iMsgbox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            iMsgbox.Title = szTitle;
            iMsgbox.InitializeMessageBox(szMsg, szTitle, eButtonType, eIconType);
            // The icon is copied from the given window even when that window was not used as
            // owner, and it is null when win is null.
            iMsgbox.Icon = win?.Icon;
            if (dDlgWidth != null)
            {
                // The width is applied after InitializeMessageBox, so a given width overrides the
                // layout's width.
                iMsgbox.Width = (double)dDlgWidth;
            }
            return iMsgbox.ShowDialog();
        }

        /// <summary>
        /// to show iMessageBox modely without owner, in the center of the screen
        /// </summary>
        /// <param name="szMsg"></param>
        /// <param name="szTitle"></param>
        /// <param name="eButtonType"></param>
        /// <returns>dialog result</returns>
        public static bool? Show(string szMsg, string szTitle, ENUM_MSGBUTTON eButtonType)
        {
            iMessageBox iMsgbox = new iMessageBox(null);
            iMsgbox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            iMsgbox.Title = szTitle;
            iMsgbox.InitializeMessageBox(szMsg, szTitle, eButtonType);
            return iMsgbox.ShowDialog();
        }
        #endregion

        /// <summary>
        /// from Show.
        /// </summary>
        /// <param name="szMsg"></param>
        /// <param name="szTitle"></param>
        /// <param name="eButtonType"></param>
        /// <param name="eIconType"></param>
        private void InitializeMessageBox(string szMsg, string szTitle, ENUM_MSGBUTTON eButtonType, 
            ENUM_ICONTYPE eIconType = ENUM_ICONTYPE.NONE)
        {
            Title = szTitle;
            txt_message.Text = szMsg;
            // With an icon, the image tab is shown and the message goes into txt_message.
            // Otherwise the subtitle tab is used and the message is split on '|'.
            if (eIconType != ENUM_ICONTYPE.NONE)
            {
                tbl_container.SelectedIndex = (int)ENUM_DIALOGTYPE.IMGMSG;
                img_icon.Source = GetIconImageSource(eIconType);
            }
            else
            {
                tbl_container.SelectedIndex = (int)ENUM_DIALOGTYPE.SUBTITLEMSG;
                // "Title|Body" shows Title as the subtitle and Body below it, aligned to the top.
                // Text without '|' drops the subtitle row and shows the whole text. With more
                // pieces, as in "a|b|c", only a and b appear.
                string[] szSubMessage = szMsg.Split('|');
                if (szSubMessage.Length == 1)
                {
                    grd_subContainer.RowDefinitions.RemoveAt(0);
                    lbl_subtitle.Visibility = Visibility.Collapsed;
                    txt_subMessage.Text = szSubMessage[0];
                }
                else
                {
                    lbl_subtitle.Content = szSubMessage[0];
                    txt_subMessage.Text = szSubMessage[1];
                    txt_subMessage.VerticalAlignment = VerticalAlignment.Top;
                }
            }

            // Two-button types take both labels from the translator, either Yes/No or Ok/Cancel.
            // Single-button types hide the cancel button.
            switch (eButtonType)
            {
                case ENUM_MSGBUTTON.OKCANCEL:
                case ENUM_MSGBUTTON.YESNO:
                    btn_confirm.Content = eButtonType == ENUM_MSGBUTTON.YESNO ? 
                        m_trans.L(TranslateHelper.ENUM_Translate.BTN_Yes):m_trans.L(TranslateHelper.ENUM_Translate.BTN_Ok);
                    btn_cancel.Content = eButtonType == ENUM_MSGBUTTON.YESNO? 
                        m_trans.L(TranslateHelper.ENUM_Translate.BTN_No):m_trans.L(TranslateHelper.ENUM_Translate.BTN_Cancel);
                    break;
                case ENUM_MSGBUTTON.OK:
                case ENUM_MSGBUTTON.YES:
                case ENUM_MSGBUTTON.Ok:
                    
                    if (eButtonType == ENUM_MSGBUTTON.Ok)
                    {
                        btn_confirm.Content = "OK";
                        
                    }
                    else
                    {
                        btn_confirm.Content = eButtonType == ENUM_MSGBUTTON.YES ?
                        m_trans.L(TranslateHelper.ENUM_Translate.BTN_Yes) : m_trans.L(TranslateHelper.ENUM_Translate.BTN_Ok);
                    }
                    btn_cancel.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        private System.Windows.Media.ImageSource GetIconImageSource(ENUM_ICONTYPE eIconType)
        {
            switch (eIconType)
            {
                case ENUM_ICONTYPE.ATTENTION:
                    // The bitmaps are read from the Resources folder beside the executable on each
                    // call. NONE and unknown values yield null, though InitializeMessageBox calls
                    // this only for a real icon type.
                    return ImageHelper.GetImageSource(new System.Drawing.Bitmap(
                        AppDomain.CurrentDomain.BaseDirectory + "Resources\\attention.bmp"));
                case ENUM_ICONTYPE.ERROR:
                    return ImageHelper.GetImageSource(new System.Drawing.Bitmap(
                        AppDomain.CurrentDomain.BaseDirectory + "Resources\\error.bmp"));
                case ENUM_ICONTYPE.NONE:
                    break;
                default:
                    break;
            }
            return null;
        }
    }
}
