using System;
using System.IO;
using System.Windows.Forms;

namespace EvnoTia.Common
{
    /// <summary>
    /// Appends each error to ErrorLog.txt in the running program's folder. A severe error is also
    /// shown to the user in a message box.
    /// </summary>
    public static class ErrorLog
    {
        public static void LogError(string message, bool isSevere)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message + Environment.NewLine);

            if (isSevere)
                MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
