using System.Windows.Forms;

namespace Norderen4
{
    // Stand-in for Norderen 4, the program that the setup installs: a window titled "Norderen 4"
    // and nothing more, so that "Start Norderen now" can be seen.
    internal static class Program
    {
        private static void Main()
        {
            Application.Run(new Form { Text = "Norderen 4" });
        }
    }
}
