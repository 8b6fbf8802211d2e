/*
 * Reads model names, a version, and a deployment per target environment from drivers and their
 * deployments.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Talmevio.Contracts
{
    public static class DriverExtensions
    {
        public static IEnumerable<string> GetModels(this Driver driver)
        {
            return driver.Deployments.Select(m => m.Model);
        }

        public static Version GetVersion(this Deployment deployment)
        {
            if(deployment is {Version:{}} d && 
               Version.TryParse(d.Version.Split(',').Last(), out var version)
                )
                return version;

            return new Version(0,0,0,1);
        }

        public static Deployment GetDeploymentByTargetEnvironment(this Driver driver, TargetEnvironment targetEnvironment)
        {
            // Returns null when no deployment's environment equals the given one.
            return driver.Deployments.FirstOrDefault(d => d.TargetEnvironment.Equals(targetEnvironment));
        }
    }
}
