using System.Threading;
using System.Threading.Tasks;

namespace CALRIVEX.control.GUI.LPanel
{
    /// <summary>
    /// A background fetch and the token that can cancel it.
    /// </summary>
    public class ClsTaskManage
    {
        public Task t;
        public CancellationTokenSource cts = new CancellationTokenSource();
    }
}
