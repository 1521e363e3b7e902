using System;
using System.ServiceProcess;
using ICSharpCode.SharpZipLib.Zip;


namespace DorbeTix.Helpers
{
    public  static class ServiceUtil
    {
        /// <summary>
        /// Determine if the service is running or starting
        /// </summary>
        /// <param name="name">Service Name</param>
        /// <returns>true if the service exists and is running or start pending</returns>
        public static bool IsRun(string name)
        {
            bool result_bool = false;
            
            try
            {
                // Existence is checked first so a missing service returns false instead of relying
                // on the constructor; any other error also yields false.
                if (!ServiceIsExisted(name))
                    return false;

                ServiceController service = new ServiceController(name);

                // StartPending counts as running, so a caller may see true before the service
                // actually accepts requests.
                if (service.Status == ServiceControllerStatus.Running ||
                    service.Status == ServiceControllerStatus.StartPending)
                {
                    result_bool = true;
                }

                service.Close();
            }
            catch
            {
                result_bool = false;
            }

            return result_bool;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        /// <returns></returns>
        public static bool StarService(string name)
        {
            try
            {
                ServiceController service = new ServiceController(name);

                // Start the service if the current status is stopped or stopping.
                if ((service.Status == ServiceControllerStatus.Stopped) || (service.Status == ServiceControllerStatus.StopPending))
                {
                    // A stopping service cannot be started until it has stopped.
                    service.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 10));
                    service.Start();

                    // Waits up to 10 s; a timeout throws System.ServiceProcess.TimeoutException
                    // rather than returning false.
                    service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));

                }
                service.Close();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Determine if the service is Exist
        /// </summary>
        /// <param name="serviceName">ServiceName</param>
        /// <returns></returns>
        public static bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController s in services)
            {
                // Compares names without regard to case; display names are not matched.
                if (s.ServiceName.ToLower() == serviceName.ToLower()) return true;
            }
            return false;
        }
    }
}
