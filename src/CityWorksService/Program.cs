using System.ServiceProcess;

namespace CityWorksService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Runs under the Service Control Manager, not as a console program.
            ServiceBase[] ServicesToRun;
		    ServicesToRun = new ServiceBase[] 
			    { 
				    new svcCityWorks() 
			    };
		    ServiceBase.Run(ServicesToRun);
        }
    }
}
