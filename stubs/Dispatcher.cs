// Stand-in for Silverlight's System.Windows.Threading.Dispatcher, the UI thread's queue:
// with no UI thread here, BeginInvoke runs the delegate at once on the caller's thread.
using System;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        public void BeginInvoke(Delegate d, params object[] args)
        {
            d.DynamicInvoke(args);
        }
    }
}
