// Example: a form hosting DocuWorksControl that opens the file named on the command line.
using System;
using System.Windows.Forms;
using JalraRia;

namespace DocuWorksViewer
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // With no file argument the program prints its usage line and exits with code 2
            // without creating the form.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DocuWorksViewer.exe FILE");
                return 2;
            }
            using (var form = new Form { Text = "DocuWorksViewer" })
            {
                var control = new DocuWorksControl { Dock = DockStyle.Fill };
                form.Controls.Add(control);
                // The load runs once the form is first shown. After printing the result and page
                // count, the form closes itself, so Application.Run returns and Main exits with 0.
                form.Shown += (s, e) =>
                {
                    bool loaded = control.Viewer.LoadFile(args[0]);
                    int pages = 0;
                    // pages is filled through ref and stays 0 if the call leaves it untouched.
                    int info = control.Viewer.GetDocumentInformation(0, ref pages);
                    Console.WriteLine($"LoadFile({args[0]}) = {loaded}; GetDocumentInformation = {info}, pages = {pages}");
                    form.Close();
                };
                Application.Run(form);
                return 0;
            }
        }
    }
}
