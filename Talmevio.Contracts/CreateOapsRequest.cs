/*
 * Defines the input for creating an Oaps with a driver deployment, and result types that carry
 * either the created Oaps and Deployment, or an Oaps rebuilt from the requested name and comment
 * with an error message.
 */
using Talmevio.Contracts.ViewModels;

namespace Talmevio.Contracts
{
    public class CreateOapsRequest
    {
        public string OapsName { get; set; }
        public string OapsComment { get; set; }
        public string DriverId { get; set; }
        public string DeploymentModel { get; set; }
        public string DeploymentId { get; set; }
        public bool Color { get; set; }
        public bool Collate { get; set; }
        public bool Duplex { get; set; }
        public bool IsCupsOaps { get; set; }
    }

    public class CreateOapsRequestResult : ViewModelBase
    {
        public Oaps Oaps { get; set; }
        public Deployment Deployment { get; set; }
    }

    public class CreateOapsRequestSuccessResult : CreateOapsRequestResult
    {
        public CreateOapsRequestSuccessResult(Oaps oaps, Deployment deployment)
        {
            Oaps = oaps;
            Deployment = deployment;
        }
    }
    public class CreateOapsRequestErrorResult : CreateOapsRequestResult
    {
        public CreateOapsRequestErrorResult(string oapsName, string oapsComment, Deployment deployment, string errorMessage)
        {
            // The error result's Oaps has no id; only the name and comment from the request are
            // set.
            Oaps = new Oaps {Name = oapsName, Comment = oapsComment};
            Deployment = deployment;
            ErrorMessage = errorMessage;
        }
    }
}
