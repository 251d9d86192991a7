using System.Threading.Tasks;
using GeServerAgent.Core.ApiTask;
using GeServerAgent.Model.Entity.ViewModel.Resource;

namespace GeServerAgent
{
    /// <summary>The list of files that the batch download fetches, as the server gives it.</summary>
    public static class BatchDownload
    {
        /// <summary>Asks the server for the list ("batch_download/files").</summary>
        public static async Task<BatchDownloadFileEntity> LoadBatchDownloadFileData()
        {
            var data = await ApiClient.Post("batch_download/files");
            return data.ToObject<BatchDownloadFileEntity>();
        }
    }
}
