/*
 * Starts the app by loading a settings control through Init and hosting it in a plain form sized
 * to that control.
 */
using System;
using System.Windows.Forms;

namespace TrayService
{
    static class Program
    {
        //程序入口：显示服务设置页
        [STAThread]
        static void Main()
        {
            ServiceControl control = new ServiceControl();
            control.Init();
            Form form = new Form();
            form.ClientSize = control.Size;
            form.Controls.Add(control);
            Application.Run(form);
        }
    }
}
