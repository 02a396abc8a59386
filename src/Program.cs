/*
 * Starts the Windows Forms application on an STA thread and runs a Relatives window built from the
 * command-line arguments.
 */
namespace TelnoRia
{
    static class Program
    {
        [System.STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            System.Windows.Forms.Application.Run(new Relatives(args));
        }
    }
}
