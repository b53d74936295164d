using System.IO;
using System.Text;
using System.Threading;

namespace TelriNia.Xrm.PowerPack.Tests
{
    /// <summary>
    /// A trace that holds its plug-in run at the first line until released, so that another run
    /// of the same plug-in instance can take place in between, as on a busy CRM server.
    /// </summary>
    public class PausingWriter : TextWriter
    {
        public readonly ManualResetEvent Reached = new ManualResetEvent(false);
        public readonly ManualResetEvent Release = new ManualResetEvent(false);

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public override void WriteLine(string value)
        {
            Reached.Set();
            // Manual-reset events stay set, so only the first line waits and later lines pass
            // straight through. The text itself is discarded.
            Release.WaitOne();
        }
    }
}
