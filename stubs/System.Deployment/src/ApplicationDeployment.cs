// Stand-in for ClickOnce's ApplicationDeployment (System.Deployment), which Mono lacks.
// Programs here are never deployed through ClickOnce.
namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed
        {
            get { return false; }
        }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidOperationException("The application was not deployed through ClickOnce."); }
        }

        public string DataDirectory
        {
            get { return null; }
        }
    }
}
