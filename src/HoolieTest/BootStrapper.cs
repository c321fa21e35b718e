namespace HoolieTest
{
    using System;
    using System.Windows.Forms;
    using MS.Internal.Hoolie.UI;

    public class BootStrapper
    {
        [STAThread]
        private static void Main()
        {
            // Runs the message loop on the single HoolieUI form instance until that form closes.
            Application.Run(HoolieUI.Instance);
        }
    }
}
