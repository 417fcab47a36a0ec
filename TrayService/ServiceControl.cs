/*
 * Edits the stamp, font and time-stamp settings of the signing service. Init reads three delimited
 * configuration strings from AssistUtil and fills the controls, mapping stored codes to the
 * Chinese combo-box captions. btnOk_Click maps the captions back through GetStampType and
 * GetLocalStampType and hands everything to AssistUtil.SaveConfigInfo. Refresh reloads the
 * configuration before calling Init again. The constructor only builds and rescales the controls,
 * so a caller must run Init or Refresh before any stored values appear.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TrustStampLib;
using TrustReader;

namespace TrayService
{
    public partial class ServiceControl : UserControl
    {
        public ServiceControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent because it reads the fonts of controls that method
            // creates.
            ScaleTextControl();
        }

        //界面初始化
        public void Init()
        {
            try
            {
                //印章配置信息
                string config = AssistUtil.GetStampConfig();
                //字体设置信息
                string fontconfig = AssistUtil.GetFontConfig();
                //时间戳配置信息
                string tsa = AssistUtil.GetTSAConfig();

                //分割获取配置信息
                string[] splitChar = new string[] { "@@" };
                // Empty fields are kept, so an empty value such as a time-stamp URL keeps every
                // later field at its index.
                char[] splitChar1 = new char[] { '|' };
                // Stamp fields by index: 0 transparency flag, 1 alpha text, 2 stamp type, 3 extra
                // stamp list, 4 vendor code. A string with too few fields throws
                // IndexOutOfRangeException.
                string[] configInfos = config.Split(splitChar, StringSplitOptions.None);
                string[] fontConfigInfos = fontconfig.Split(splitChar1, StringSplitOptions.None);
                string[] tsaConfigInfos = tsa.Split(splitChar, StringSplitOptions.None);

                //印章设置
                cbUseAlpha.Checked = Convert.ToBoolean(configInfos[0]); //是否使用透明印章
                cobAlphaVal.Text = configInfos[1];   //透明度
                InitCobStampType(configInfos[2], configInfos[3]);    //印章类型
                InitCobSealType(configInfos[4]);     //印章厂家

                //字体设置
                cobFontType.Text = fontConfigInfos[0];
                cobFontSize.Text = fontConfigInfos[1];
                cobFontLine.Text = fontConfigInfos[2];

                //时间戳设置
                tbTsaUrl.Text = tsaConfigInfos[0];
                // Convert.ToBoolean accepts only "True" or "False", case-insensitive; any other
                // text throws FormatException.
                cbIsTsa.Checked = Convert.ToBoolean(tsaConfigInfos[1]);     //是否打开时间戳服务
            }
            catch (Exception ex)
            {
                // Any failure stops filling partway, so controls after the failing field keep
                // their previous values.
                SystemLogger.Log("Init", ex);
            }
        }

        //根据当前屏幕缩放比例设置字体大小
        private void ScaleTextControl()
        {
            int dpix = 0, dpiy = 0;
            ImageUtil.SystemDpi(ref dpix, ref dpiy);
            // Each font size is divided by this factor. For example, a factor of 1.25 turns a 10.5
            // pt font into 8.4 pt.
            float scaling = ImageUtil.Scaling(dpix);
            // Only the direct children of the three group boxes and the two buttons are rescaled;
            // textName and the group-box captions keep their designer fonts.
            foreach (Control control in groupBox1.Controls)
            {
                SetFontSize(control, scaling);
            }
            foreach (Control control in groupBox2.Controls)
            {
                SetFontSize(control, scaling);
            }
            foreach (Control control in groupBox4.Controls)
            {
                SetFontSize(control, scaling);
            }
            SetFontSize(btnOk, scaling);
            SetFontSize(btnRestart, scaling);
        }

        //设置控件的字体大小
        private void SetFontSize(Control control, float scale)
        {
            try
            {
                float size = control.Font.Size;
                string familyName = control.Font.FontFamily.Name;
                // Each call divides again, so running the scaling twice would shrink the fonts
                // twice.
                size = size / scale;
                // The style is always forced to Regular, so any bold or italic on the control is
                // lost. If the size is invalid, the constructor throws and the control keeps its
                // old font.
                control.Font = new System.Drawing.Font(familyName, size, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            }
            catch(Exception ex)
            {
                SystemLogger.Log("SetFontSize", ex);
            }
        }

        //印章厂家下拉列表可见性
        private void ShowSealType(bool visible)
        {
            textSeal.Visible = visible;
            cobSealType.Visible = visible;
        }

        //初始化印章类型显示
        private void InitCobStampType(string stampType, string exterStamp)
        {
            try
            {
                // Any stamp type without a case leaves the current text in place, although the
                // suffix below can still be appended.
                switch (stampType)
                {
                    case "LocalStamp":
                        cobStampType.Text = "单机印章";
                        break;
                    case "CloudStamp":
                        cobStampType.Text = "云印章";
                        break;
                    case "EnterpriseStamp":
                        cobStampType.Text = "企业印章";
                        break;
                    case "ScanStamp":
                        cobStampType.Text = "扫码印章";
                        break;
                    case "DigitalStamp":
                        cobStampType.Text = "证书CN印章";
                        break;
                }

                // A LocalStamp entry whose extra list contains DigitalStamp becomes "单机印章+证书CN印章",
                // the fifth list entry.
                if (exterStamp.Contains("DigitalStamp"))
                {
                    cobStampType.Text += "+证书CN印章";
                }

                // The vendor row is shown only for LocalStamp and hidden again after a reload
                // to any other mode.
                ShowSealType(stampType == "LocalStamp");
            }
            catch
            {
            }
        }

        //初始化印章厂家显示
        private void InitCobSealType(string userType)
        {
            try
            {
                // The order matters because "36" contains "3". Tracing the saved codes: "34|80"
                // matches GDCA, "36" is caught before the "3" test, and "39|3" reaches 金格. Any
                // other code leaves the text unchanged.
                if (userType == "0")
                {
                    cobSealType.Text = "默认印章";
                }
                else if (userType.Contains("34") || userType.Contains("80"))
                {
                    cobSealType.Text = "GDCA印章";
                }
                else if (userType == "36")
                {
                    cobSealType.Text = "翔晟印章";
                }
                else if (userType.Contains("39") || userType.Contains("3"))
                {
                    cobSealType.Text = "金格印章";
                }
            }
            catch
            {
            }
        }

        //获取印章类型实际参数
        private string GetStampType(string stampType)
        {
            // Inverse of InitCobStampType's captions; an empty or unknown caption falls back to
            // CloudStamp.
            string str = "CloudStamp";
            try
            {
                switch (stampType)
                {
                    case "单机印章":
                        str = "LocalStamp";
                        break;
                    case "云印章":
                        str = "CloudStamp";
                        break;
                    case "企业印章":
                        str = "EnterpriseStamp";
                        break;
                    case "扫码印章":
                        str = "ScanStamp";
                        break;
                    case "证书CN印章":
                        str = "DigitalStamp";
                        break;
                    case "单机印章+证书CN印章":
                        str = "DigitalLocalStamp";
                        break;
                }
            }
            catch
            {
            }

            return str;
        }

        //获取印章厂家实际参数
        private string GetLocalStampType(string sealType)
        {
            // Produces exactly the codes InitCobSealType recognises. An unknown or empty caption
            // saves "0".
            string str = "0";
            try
            {
                switch (sealType)
                {
                    case "默认印章":
                        str = "0";
                        break;
                    case "GDCA印章":
                        str = "34|80";
                        break;
                    case "翔晟印章":
                        str = "36";
                        break;
                    case "金格印章":
                        str = "39|3";
                        break;
                }
            }
            catch
            {
            }

            return str;
        }

        //保存配置信息
        private void btnOk_Click(object sender, EventArgs e)
        {
            try
            {
                //印章配置   
                bool use = cbUseAlpha.Checked;
                string alpha = cobAlphaVal.Text;
                string stampType = GetStampType(cobStampType.Text);
                // The vendor code is saved even when its row is hidden because the stamp type is
                // not LocalStamp.
                string userType = GetLocalStampType(cobSealType.Text);

                //字体配置
                string fontSize = cobFontSize.Text;
                string fontType = cobFontType.Text;
                string fontLine = cobFontLine.Text;
                // Joined with '|' in the same order Init splits it: type, size, weight. A value
                // that itself contains '|' would shift the later fields.
                string fontConfig = fontType + "|" + fontSize + "|" + fontLine;
                
                //时间戳配置
                string tsa = tbTsaUrl.Text;
                bool isTsa = cbIsTsa.Checked;

                bool res = AssistUtil.SaveConfigInfo(use, alpha, stampType, userType, fontConfig, tsa, isTsa);
                string show = res ? "保存成功" : "保存失败";
                // Reports only SaveConfigInfo's result. The controls are not reloaded, so they
                // show what the user entered, not what was stored.
                MessageBox.Show(show);
            }
            catch(Exception ex)
            {
                MessageBox.Show("保存失败");
                SystemLogger.Log("btnOk_Click", ex);
            }
        }

        //重启签章服务
        private void btnRestart_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show("是否重启签章服务", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            // Cancel or closing the dialog leaves the service untouched.
            if (dr != DialogResult.OK)
            {
                return;
            }

            bool restart = AssistUtil.RestartService();
            if (restart)
            {
                MessageBox.Show("重启成功");
            }
            else
            {
                MessageBox.Show("重启失败");
            }
        }

        private void ServiceControl_Paint(object sender, PaintEventArgs e)
        {

        }

        //画边框
        private void panelCert_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Draws a one-pixel solid border of the same colour on all four sides of the
                // panel's client area.
                ControlPaint.DrawBorder(e.Graphics, panelCert.ClientRectangle,
                    Color.FromArgb(255, 211, 211, 211), 1, ButtonBorderStyle.Solid,
                    Color.FromArgb(255, 211, 211, 211), 1, ButtonBorderStyle.Solid,
                    Color.FromArgb(255, 211, 211, 211), 1, ButtonBorderStyle.Solid,
                    Color.FromArgb(255, 211, 211, 211), 1, ButtonBorderStyle.Solid);
            }
            catch
            {
            }
        }

        //重载配置文件
        public new void Refresh()
        {
            try
            {
                // The reload runs before Init so that the controls are refilled after it; if
                // ReLoadConfig throws, Init is skipped and the error is logged.
                AssistUtil.ReLoadConfig();
                Init();
            }
            catch (Exception ex)
            {
                SystemLogger.Log("Refresh", ex);
            }

        }

        //刷新界面
        private void picRefresh_Click(object sender, EventArgs e)
        {
            // Resolves to this class's Refresh, reloading the configuration rather than only
            // repainting.
            Refresh();
        }
    }
}
