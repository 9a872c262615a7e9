using System;
using System.Windows.Forms;
using Microsoft.Win32;
using FundsDetail;
using Ralleto;

namespace Example
{
    // Hosts the controls as a client program does:
    //   Example          the favourites control in organise mode
    //   Example add      the favourites control in add mode
    //   Example ip [a]   the IP box, showing address a; each change is written to standard output
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = new Form();
            Control ctrl;
            if (args.Length > 0 && args[0] == "ip")
            {
                CtrlMaskedIPBox ipBox = new CtrlMaskedIPBox();
                string address = args.Length > 1 ? args[1] : "";
                form.Shown += delegate { ipBox.IPAddress = address; };
                ipBox.TextChanged += delegate { Console.WriteLine(ipBox.IPAddress); };
                ctrl = ipBox;
            }
            else
            {
                // Stand-in for Windows, which always has HKCU\Console: WebSite opens it to toggle
                // LoadConIme on every save and load, and Mono's registry starts empty.
                Registry.CurrentUser.CreateSubKey("Console");
                ctrl = args.Length > 0 && args[0] == "add" ? new CtrlFavorite(true) : new CtrlFavorite();
            }
            form.ClientSize = ctrl.Size;
            form.Controls.Add(ctrl);
            Application.Run(form);
        }
    }
}
