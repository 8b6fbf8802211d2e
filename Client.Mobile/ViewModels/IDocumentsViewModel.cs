/*
 * Document list contract that adds an async upload taking a print document response and a content
 * stream.
 */
using Client.Mobile.Models;
using System.IO;
using System.Threading.Tasks;

namespace Client.Mobile.ViewModels
{
    public interface IDocumentsViewModel : ICollectionBaseViewModel<UniqueDocument>, IBaseViewModel
    {
        Task UploadDocumentAsync(PrintDocumentResponse response, Stream stream);
    }
}
